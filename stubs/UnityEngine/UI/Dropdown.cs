// Stand-in for uGUI's Dropdown: it holds its options and value, shows the chosen option in captionText and raises
// onValueChanged when the value changes. The player picks an option by its text (EngineLoop.Click).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public partial class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text { get; set; }

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}

		int chosen;

		public List<OptionData> options { get; set; } = new List<OptionData>();
		public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();
		public RectTransform template { get; set; }
		public Text captionText { get; set; }
		public Text itemText { get; set; }

		// the list is open (clicked), so that the screen print shows the options
		internal bool shown;

		public int value
		{
			get { return chosen; }
			set { Set(value, true); }
		}

		public void SetValueWithoutNotify(int input) { Set(input, false); }

		void Set(int input, bool notify)
		{
			// With no options this stores -1; Unity's Dropdown ignores a set on an empty list.
			input = Mathf.Clamp(input, 0, options.Count - 1);
			if (input == chosen)
				return;
			chosen = input;
			RefreshShownValue();
			if (notify)
				onValueChanged.Invoke(chosen);
		}

		public void AddOptions(List<OptionData> list)
		{
			options.AddRange(list);
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			chosen = 0;
			RefreshShownValue();
		}

		public void RefreshShownValue()
		{
			if (captionText != null)
				captionText.text = options.Count > 0 && chosen < options.Count ? options[chosen].text : "";
		}
	}
}
