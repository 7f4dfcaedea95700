// Stand-in for Unity's Sprite and Font and the text enums of uGUI: holders of what the code sets.
namespace UnityEngine
{
	public enum SpriteMeshType { FullRect, Tight }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum HorizontalWrapMode { Wrap, Overflow }

	public enum VerticalWrapMode { Truncate, Overflow }

	public sealed partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, 0u, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			// Pivot, pixelsPerUnit, extrude, meshType and border are dropped here, while Unity's
			// Sprite keeps them.
			return new Sprite { name = texture != null ? texture.name : "", texture = texture, rect = rect };
		}
	}

	public sealed partial class Font : Object
	{
	}
}
