// Stand-in for uGUI's InputField: it holds its text (shown by its textComponent) and raises onValueChanged when the
// text changes; the player's typing (EngineLoop.Type into the focused field) raises onValueChanged, onSubmit, then
// onEndEdit, and ends the editing as the Enter key does.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public partial class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		string content = "";
		Text label;

		public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();
		public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();
		public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();

		/// <summary>
		/// This stub only holds the placeholder and never shows or hides it, unlike Unity, which
		/// enables it only while the text is empty.
		/// </summary>
		public Graphic placeholder { get; set; }
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public LineType lineType { get; set; }
		public bool readOnly { get; set; }

		public Text textComponent
		{
			get { return label; }
			set
			{
				label = value;
				if (label != null)
					label.text = content;
			}
		}

		public string text
		{
			get { return content; }
			set { SetText(value, true); }
		}

		public void SetTextWithoutNotify(string value) { SetText(value, false); }

		public void ForceLabelUpdate()
		{
			if (label != null)
				label.text = content;
		}

		void SetText(string value, bool notify)
		{
			value = Validate(value ?? "");
			if (value == content)
				return;
			content = value;
			if (label != null)
				label.text = value;
			if (notify)
				onValueChanged.Invoke(value);
		}

		// what the content type and the character limit let through
		string Validate(string value)
		{
			if (contentType == ContentType.IntegerNumber || contentType == ContentType.DecimalNumber)
			{
				bool dot = false;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (char c in value)
				{
					if (char.IsDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && !dot && contentType == ContentType.DecimalNumber))
					{
						dot |= c == '.';
						sb.Append(c);
					}
				}
				value = sb.ToString();
			}
			if (characterLimit > 0 && value.Length > characterLimit)
				value = value.Substring(0, characterLimit);
			return value;
		}

		public bool isFocused { get { return UIInput.focus == (object)this; } }

		/// <summary>
		/// This stub takes the focus at once, unlike Unity, which waits for its next update and
		/// also needs an interactable field with a text component.
		/// </summary>
		public void ActivateInputField()
		{
			if (isActiveAndEnabled)
				UIInput.focus = this;
		}

		public void DeactivateInputField()
		{
			if (isFocused)
			{
				UIInput.focus = null;
				onEndEdit.Invoke(content);
			}
		}

		// the player typed a text and pressed Enter
		internal void Typed(string typed)
		{
			if (readOnly)
				return;
			content = Validate(typed);
			if (label != null)
				label.text = content;
			onValueChanged.Invoke(content);
			UIInput.focus = null;
			onSubmit.Invoke(content);
			onEndEdit.Invoke(content);
		}

		public float preferredWidth { get { return label != null ? label.preferredWidth : 0f; } }
		public float preferredHeight { get { return label != null ? label.preferredHeight : 0f; } }

		void OnDisable() { DeactivateInputField(); }
	}
}
