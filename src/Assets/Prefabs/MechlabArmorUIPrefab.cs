/*
 * Builds the armor panel's object tree once, before any scene loads, and registers it under
 * "UIPrefabs/Mechlab HTAL". Register makes and registers the root first, then adds the layout and
 * the MechlabArmorUI component and fills that component's fields with the children it creates. The
 * helpers Label, ArrowButton, Row and Points each make children through UIPrefabs.Child at
 * position zero, because the layout groups place them. Each helper returns the component that a
 * panel field or listener needs.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefab "UIPrefabs/Mechlab HTAL" (MechlabArmorUI.Create): the armor tonnage with its two buttons, the points and
/// the unassigned points, then the head's row and the left torso's row (front and rear), which MechlabArmorUI.SetUp copies
/// for the other locations. A row is its location's name, the points' field (a NumericSlider on the field, so that the
/// field is found by the location before it), the slider's decrease and increase buttons, and the maximum.
/// </summary>
public static class MechlabArmorUIPrefab
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        var go = new GameObject("Mechlab HTAL", typeof(RectTransform));
        // Registered before any component is added, as UIPrefabs.Prefab does for its roots.
        Resources.Register("UIPrefabs/Mechlab HTAL", go);
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(480, 480);
        go.AddComponent<VerticalLayoutGroup>();
        var ui = go.AddComponent<MechlabArmorUI>();
        ui.main = go.GetComponent<RectTransform>();

        // Children are laid out left to right in the order they are made: location, decrease
        // button, tons, increase button, points.
        ui.largeLabel = UIPrefabs.Child(go.transform, "Armor", 480, 32, Vector2.zero);
        ui.largeLabel.gameObject.AddComponent<HorizontalLayoutGroup>();
        Label(ui.largeLabel, "Location", "Armor");
        ui.decreaseArmor = ArrowButton(ui.largeLabel, "Remove armor ton");
        // The buttons call the panel component's own handlers, so the panel needs no other wiring
        // for them.
        ui.decreaseArmor.onClick.AddListener(ui.Button_RemArmorTons);
        ui.armorTonsLabel = Label(ui.largeLabel, "Tons", "");
        ui.increaseArmor = ArrowButton(ui.largeLabel, "Add armor ton");
        ui.increaseArmor.onClick.AddListener(ui.Button_AddArmorTons);
        ui.armorPointsLabel = Label(ui.largeLabel, "Points", "");

        ui.doubleLabel = UIPrefabs.Child(go.transform, "Unassigned", 480, 32, Vector2.zero);
        ui.doubleLabel.gameObject.AddComponent<HorizontalLayoutGroup>();
        Label(ui.doubleLabel, "Location", "Unassigned");
        ui.unassignedPoints = Label(ui.doubleLabel, "Points", "");
        // The Auto button is a 96x24 image with a centered child label, and it calls
        // AutoDistributeArmor.
        var auto = UIPrefabs.Child(ui.doubleLabel, "Auto", 96, 24, Vector2.zero);
        auto.gameObject.AddComponent<Image>();
        Label(auto, "Text", "Auto");
        auto.gameObject.AddComponent<Button>().onClick.AddListener(ui.AutoDistributeArmor);

        ui.partLabels = UIPrefabs.Child(go.transform, "Parts", 480, 352, Vector2.zero);
        ui.partLabels.gameObject.AddComponent<VerticalLayoutGroup>();

        // The head row holds a single slider, named "Slider", and then the "Max" label.
        ui.partSimple = Row(ui.partLabels, "Head");
        ui.head = Points(ui.partSimple, "Slider");
        Label(ui.partSimple, "Max", "");

        // The torso row holds two sliders, giving Location, Front, Front -, Front +, Rear, Rear -,
        // Rear +, Max.
        ui.partTorso = Row(ui.partLabels, "Left Torso");
        ui.torsoLeft = Points(ui.partTorso, "Front");
        ui.torsoLeftB = Points(ui.partTorso, "Rear");
        Label(ui.partTorso, "Max", "");
    }

    static Text Label(Transform parent, string name, string text)
    {
        Text label = UIPrefabs.Child(parent, name, 96, 24, Vector2.zero).gameObject.AddComponent<Text>();
        label.text = text;
        label.alignment = TextAnchor.MiddleLeft;
        return label;
    }

    /// <summary>
    /// The only name the button has is the one passed in, for example "Front +"; it gets no text
    /// child.
    /// </summary>
    static Button ArrowButton(Transform parent, string name)
    {
        var rt = UIPrefabs.Child(parent, name, 24, 24, Vector2.zero);
        rt.gameObject.AddComponent<Image>();
        return rt.gameObject.AddComponent<Button>();
    }

    static RectTransform Row(Transform parent, string location)
    {
        RectTransform row = UIPrefabs.Child(parent, location, 480, 32, Vector2.zero);
        row.gameObject.AddComponent<HorizontalLayoutGroup>();
        Label(row, "Location", location);
        return row;
    }

    /// <summary>
    /// The field and the slider sit on the same object. The decrease and increase buttons are made
    /// as siblings in the row, just after the field, not as children of it. Points(row, "Rear")
    /// therefore adds "Rear", "Rear -" and "Rear +". The value is capped at 999, and the slider
    /// writes it into the field.
    /// </summary>
    static NumericSlider Points(Transform row, string name)
    {
        var rt = UIPrefabs.Child(row, name, 64, 24, Vector2.zero);
        rt.gameObject.AddComponent<Image>();
        InputField field = rt.gameObject.AddComponent<InputField>();
        field.textComponent = Label(rt, "Text", "");
        var slider = rt.gameObject.AddComponent<NumericSlider>();
        slider.maxValue = 999;
        slider.valueLabel = field;
        slider.decrease = ArrowButton(row, name + " -");
        slider.increase = ArrowButton(row, name + " +");
        return slider;
    }
}
