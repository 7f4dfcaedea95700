/*
 * Slides a translucent message panel up from the bottom of the HUD, stacks text lines in it and,
 * when networked, shows a chat strip above it. Create builds the panel and the strip and attaches
 * this component, and Start adds the layouts, the label and the input field. AddEntry and
 * LineEntry add lines and raise the panel through stage, whose setter arms a four-second timer.
 * Update eases the panel toward the stage's target and clears the lines once it is fully hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static Main;
using static MainUI.ZFont;

public class HDock : MonoBehaviour {

	enum Stage {
		Hidden, Up
	}

	Stage _stage;
	Stage stage {
		get { return _stage; }
		// Only a real change re-arms the timer, so a new line arriving while the panel is already
		// Up does not restart the four seconds.
		set {
			if (value != _stage) {
				switch (value) {
					case Stage.Hidden:
						upTimer = 0f;
					break;
					case Stage.Up:
						upTimer = 4f;
					break;
				}
				_stage = value;
			}
		}
	}

	public float height;

	public Image main;
	public Image chatInput;
	public InputField chatInputField;

	MainUI.ZFont font_green;

	List<Text> _lineEntries;
	public List<Text> lineEntries {
		get {
			if (_lineEntries == null) {
				_lineEntries = new List<Text>();
			}
			return _lineEntries;
		}
	}

	/// <summary>
	/// Toggled by the Info dock action; while set, the panel stays up and its lines are never
	/// cleared.
	/// </summary>
	bool keepUp;

	float verticalPosition;
	float upTimer;

	public static HDock Create() {
		if (ui != null) {
			if (ui.HUD != null) {
				Image m = MainUI.CreateImageRect(ui.HUD.rectTransform);
				m.color = new Color(0f, 0.25f, 0f, 0.5f);
				float h = 124f;
				MainUI.SetRectSize(m.rectTransform, MainUI.uiWidth / 3f * 1.25f, h);
				m.rectTransform.pivot = new Vector2(0.5f, 0f);
				// With the pivot at the bottom, y = -uiHeight/2 - h parks the panel's top at
				// -uiHeight/2, the same spot Update uses as the Hidden target.
				m.rectTransform.localPosition = new Vector3(0f, -MainUI.uiHeight / 2f - h, 0f);
				m.raycastTarget = false;

				// The clone is made before HDock is added, so it carries only the image; parented
				// to the panel, it becomes the chat strip.
				Image c = Instantiate(m.gameObject, m.rectTransform).GetComponent<Image>();

				HDock hdock = m.gameObject.AddComponent<HDock>();
				hdock.height = h;
				hdock.main = m;
				hdock.chatInput = c;
				return hdock;
			}
		}
		return null;
	}

	void Start() {
		font_green = MainUI.ZFont.GetByName(ui.fonts, "wepstring_green");

		VerticalLayoutGroup vertlayout = main.gameObject.AddComponent<VerticalLayoutGroup>();
		vertlayout.spacing = 2f;
		vertlayout.childControlHeight = false;
		vertlayout.childForceExpandHeight = false;
		vertlayout.childControlWidth = true;
		vertlayout.padding.left = 4;
		vertlayout.padding.right = vertlayout.padding.left;
		vertlayout.padding.top = vertlayout.padding.left;

		verticalPosition = main.transform.localPosition.y;

		// Excluded from the vertical layout so the chat strip is not stacked among the message
		// lines.
		chatInput.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
		MainUI.SetRectSize(chatInput.rectTransform, chatInput.rectTransform.rect.width, 24f);
		HorizontalLayoutGroup horLayout = chatInput.gameObject.AddComponent<HorizontalLayoutGroup>();
		horLayout.childForceExpandHeight = true;
		horLayout.childForceExpandWidth = false;
		horLayout.childControlHeight = true;
		horLayout.childControlWidth = true;
		horLayout.childAlignment = TextAnchor.MiddleLeft;
		horLayout.padding.left = 4;
		horLayout.padding.right = horLayout.padding.left;

		Text chatInputText = MainUI.CreateTextRect(font_green, chatInput.rectTransform);
		chatInputText.text = "Send to all:";
		MainUI.SetRectSize(chatInputText.rectTransform, 64f, 24f);
		chatInputText.alignment = TextAnchor.MiddleLeft;
		chatInputText.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0f;

		chatInputField = MainUI.CreateInputField(font_green, chatInput.rectTransform);
		MainUI.SetRectSize(chatInputField.transform as RectTransform, 128f, 24f);
		// The text is echoed locally and sent only when a network object exists; otherwise it
		// stays in the field.
		chatInputField.onEndEdit.AddListener(delegate(string text) {
			if (reader.network != null) {
				string user = reader.quickSettings.playerName;
				AddEntry(user + " to all > " + chatInputField.text, 0f);
				reader.netBenchWrapper.SendChatAll(chatInputField.text);
				chatInputField.text = "";
			}
		});
		chatInputField.characterLimit = 256;
		chatInputField.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;

		// Lifts the strip by height + 8, which is 132 for a 124-high panel, so it sits above the
		// panel; the offset goes through TransformVector first.
		chatInput.rectTransform.localPosition = chatInput.rectTransform.TransformVector(new Vector3(0f, height + 8f, 0f));
	}

	void Update() {
		if (!MainUI.interfaceBusy) {
			if (reader.inputs.actions["Info dock"].WasPressedThisFrame()) {
				keepUp = !keepUp;
			}
		}
		if (reader.networked) {
			if (!chatInput.gameObject.activeInHierarchy) {
				chatInput.gameObject.SetActive(true);
			} else {
				// Skipped while typing, so pressing the Chat all key inside the field does not
				// wipe the message.
				if (!chatInputField.isFocused) {
					if (reader.inputs.actions["Chat all"].WasPressedThisFrame()) {
						chatInputField.text = "";
						EventSystem.current.SetSelectedGameObject(chatInputField.gameObject);
						chatInputField.ActivateInputField();
					}
				}
			}
		} else {
			if (chatInput.gameObject.activeInHierarchy) {
				chatInput.gameObject.SetActive(false);
			}
		}
		switch (stage) {
			case Stage.Hidden:
				if (!keepUp) {
					// Hidden slides at half the height per second, 62 units/s for 124, so the
					// panel takes about two seconds to fully hide.
					float target = -(MainUI.uiHeight / 2f) - height;
					bool changed = target != verticalPosition;
					verticalPosition = Mathf.MoveTowards(verticalPosition, target, Time.deltaTime * height * 0.5f);
					// changed limits clearing to the frame the panel arrives, not every frame it
					// rests there.
					if (changed && target == verticalPosition) {
						foreach (Text entry in lineEntries) {
							Destroy(entry.gameObject);
						}
						lineEntries.Clear();
					}
				} else {
					stage = Stage.Up;
				}
			break;
			case Stage.Up:
				// Rising is four times faster, 248 units/s for 124, about half a second.
				verticalPosition = Mathf.MoveTowards(verticalPosition, -(MainUI.uiHeight / 2f), Time.deltaTime * height * 2f);
				upTimer = Mathf.MoveTowards(upTimer, 0f, Time.deltaTime);
				if (upTimer <= 0f && !keepUp) {
					stage = Stage.Hidden;
				}
			break;
		}
		
		main.transform.localPosition = new Vector3(0f, verticalPosition, 0f);
	}

	public Text LineEntry(string t) {
		if (ui != null) {
			Text entry = MainUI.CreateTextRect(ui.HUDdock.font_green, main.rectTransform);
			entry.text = t;
			// The check runs before adding, so the list peaks at nine: at nine the oldest is
			// destroyed, leaving eight, and the new line makes nine again.
			if (lineEntries.Count > 8) {
				Destroy(lineEntries[0].gameObject);
				lineEntries.RemoveAt(0);
			}
			lineEntries.Add(entry);

			stage = Stage.Up;
			// First sibling puts the newest line at the top of the vertical layout.
			entry.rectTransform.SetAsFirstSibling();
			return entry;
		}
		return null;
	}

	public IEnumerator LineEntryLater(string t, float delay) {
		yield return new WaitForSeconds(delay);
		LineEntry(t);
		yield return null;
	}

	/// <summary>
	/// A positive delay schedules the line on the dock's coroutine and returns null, since the Text
	/// does not exist yet.
	/// </summary>
	public static Text AddEntry(string t, float delay = 0f) {
		if (ui != null) {
			if (delay <= 0f) {
				return ui.HUDdock.LineEntry(t);
			} else {
				ui.HUDdock.StartCoroutine(ui.HUDdock.LineEntryLater(t, delay));
			}
		}
		return null;
	}

	public static Main reader {
		get { return Main.reader; }
	}

	public static MainUI ui {
		get { return MainUI.mainUI; }
	}
}
