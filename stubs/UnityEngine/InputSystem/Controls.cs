// Stand-in for the Input System's controls (InputControl, ButtonControl, KeyControl, Vector2Control): a button is
// pressed for the one frame that the host's press is for; a value control holds the value last set.
using System.Text.RegularExpressions;

namespace UnityEngine.InputSystem
{
	public abstract class InputControl
	{
		// the name in a binding path ("f12" in "<Keyboard>/f12") and the one a binding shows ("F12")
		public string name { get; }
		public string displayName { get; }

		// the device's layout in a binding path ("Keyboard"), set by the device
		internal string layout;

		internal string path { get { return "<" + layout + ">/" + name; } }

		internal InputControl(string name, string displayName)
		{
			this.name = name;
			this.displayName = displayName ?? Regex.Replace(char.ToUpperInvariant(name[0]) + name.Substring(1), "(?<=[a-z])(?=[A-Z0-9])", " ");
		}
	}

	public abstract class InputControl<TValue> : InputControl where TValue : struct
	{
		internal TValue value;

		internal InputControl(string name, string displayName) : base(name, displayName) { }

		public virtual TValue ReadValue() { return value; }
	}
}

namespace UnityEngine.InputSystem.Controls
{
	public class ButtonControl : InputControl<float>
	{
		// the frame that a press from the host is for (set between frames, so the next one)
		internal int pressFrame = -1;

		internal ButtonControl(string name, string displayName = null) : base(name, displayName) { }

		public bool isPressed { get { return pressFrame == Time.frameCount || value >= 0.5f; } }
		public bool wasPressedThisFrame { get { return pressFrame == Time.frameCount; } }

		public override float ReadValue() { return isPressed ? 1f : 0f; }
	}

	public class KeyControl : ButtonControl
	{
		public Key keyCode { get; }

		internal KeyControl(Key key, string name, string displayName) : base(name, displayName) { keyCode = key; }
	}

	public class Vector2Control : InputControl<Vector2>
	{
		internal Vector2Control(string name) : base(name, null) { }
	}
}
