// Not a Unity API: the player's input for uGUI, behind EngineLoop.Click, Type and Screen. A click acts on the first
// active, interactable Button, Toggle, InputField, Dropdown option or Slider on screen under an active Canvas (in hierarchy
// order) whose label matches, with a pointer enter before and an exit after; typing goes to the focused field.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	internal static class UIInput
	{
		// the InputField being edited, or the Slider that a click chose for a typed value
		internal static Selectable focus;

		// the active elements on screen under active Canvases, in hierarchy order (a control hides the texts inside it)
		static List<Component> Elements()
		{
			List<Component> list = new List<Component>();
			foreach (GameObject go in EngineLoop.Objects())
			{
				if (!go.activeInHierarchy || go.transform.parent != null)
					continue;
				Walk(go.transform, null, list);
			}
			return list;
		}

		static void Walk(Transform t, Transform canvasRoot, List<Component> list, bool inControl = false)
		{
			GameObject go = t.gameObject;
			if (!go.activeInHierarchy)
				return;
			Canvas canvas = go.GetComponent<Canvas>();
			if (canvasRoot == null && canvas != null && canvas.enabled)
				canvasRoot = t;
			if (canvasRoot != null && OnScreen(t, canvasRoot))
			{
				foreach (Component c in go.components)
				{
					if (c.destroyed || !(c is Behaviour b) || !b.enabled)
						continue;
					if (c is Button || c is Toggle || c is InputField || c is Dropdown || c is Slider)
					{
						list.Add(c);
						// the texts inside a control are its own; a button may hold other controls (a row's toggles)
						if (c is Button)
							foreach (Transform child in t.children.ToArray())
								Walk(child, canvasRoot, list, true);
						return;
					}
				}
				Text text = go.GetComponent<Text>();
				if (text != null && text.enabled && !inControl)
					list.Add(text);
			}
			foreach (Transform child in t.children.ToArray())
				Walk(child, canvasRoot, list, inControl);
		}

		// an element's rect lies at least in part on the screen: the screen-sized area around the root Canvas's origin,
		// in the Canvas's units, as an overlay Canvas covers the screen. A page moved off screen is neither shown nor clicked.
		// There is no layout pass: an element that a layout group places, or that lies in one so placed, lies where the
		// outermost such group lies
		static bool OnScreen(Transform t, Transform canvasRoot)
		{
			for (Transform p = t; p != canvasRoot && p.parent != null; p = p.parent)
				if (p.parent.GetComponent<LayoutGroup>() != null)
					t = p.parent;
			if (!(t is RectTransform rt) || t == canvasRoot)
				return true;
			Rect r = rt.rect;
			Vector3 a = canvasRoot.InverseTransformPoint(rt.TransformPoint(new Vector3(r.xMin, r.yMin, 0f)));
			Vector3 b = canvasRoot.InverseTransformPoint(rt.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
			Vector3 scale = canvasRoot.lossyScale;
			float w = UnityEngine.Screen.width / 2f / Mathf.Abs(scale.x), h = UnityEngine.Screen.height / 2f / Mathf.Abs(scale.y);
			return Mathf.Max(a.x, b.x) > -w && Mathf.Min(a.x, b.x) < w && Mathf.Max(a.y, b.y) > -h && Mathf.Min(a.y, b.y) < h;
		}

		// the text on a control (its first child Text with words, shown or not: a hover label names its icon), or the label
		// just before it, or its picture, or its name
		static List<string> Labels(Component c)
		{
			List<string> labels = new List<string>();
			if (c is Button || c is Toggle)
			{
				foreach (Text t in c.GetComponentsInChildren<Text>(true))
					if (t.text.Trim() != "")
					{
						labels.Add(t.text.Trim());
						break;
					}
			}
			else
			{
				if (c is InputField f && f.placeholder is Text p && p.text.Trim() != "")
					labels.Add(p.text.Trim());
				Text before = LabelBefore(c.transform);
				if (before != null)
					labels.Add(before.text.Trim());
			}
			// an untitled button is also found by its picture (lab_toggler_green)
			if (c is Button && labels.Count == 0 && ((Selectable)c).image is Image i && i.sprite != null && i.sprite.name != "")
				labels.Add(i.sprite.name);
			labels.Add(c.gameObject.name);
			// an untitled toggle is also found by the label before it
			if (c is Toggle && labels.Count == 1 && LabelBefore(c.transform) is Text title)
				labels.Add(title.text.Trim());
			return labels;
		}

		static Text LabelBefore(Transform t)
		{
			int i = t.GetSiblingIndex();
			if (t.parent == null || i == 0)
				return null;
			Transform prev = t.parent.GetChild(i - 1);
			Text text = prev.gameObject.activeInHierarchy ? prev.GetComponent<Text>() : null;
			return text != null && text.text.Trim() != "" ? text : null;
		}

		static string Squeeze(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char ch in s)
				if (!char.IsWhiteSpace(ch))
					sb.Append(char.ToLowerInvariant(ch));
			return sb.ToString();
		}

		// acts on the control that the label names; false when none does. A click elsewhere ends the editing of the
		// focused field, as in Unity.
		internal static bool Click(string label)
		{
			bool hit = Find(label);
			if (!hit)
				Unfocus(null);
			return hit;
		}

		static void Unfocus(Selectable except)
		{
			if (focus == (object)except)
				return;
			if (focus is InputField f)
				Guard(f.DeactivateInputField);
			focus = null;
		}

		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// the pointer rests on the control that the label names (its hover effects show until the next click)
		internal static bool Hover(string label)
		{
			return Find(label, true);
		}

		static bool Find(string label, bool hover = false)
		{
			string wanted = label.Trim();
			List<Component> elements = Elements();
			foreach (bool squeezed in new[] { false, true })
			{
				Predicate<string> match = s => squeezed ? Squeeze(s) == Squeeze(wanted) && Squeeze(s) != "" : string.Equals(s.Trim(), wanted, StringComparison.OrdinalIgnoreCase);
				foreach (Component c in elements)
				{
					if (!(c is Selectable s) || !s.Clickable)
						continue;
					if (c is Dropdown d)
					{
						int option = d.options.FindIndex(o => o.text != null && match(o.text));
						if (option >= 0)
						{
							Act(d, () => { d.shown = false; d.value = option; });
							return true;
						}
					}
					if (Labels(c).Exists(match))
					{
						if (hover)
							Send<IPointerEnterHandler>(s.transform, h => h.OnPointerEnter(new PointerEventData(EventSystem.current)));
						else
							Act(s, () => Press(s));
						return true;
					}
				}
			}
			return false;
		}

		static void Press(Selectable s)
		{
			switch (s)
			{
			case Button b:
				b.Press();
				break;
			case Toggle t:
				t.isOn = !t.isOn;
				break;
			case InputField f:
				EventSystem.current?.SetSelectedGameObject(f.gameObject);
				f.ActivateInputField();
				break;
			case Dropdown d:
				d.shown = !d.shown;
				break;
			case Slider sl:
				focus = sl;
				break;
			}
		}

		// a pointer enter on the control and its parents, the action, then the exits; a listener's exception is logged
		static void Act(Selectable s, Action action)
		{
			PointerEventData data = new PointerEventData(EventSystem.current);
			Send<IPointerEnterHandler>(s.transform, h => h.OnPointerEnter(data));
			Unfocus(s);
			Guard(action);
			Send<IPointerExitHandler>(s.transform, h => h.OnPointerExit(data));
		}

		static void Send<T>(Transform from, Action<T> call)
		{
			for (Transform t = from; t != null; t = t.parent)
			{
				foreach (T handler in t.gameObject.GetComponents<T>())
				{
					if (!(handler is Behaviour b) || b.isActiveAndEnabled)
						Guard(() => call(handler));
				}
			}
		}

		// the typed text goes to the focused field (or slider); false when nothing has the focus
		internal static bool Type(string text)
		{
			if (focus is InputField f && f.Clickable)
			{
				Guard(() => f.Typed(text));
				return true;
			}
			if (focus is Slider s && s.Clickable && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
			{
				focus = null;
				Guard(() => s.value = v);
				return true;
			}
			return false;
		}

		// a line an element: "text", "[button]", "[x] toggle", "{field}", "<caption v>" and its options when open,
		// "label: value" for a slider; "<" marks the focus
		internal static List<string> Screen()
		{
			List<string> lines = new List<string>();
			foreach (Component c in Elements())
			{
				string mark = focus == (object)c ? " <" : "";
				switch (c)
				{
				case Text t:
					string shown = OneLine(t.text);
					if (shown != "" && t.color.a > 0f)
						lines.Add(shown);
					break;
				case Button b:
					lines.Add("[" + Labels(b)[0] + "]");
					break;
				case Toggle tg:
					lines.Add((tg.isOn ? "[x] " : "[ ] ") + Labels(tg)[0]);
					break;
				case InputField f:
					string look = f.contentType == InputField.ContentType.Password ? new string('*', f.text.Length) : OneLine(f.text);
					string hint = look == "" && f.placeholder is Text p && p.text.Trim() != "" ? " (" + OneLine(p.text) + ")" : "";
					lines.Add("{" + look + "}" + hint + mark);
					break;
				case Dropdown d:
					string caption = d.options.Count > 0 && d.value < d.options.Count ? d.options[d.value].text : "";
					lines.Add("<" + caption + " v>");
					if (d.shown)
						foreach (Dropdown.OptionData o in d.options)
							lines.Add("  - " + o.text);
					break;
				case Slider sl:
					lines.Add(Labels(sl)[0] + ": " + sl.value.ToString(CultureInfo.InvariantCulture) + mark);
					break;
				}
			}
			return lines;
		}

		static string OneLine(string s)
		{
			List<string> parts = new List<string>();
			foreach (string line in (s ?? "").Split('\n'))
				if (line.Trim() != "")
					parts.Add(line.Trim());
			return string.Join(" / ", parts);
		}
	}
}
