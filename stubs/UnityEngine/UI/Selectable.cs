// Stand-in for uGUI's Selectable, Button and Toggle: they hold their state and raise their events (a Button's onClick
// on a click while active and interactable, a Toggle's onValueChanged when isOn changes). The player's clicks reach them
// through EngineLoop.Click (UIInput).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite selectedSprite { get; set; }
	}

	public partial class Selectable : MonoBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public bool interactable { get; set; } = true;
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; }
		public SpriteState spriteState { get; set; }

		Image target;

		// the target graphic: the editor gives a new control its object's own Image, and so does this getter
		public Image image
		{
			get { return target != null ? target : GetComponent<Image>(); }
			set { target = value; }
		}

		// what a click may act on: active, enabled and interactable
		internal bool Clickable { get { return this && isActiveAndEnabled && interactable; } }
	}

	public partial class Button : Selectable
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		internal void Press()
		{
			if (Clickable)
				onClick.Invoke();
		}
	}

	public partial class Toggle : Selectable
	{
		bool on = true;

		public Graphic graphic { get; set; }
		public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value)
					return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}

		public void SetIsOnWithoutNotify(bool value) { on = value; }
	}
}
