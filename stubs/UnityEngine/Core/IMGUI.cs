// Stand-in for the parts of Unity's immediate-mode GUI skins and layout areas that the game's OnGUI uses (see IMGUI.cs):
// plain holders of what the code sets; areas draw nothing.
namespace UnityEngine
{
	public static partial class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }

		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
	}

	public partial class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
	}

	// a skin's customStyles are the project's own (the "UIPrefabs/2DSkin" asset gives them); a new skin has none
	public partial class GUISkin
	{
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
		public Font font { get; set; }
	}
}
