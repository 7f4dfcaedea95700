// Stand-in for uGUI's ScrollRect: a holder of what the code sets; nothing scrolls.
namespace UnityEngine.UI
{
	public partial class ScrollRect : MonoBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

		public RectTransform content { get; set; }
		public Scrollbar verticalScrollbar { get; set; }
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
		public float elasticity { get; set; } = 0.1f;
		public float scrollSensitivity { get; set; } = 1f;
		/// <summary>
		/// Only stored here; Unity computes it from the content's position.
		/// </summary>
		public float verticalNormalizedPosition { get; set; }
	}
}
