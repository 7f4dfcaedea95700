// Stand-in for Unity's Canvas and uGUI's CanvasScaler and GraphicRaycaster: holders of what the code sets.
// EngineLoop.Screen prints the active elements under active Canvases.
namespace UnityEngine
{
	public sealed partial class Canvas : Behaviour
	{
	}
}

namespace UnityEngine.UI
{
	public partial class CanvasScaler : MonoBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}

	// the player's clicks find their control by label (UIInput), so there is nothing to cast rays at
	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
