// Stand-in for uGUI's Slider and Scrollbar: the value is kept within its bounds and a change raises onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public partial class Slider : Selectable
	{
		float low, high = 1f, current;

		public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

		public float minValue { get { return low; } set { low = value; Set(current, true); } }
		public float maxValue { get { return high; } set { high = value; Set(current, true); } }

		public float value
		{
			get { return current; }
			set { Set(value, true); }
		}

		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, low, high);
			if (v == current)
				return;
			current = v;
			if (notify)
				onValueChanged.Invoke(v);
		}
	}

	public partial class Scrollbar : Selectable
	{
		public RectTransform handleRect { get; set; }
	}
}
