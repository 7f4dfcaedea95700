// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GL): it draws nothing. It records what
// each OnGUI shows, a line an element, and answers buttons, toggles and fields from the player's input
// (EngineLoop.Click and EngineLoop.Type). A control is clicked by its text, by "#n" (its number on the screen print),
// by the label before it (fields and untitled toggles), or by "label > text" for the same text in several rows.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class GUI
	{
		internal static string pendingClick, pendingText;
		internal static List<string> shown = new List<string>();
		static List<string> drawing = new List<string>();
		static string lastLabel = "";
		static int controls;
		static object focusedOwner;
		static int focusedControl = -1;

		public static GUISkin skin { get; set; } = new GUISkin();

		public static Color backgroundColor { get; set; } = Color.white;

		// true when the click given to the last frame met no control
		public static bool clickMissed { get; private set; }

		internal static void BeginFrame()
		{
			drawing = new List<string>();
			controls = 0;
			lastLabel = "";
		}

		internal static void EndFrame()
		{
			shown = drawing;
			clickMissed = pendingClick != null;
			pendingClick = null;
		}

		internal static void Reset()
		{
			shown = new List<string>();
			pendingClick = pendingText = null;
			focusedOwner = null;
			focusedControl = -1;
		}

		internal static void Label(string text)
		{
			lastLabel = text ?? "";
			drawing.Add(lastLabel);
		}

		static bool Clicked(int n, string text)
		{
			string target = pendingClick;
			if (target == null)
				return false;
			bool hit = target == "#" + n || (text != "" && target == text);
			if (text == "" && !hit)
				hit = lastLabel == target || lastLabel.StartsWith(target + " ");
			int split = target.IndexOf(" > ");
			if (!hit && split > 0)
				hit = lastLabel.StartsWith(target.Substring(0, split)) && target.Substring(split + 3) == text;
			if (hit)
				pendingClick = null;
			return hit;
		}

		internal static bool Button(string text)
		{
			int n = ++controls;
			drawing.Add("#" + n + " [" + text + "]");
			return Clicked(n, text);
		}

		internal static bool Toggle(bool value, string text)
		{
			int n = ++controls;
			bool result = Clicked(n, text) ? !value : value;
			drawing.Add("#" + n + " [" + (result ? "x" : " ") + "] " + text);
			return result;
		}

		internal static string TextField(string text, int maxLength, char mask)
		{
			int n = ++controls;
			if (Clicked(n, ""))
			{
				focusedOwner = EngineLoop.current;
				focusedControl = n;
			}
			if (pendingText != null && focusedControl == n && focusedOwner == EngineLoop.current)
			{
				text = pendingText;
				pendingText = null;
				if (maxLength > 0 && text.Length > maxLength)
					text = text.Substring(0, maxLength);
			}
			string look = mask == '\0' ? text : new string(mask, (text ?? "").Length);
			drawing.Add("#" + n + " {" + look + "}" + (focusedControl == n && focusedOwner == EngineLoop.current ? " <" : ""));
			return text;
		}
	}

	public static partial class GUILayout
	{
		/// <summary>
		/// This only records the text as a line of the screen print; Unity lays the label out and
		/// draws it using the style and options given.
		/// </summary>
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Toggle(value, text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.TextField(text, 0, '\0'); }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.TextField(text, maxLength, '\0'); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return GUI.TextField(password, 0, maskChar); }
		/// <summary>
		/// In this stub a text area only shows its text as a label and returns it unchanged. In
		/// Unity it is an editable multi-line field that returns what the player typed.
		/// </summary>
		public static string TextArea(string text, params GUILayoutOption[] options) { GUI.Label(text); return text; }

		/// <summary>
		/// The layout groups, spaces and scroll views in this stub arrange nothing.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		/// <summary>
		/// The position given back is always the one passed in. In Unity a scroll view returns the
		/// position after the player has scrolled it.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
	}

	public sealed class GUILayoutOption { }

	public partial class GUIStyle { }

	public partial class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle();
	}

	public static partial class GL
	{
		/// <summary>
		/// This stub clears nothing, while Unity clears the current render target.
		/// </summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
