// Stand-in for the Input System's input update: the host's key presses and action triggers, each for the next frame.
// Not a Unity API. The update happens when the host gives its input, between frames, as Unity's happens before
// Update: bound actions are performed then (started, performed), waiting rebinds take the key, and the actions
// of the previous press are released (canceled).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		// player input: a key (Unity's Key name) pressed for the next frame
		public static void PressKey(InputSystem.Key key) { InputSystem.InputUpdate.Press(InputSystem.Keyboard.current[key]); }

		// player input: the mouse's left button pressed for the next frame
		public static void PressMouse() { InputSystem.Mouse.current.leftButton.pressFrame = Time.frameCount + 1; }

		// player input: the enabled input actions of that name performed in the next frame; false if there is none
		public static bool TriggerAction(string name) { return InputSystem.InputUpdate.Trigger(name); }
	}
}

namespace UnityEngine.InputSystem
{
	internal static class InputUpdate
	{
		internal static readonly List<InputAction> enabledActions = new List<InputAction>();
		internal static readonly List<InputAction> held = new List<InputAction>();
		internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

		// the control a binding path names: "<Keyboard>/f12", "<Keyboard>/anyKey", "<Mouse>/leftButton", "<Pointer>/delta"
		internal static InputControl Find(string path)
		{
			// Only "<Layout>/control" paths match; usage, wildcard or nested paths give null here,
			// where the Input System resolves them.
			Match m = Regex.Match(path ?? "", "^<(\\w+)>/(\\w+)$");
			if (!m.Success)
				return null;
			switch (m.Groups[1].Value.ToLowerInvariant())
			{
			case "keyboard":
				return Keyboard.current.Find(m.Groups[2].Value);
			case "mouse":
			case "pointer":
				return Mouse.current.Find(m.Groups[2].Value);
			}
			return null;
		}

		internal static void Press(KeyControl key)
		{
			Settle();
			int frame = Time.frameCount + 1;
			key.pressFrame = frame;
			Keyboard.current.anyKey.pressFrame = frame;
			foreach (InputAction action in enabledActions.ToArray())
			{
				foreach (InputBinding b in action.bindingList)
				{
					InputControl bound = Find(b.effectivePath);
					if (bound == key || bound == Keyboard.current.anyKey)
					{
						action.Perform(key, frame);
						break;
					}
				}
			}
			foreach (InputActionRebindingExtensions.RebindingOperation op in rebinds.ToArray())
				op.Take(key);
		}

		internal static bool Trigger(string name)
		{
			Settle();
			bool found = false;
			foreach (InputAction action in enabledActions.ToArray())
			{
				if (string.Equals(action.name, name, StringComparison.OrdinalIgnoreCase))
				{
					action.Perform(null, Time.frameCount + 1);
					found = true;
				}
			}
			return found;
		}

		static void Settle()
		{
			foreach (InputAction action in held.ToArray())
			{
				if (action.pressFrame <= Time.frameCount)
				{
					held.Remove(action);
					action.Release();
				}
			}
		}
	}
}
