// Stand-in for the Input System's InputActionRebindingExtensions: binding overrides, their JSON, display strings
// and the interactive rebind, which takes the next key the host presses.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine.InputSystem
{
	public static class InputActionRebindingExtensions
	{
		public sealed class RebindingOperation : IDisposable
		{
			Action<RebindingOperation> onComplete, onCancel;
			string cancelPath;

			public InputAction action { get; internal set; }
			public int bindingIndex { get; internal set; }
			public InputControl selectedControl { get; private set; }
			public bool started { get; private set; }
			public bool completed { get; private set; }
			public bool canceled { get; private set; }

			public RebindingOperation OnComplete(Action<RebindingOperation> callback)
			{
				onComplete = callback;
				return this;
			}

			public RebindingOperation OnCancel(Action<RebindingOperation> callback)
			{
				onCancel = callback;
				return this;
			}

			public RebindingOperation WithCancelingThrough(string binding)
			{
				cancelPath = binding;
				return this;
			}

			public RebindingOperation Start()
			{
				if (action.enabled)
					throw new InvalidOperationException("Cannot rebind action '" + action.name + "' while it is enabled");
				started = true;
				completed = canceled = false;
				if (!InputUpdate.rebinds.Contains(this))
					InputUpdate.rebinds.Add(this);
				return this;
			}

			public void Cancel()
			{
				if (!InputUpdate.rebinds.Remove(this))
					return;
				canceled = true;
				onCancel?.Invoke(this);
			}

			public void Dispose() { InputUpdate.rebinds.Remove(this); }

			// the key the host pressed while this waits
			internal void Take(InputControl control)
			{
				// Only key presses from the host reach this method, so a mouse button never
				// completes or cancels a rebind in this stub, while the library's operation
				// listens to the controls of every device.
				if (cancelPath != null && InputUpdate.Find(cancelPath) == control)
				{
					Cancel();
					return;
				}
				InputUpdate.rebinds.Remove(this);
				selectedControl = control;
				action.ApplyBindingOverride(bindingIndex, control.path);
				completed = true;
				onComplete?.Invoke(this);
			}
		}

		public static RebindingOperation PerformInteractiveRebind(this InputAction action, int bindingIndex = -1)
		{
			return new RebindingOperation { action = action, bindingIndex = Math.Max(bindingIndex, 0) };
		}

		public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
		{
			InputBinding b = action.bindingList[bindingIndex];
			b.overridePath = path;
			action.bindingList[bindingIndex] = b;
		}

		public static void RemoveBindingOverride(this InputAction action, int bindingIndex) { action.ApplyBindingOverride(bindingIndex, null); }

		// the bound control's name as a player reads it ("F12", "Left Shift"), or the path's last part
		public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
		{
			string path = action.bindingList[bindingIndex].effectivePath ?? "";
			InputControl control = InputUpdate.Find(path);
			return control != null ? control.displayName : path.Substring(path.LastIndexOf('/') + 1);
		}

		// {"bindings":[{"action":"Map/Action","id":"...","path":"<Keyboard>/g","interactions":"","processors":""}]}
		public static string SaveBindingOverridesAsJson(this InputActionAsset actions)
		{
			JsonArray list = new JsonArray();
			foreach (InputAction action in Actions(actions))
			{
				foreach (InputBinding b in action.bindingList)
				{
					if (b.overridePath != null)
					{
						list.Add(new JsonObject
						{
							["action"] = action.map?.name + "/" + action.name,
							["id"] = b.id.ToString(),
							["path"] = b.overridePath,
							["interactions"] = "",
							["processors"] = "",
						});
					}
				}
			}
			return new JsonObject { ["bindings"] = list }.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
		}

		// overrides by binding id
		public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json, bool removeExisting = true)
		{
			Dictionary<Guid, string> overrides = new Dictionary<Guid, string>();
			foreach (JsonNode o in JsonNode.Parse(json)["bindings"].AsArray())
				overrides[Guid.Parse((string)o["id"])] = (string)o["path"];
			foreach (InputAction action in Actions(actions))
			{
				for (int i = 0; i < action.bindingList.Count; i++)
				{
					if (overrides.TryGetValue(action.bindingList[i].id, out string path))
						action.ApplyBindingOverride(i, path);
					else if (removeExisting)
						action.RemoveBindingOverride(i);
				}
			}
		}

		static IEnumerable<InputAction> Actions(InputActionAsset asset)
		{
			foreach (InputActionMap map in asset.maps)
				foreach (InputAction action in map.actionList)
					yield return action;
		}
	}
}
