// Stand-in for the Input System's actions (InputActionAsset, InputActionMap, InputAction, InputBinding,
// InputActionReference, the setup extensions and ReadOnlyArray): actions by name with their bindings, performed
// for a frame when the host triggers them or presses a key bound to them (HostInput.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
	public enum InputActionType { Value, Button, PassThrough }

	public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

	public struct InputBinding
	{
		public Guid id { get; set; }
		public string path { get; set; }
		public string overridePath { get; set; }
		public bool isPartOfComposite { get; set; }

		public string effectivePath { get { return string.IsNullOrEmpty(overridePath) ? path : overridePath; } }
	}

	public sealed class InputAction
	{
		internal readonly List<InputBinding> bindingList = new List<InputBinding>();
		internal InputActionMap map;
		// the frame it is performed in, and the control that did it (null when the host triggered it by name)
		internal int pressFrame = -1;
		internal InputControl control;

		public string name { get; }
		public InputActionType type { get; }
		public bool enabled { get; private set; }

		public ReadOnlyArray<InputBinding> bindings { get { return new ReadOnlyArray<InputBinding>(bindingList.ToArray()); } }

		public event Action<CallbackContext> started, performed, canceled;

		public InputAction(string name = null, InputActionType type = default, string binding = null)
		{
			this.name = name;
			this.type = type;
			if (binding != null)
				this.AddBinding(binding);
		}

		public bool WasPressedThisFrame() { return enabled && pressFrame == Time.frameCount; }

		/// <summary>
		/// In this stub an action counts as pressed only in the frame it was performed. Unity's
		/// IsPressed stays true for as long as the bound control is held down.
		/// </summary>
		public bool IsPressed() { return WasPressedThisFrame(); }

		// a bound value control's value (a pointer's delta), else 1 while pressed for a button's float
		public TValue ReadValue<TValue>() where TValue : struct
		{
			if (!enabled)
				return default;
			foreach (InputBinding b in bindingList)
				if (InputUpdate.Find(b.effectivePath) is InputControl<TValue> c && !(c is ButtonControl))
					return c.ReadValue();
			return (object)(IsPressed() ? 1f : 0f) is TValue v ? v : default;
		}

		public void Enable()
		{
			if (enabled)
				return;
			enabled = true;
			InputUpdate.enabledActions.Add(this);
		}

		public void Disable()
		{
			if (!enabled)
				return;
			enabled = false;
			InputUpdate.enabledActions.Remove(this);
			if (InputUpdate.held.Remove(this))
				Release();
		}

		internal void Perform(InputControl by, int frame)
		{
			pressFrame = frame;
			control = by;
			if (!InputUpdate.held.Contains(this))
				InputUpdate.held.Add(this);
			started?.Invoke(new CallbackContext(this, InputActionPhase.Started));
			performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed));
		}

		internal void Release() { canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled)); }

		public struct CallbackContext
		{
			public InputAction action { get; }
			public InputActionPhase phase { get; }

			internal CallbackContext(InputAction action, InputActionPhase phase)
			{
				this.action = action;
				this.phase = phase;
			}
		}
	}

	public sealed class InputActionMap
	{
		internal readonly List<InputAction> actionList = new List<InputAction>();

		public string name { get; }

		public ReadOnlyArray<InputAction> actions { get { return new ReadOnlyArray<InputAction>(actionList.ToArray()); } }

		public InputActionMap(string name = null) { this.name = name; }

		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
		{
			// Only names are matched here, case-insensitively; Unity also finds an action by its
			// id.
			InputAction found = actionList.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
			if (found == null && throwIfNotFound)
				throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in map '" + name + "'");
			return found;
		}

		public void Enable() { actionList.ForEach(a => a.Enable()); }

		public void Disable() { actionList.ForEach(a => a.Disable()); }
	}

	public class InputActionAsset : Object
	{
		internal readonly List<InputActionMap> maps = new List<InputActionMap>();

		public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
		{
			// Only map names are matched here; Unity also finds a map by its id.
			InputActionMap found = maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
			if (found == null && throwIfNotFound)
				throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + name + "'");
			return found;
		}

		// "Map/Action" or an action's name in any map
		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
		{
			InputAction found = null;
			int slash = actionNameOrId.IndexOf('/');
			if (slash >= 0)
				found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
			for (int i = 0; i < maps.Count && found == null; i++)
				found = maps[i].FindAction(actionNameOrId);
			if (found == null && throwIfNotFound)
				throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");
			return found;
		}

		public InputAction this[string actionNameOrId] { get { return FindAction(actionNameOrId, true); } }
	}

	public class InputActionReference : Object
	{
		public InputAction action { get; private set; }

		public static InputActionReference Create(InputAction action)
		{
			return new InputActionReference { action = action, name = action?.name };
		}
	}

	// building actions in code, as the asset's editor would
	public static class InputActionSetupExtensions
	{
		public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
		{
			InputActionMap map = new InputActionMap(name);
			asset.maps.Add(map);
			return map;
		}

		public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
		{
			InputAction action = new InputAction(name, type);
			action.map = map;
			map.actionList.Add(action);
			if (binding != null)
				action.AddBinding(binding);
			return action;
		}

		// the binding's id comes from its map, action, place and path, so that overrides saved in one run load in the next
		public static void AddBinding(this InputAction action, string path)
		{
			string key = action.map?.name + "/" + action.name + "/" + action.bindingList.Count + "/" + path;
			action.bindingList.Add(new InputBinding { id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key))), path = path });
		}
	}
}

namespace UnityEngine.InputSystem.Utilities
{
	public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
	{
		readonly TValue[] array;

		internal ReadOnlyArray(TValue[] array) { this.array = array; }

		public int Count { get { return array == null ? 0 : array.Length; } }

		public TValue this[int index] { get { return array[index]; } }

		/// <summary>
		/// A default array with no backing storage enumerates as empty, just as Count gives 0 for
		/// it.
		/// </summary>
		public IEnumerator<TValue> GetEnumerator() { return ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
