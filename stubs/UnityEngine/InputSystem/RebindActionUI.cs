// Stand-in for the Input System package's "Rebinding UI" sample (RebindActionUI): it shows one binding of an action
// and rebinds it to the next key pressed (Escape cancels), or resets it to its default.
using System;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.Samples.RebindUI
{
	public class RebindActionUI : MonoBehaviour
	{
		InputActionReference reference;
		string id;
		Text label, text;
		InputActionRebindingExtensions.RebindingOperation operation;

		public InputActionReference actionReference
		{
			get { return reference; }
			set
			{
				reference = value;
				UpdateActionLabel();
				UpdateBindingDisplay();
			}
		}

		public string bindingId
		{
			get { return id; }
			set
			{
				id = value;
				UpdateBindingDisplay();
			}
		}

		public Text actionLabel
		{
			get { return label; }
			set
			{
				label = value;
				UpdateActionLabel();
			}
		}

		public Text bindingText
		{
			get { return text; }
			set
			{
				text = value;
				UpdateBindingDisplay();
			}
		}

		public GameObject rebindOverlay { get; set; }

		public Text rebindPrompt { get; set; }

		int BindingIndex()
		{
			InputAction action = reference?.action;
			if (action == null || !Guid.TryParse(id, out Guid guid))
				return -1;
			return action.bindingList.FindIndex(b => b.id == guid);
		}

		void UpdateActionLabel()
		{
			if (label != null && reference?.action != null)
				label.text = reference.action.name;
		}

		void UpdateBindingDisplay()
		{
			int index = BindingIndex();
			if (text != null)
				text.text = index >= 0 ? reference.action.GetBindingDisplayString(index) : "";
		}

		public void StartInteractiveRebind()
		{
			int index = BindingIndex();
			// A binding id that names no binding of the action makes this return silently here,
			// while the library's sample logs an error for a binding it cannot find.
			if (index < 0)
				return;
			operation?.Dispose();
			reference.action.Disable();
			operation = reference.action.PerformInteractiveRebind(index)
				.WithCancelingThrough("<Keyboard>/escape")
				.OnCancel(op => EndRebind())
				.OnComplete(op => EndRebind());
			if (rebindPrompt != null)
				rebindPrompt.text = "Waiting for input...";
			if (rebindOverlay != null)
				rebindOverlay.SetActive(true);
			operation.Start();
		}

		void EndRebind()
		{
			if (rebindOverlay != null)
				rebindOverlay.SetActive(false);
			UpdateBindingDisplay();
			operation.Dispose();
			operation = null;
			reference.action.Enable();
		}

		public void ResetToDefault()
		{
			int index = BindingIndex();
			if (index < 0)
				return;
			reference.action.RemoveBindingOverride(index);
			UpdateBindingDisplay();
		}

		void OnEnable()
		{
			UpdateActionLabel();
			UpdateBindingDisplay();
		}

		void OnDisable()
		{
			operation?.Dispose();
			operation = null;
		}
	}
}
