// Stand-in for the Input System's devices (Keyboard, Mouse, Pointer, the Key enum) and InputState: one virtual
// keyboard and one virtual mouse that always exist, whose keys the host presses (EngineLoop.PressKey).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	// Unity's key names
	public enum Key
	{
		None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
		Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
		LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
		CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus,
		NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6,
		Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5
	}

	public class Keyboard
	{
		readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

		public static Keyboard current { get; } = new Keyboard();

		public ButtonControl anyKey { get; } = new ButtonControl("anyKey");

		Keyboard()
		{
			foreach (Key key in Enum.GetValues<Key>())
			{
				if (key == Key.None)
					continue;
				string name = key.ToString();
				if (name.StartsWith("Digit"))
					name = name.Substring(5);
				string display = name.Length == 1 ? name : null;
				keys[key] = new KeyControl(key, char.ToLowerInvariant(name[0]) + name.Substring(1), display) { layout = "Keyboard" };
			}
			anyKey.layout = "Keyboard";
		}

		public KeyControl this[Key key] { get { return keys[key]; } }

		// a control by its name in a binding path ("f12", "anyKey")
		internal InputControl Find(string name)
		{
			if (string.Equals(name, anyKey.name, StringComparison.OrdinalIgnoreCase))
				return anyKey;
			foreach (KeyControl k in keys.Values)
				if (string.Equals(k.name, name, StringComparison.OrdinalIgnoreCase))
					return k;
			return null;
		}
	}

	public class Pointer
	{
		public static Pointer current { get { return Mouse.current; } }

		public Vector2Control position { get; } = new Vector2Control("position");
		public Vector2Control delta { get; } = new Vector2Control("delta");

		internal virtual InputControl Find(string name)
		{
			foreach (InputControl c in new InputControl[] { position, delta })
				if (string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))
					return c;
			return null;
		}
	}

	public class Mouse : Pointer
	{
		public static new Mouse current { get; } = new Mouse();

		public ButtonControl leftButton { get; } = new ButtonControl("leftButton");

		// the cursor rests at the screen's centre until it is moved
		Mouse()
		{
			position.layout = delta.layout = leftButton.layout = "Mouse";
			position.value = new Vector2(Screen.width / 2f, Screen.height / 2f);
		}

		// moves the cursor, which the device reports as its position
		public void WarpCursorPosition(Vector2 position) { this.position.value = position; }

		internal override InputControl Find(string name)
		{
			return string.Equals(name, leftButton.name, StringComparison.OrdinalIgnoreCase) ? leftButton : base.Find(name);
		}
	}
}

namespace UnityEngine.InputSystem.LowLevel
{
	public static class InputState
	{
		// sets a control's state, as an input event would
		public static void Change<TValue>(InputControl<TValue> control, TValue state) where TValue : struct { control.value = state; }
	}
}

namespace UnityEngine.InputSystem.Users
{
	// the pairing of players and devices: the game names the namespace only; one player holds every device here
	public struct InputUser { }
}
