// Stand-in for uGUI's event system (UnityEngine.EventSystems) and the Input System's UI input module:
// EventSystem.current, selection of an input field, and the pointer enter/exit handlers (the player's clicks, UIInput,
// send an enter before a click and an exit after).
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		/// <summary>
		/// The event system passed in is dropped here; Unity's event data keeps it.
		/// </summary>
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public partial class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		// selecting an input field starts its editing, selecting another object ends it, as in Unity
		public void SetSelectedGameObject(GameObject selected)
		{
			if (UI.UIInput.focus is UI.InputField old && (selected == null || old.gameObject != selected))
				old.DeactivateInputField();
			UI.InputField field = selected != null ? selected.GetComponent<UI.InputField>() : null;
			if (field != null)
				field.ActivateInputField();
		}

		void OnEnable()
		{
			if (current == null)
				current = this;
		}

		void OnDisable()
		{
			if (current == this)
				current = null;
		}
	}
}

namespace UnityEngine.InputSystem.UI
{
	// the player hands its clicks to the controls itself (UIInput)
	public class InputSystemUIInputModule : MonoBehaviour
	{
	}
}
