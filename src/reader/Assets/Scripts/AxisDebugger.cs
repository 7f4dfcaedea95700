using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the control axes live while the Controls options are open (OptionsMenu.TabChange), so that a binding can be checked.
/// It stays after the options close when keepVisible is on. Builds its text and toggle when the prefab holds none.
/// </summary>
public class AxisDebugger : MonoBehaviour {
	public static AxisDebugger main;

	public Toggle keepVisible;
	public Text axesText;

	void Awake() {
		main = this;
	}

	void Start() {
		MainUI ui = MainUI.mainUI;
		if (axesText == null) {
			axesText = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "wepstring_green"), transform);
			axesText.alignment = TextAnchor.UpperLeft;
			MainUI.SetRectSize(axesText.rectTransform, 256f, 128f);
		}
		if (keepVisible == null) {
			keepVisible = ui.CreateToggle();
			keepVisible.name = "Keep visible";
			keepVisible.transform.SetParent(transform, false);
			keepVisible.transform.localPosition = new Vector3(0f, -80f, 0f);
		}
	}

	void Update() {
		InputAxes a = Main.inputAxes;
		if (a != null && axesText != null) {
			axesText.text = string.Format("left/right {0:0.00} ({1:0.00})\nup/down {2:0.00}\ntwist {3:0.00} ({4:0.00})\npitch {5:0.00} ({6:0.00})\nthrottle {7:0.00} ({8:0.00})\nmouse {9:0.00}, {10:0.00}",
				a.leftRight, a.leftRightP, a.upDown, a.twist, a.twistP, a.pitch, a.pitchP, a.throttleSlider, a.throttleSliderP, a.mouseAxis.x, a.mouseAxis.y);
		}
	}

	void OnDestroy() {
		if (main == this) {
			main = null;
		}
	}
}
