// Stand-in for uGUI's layout components (HorizontalLayoutGroup, VerticalLayoutGroup, GridLayoutGroup, LayoutElement,
// ContentSizeFitter) and Unity's RectOffset: holders of what the code sets; no layout pass runs.
using System;

namespace UnityEngine
{
	[Serializable]
	public partial class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset() { }

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}
}

namespace UnityEngine.UI
{
	public abstract partial class LayoutGroup : MonoBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;
	}

	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public partial class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
	}

	public partial class LayoutElement : MonoBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
	}

	public partial class ContentSizeFitter : MonoBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		/// <summary>
		/// These fit modes are only held, and the rect keeps the size it is given, unlike Unity,
		/// where a fitter resizes the rect to its content's minimum or preferred size.
		/// </summary>
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}
}
