// Stand-in for uGUI's graphics (UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage, Text) and the Shadow and
// Mask effects: holders of what the code sets; nothing is drawn. Text sizes are estimated from the font size.
using System;

namespace UnityEngine.UI
{
	public abstract partial class Graphic : MonoBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract partial class MaskableGraphic : Graphic
	{
	}

	public partial class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

		float fill = 1f;
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

		/// <summary>
		/// Without a sprite this gives null; Unity's Image gives the material's main texture or a
		/// white texture.
		/// </summary>
		public Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public partial class Text : MaskableGraphic
	{
		string content = "";

		public virtual string text { get { return content; } set { content = value ?? ""; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public bool supportRichText { get; set; } = true;

		public Text() { color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f); }

		// an estimate: an average glyph is 0.6 of the font size wide, a line 1.15 of it high
		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in content.Split('\n'))
					longest = Math.Max(longest, line.Length);
				return longest * fontSize * 0.6f;
			}
		}

		public float preferredHeight { get { return content.Split('\n').Length * fontSize * 1.15f; } }
	}

	public partial class Shadow : MonoBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
	}

	public partial class Mask : MonoBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
	}
}
