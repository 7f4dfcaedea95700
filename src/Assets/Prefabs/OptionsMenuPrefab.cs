using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefab "UIPrefabs/OptionsMenu" (MainUI.NewOptionsMenu): the OptionsMenu with its four tab buttons and its four
/// sections, which OptionsMenu.Start fills. Only the Graphics section shows at first, with its tab marked as TabChange
/// marks the chosen one. The System section holds the button that opens the metadata folder; the back button leaves
/// the options. Laid out for the panel's size at 1280x720 (OptionsMenu.Update sizes it).
/// </summary>
public static class OptionsMenuPrefab
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        var go = new GameObject("OptionsMenu", typeof(RectTransform));
        Resources.Register("UIPrefabs/OptionsMenu", go);
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 464);
        var menu = go.AddComponent<OptionsMenu>();
        menu.tabColors = new ColorBlock
        {
            normalColor = new Color(1, 1, 1, 0.5f),
            highlightedColor = Color.white,
            pressedColor = Color.white,
            selectedColor = new Color(1, 1, 1, 0.5f),
            disabledColor = Color.clear,
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };

        var tabs = UIPrefabs.Child(go.transform, "Tabs", 1024, 48, new Vector2(0, 208));
        tabs.gameObject.AddComponent<HorizontalLayoutGroup>();
        menu.tabButton_Graphics = TextButton(tabs, "G R A P H I C S", 224, 48, Vector2.zero);
        menu.tabButton_Audio = TextButton(tabs, "A U D I O", 224, 48, Vector2.zero);
        menu.tabButton_Controls = TextButton(tabs, "C O N T R O L S", 224, 48, Vector2.zero);
        menu.tabButton_System = TextButton(tabs, "S Y S T E M", 224, 48, Vector2.zero);
        foreach (var tab in new[] { menu.tabButton_Audio, menu.tabButton_Controls, menu.tabButton_System })
        {
            tab.colors = menu.tabColors;
        }
        menu.tabButton_Graphics.transition = Selectable.Transition.None;
        menu.tabButton_Graphics.image.color = Color.black;

        menu.section_Graphics = Section(go.transform, "Graphics");
        menu.section_Audio = Section(go.transform, "Audio");
        menu.section_Controls = UIPrefabs.Child(go.transform, "Controls", 1152, 352, new Vector2(0, -8));
        menu.section_System = Section(go.transform, "System");
        menu.section_Audio.gameObject.SetActive(false);
        menu.section_Controls.gameObject.SetActive(false);
        menu.section_System.gameObject.SetActive(false);
        TextButton(menu.section_System, "Open metadata folder", 320, 48, Vector2.zero).onClick.AddListener(menu.OpenMetadata);

        TextButton(go.transform, "B A C K", 160, 40, new Vector2(0, -208)).onClick.AddListener(menu.ReturnFromOptions);
    }

    // the rows that OptionsMenu adds (MainUI.AutoHTab) stack in it
    static RectTransform Section(Transform parent, string name)
    {
        var section = UIPrefabs.Child(parent, name, 1152, 352, new Vector2(0, -8));
        section.gameObject.AddComponent<VerticalLayoutGroup>();
        return section;
    }

    static Button TextButton(Transform parent, string label, float width, float height, Vector2 position)
    {
        var rt = UIPrefabs.Child(parent, label.Replace(" ", ""), width, height, position);
        rt.gameObject.AddComponent<Image>();
        var button = rt.gameObject.AddComponent<Button>();
        var text = UIPrefabs.Child(rt, "Text", width, height, Vector2.zero).gameObject.AddComponent<Text>();
        text.text = label;
        text.alignment = TextAnchor.MiddleCenter;
        return button;
    }
}
