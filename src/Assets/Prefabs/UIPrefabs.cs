/*
 * Builds every interface prefab and Resources asset in code, before the first scene loads, so that
 * later loads by path find them already filled. Each root comes from Prefab, which names it after
 * the last path segment, registers it and sizes it. The other helpers then hang components and
 * children on it. Child is the base of all of them, and MechlabArmorUIPrefab and OptionsMenuPrefab
 * call it too. Most helpers return the component they made, so the caller can wire it into another
 * component's fields: Dropdown, ScrollRect, HTALPanel and MPScreen are wired this way. A GUISkin
 * and a header TextAsset are registered last.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The interface's prefabs and Resources assets, in their plainest working form: the objects, components and children
/// that the code looks up. MainUI's serialized prefabs are "Prefabs/" + their MainUI.PrefabTypes name (Main hands them
/// to MainUI); the templates that the code loads itself are under "UIPrefabs/". The art on them is set by the code.
/// </summary>
public static class UIPrefabs
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        // MainUI.prefabs
        {
            // The button is a bare 82x82 Image with a Button on it and no label.
            GameObject button = Prefab("Prefabs/MainUIButton", 82, 82);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
        }
        {
            GameObject panel = Prefab("Prefabs/MultiplayerPanel", 512, 160);
            panel.AddComponent<Image>().color = Color.clear;
            // The rows sit at y = 48 - 48 * i, which gives 48, 0 and -48 inside the 160-high
            // panel. Each row has its label at x -160 and a 256-wide field at x 96.
            string[] labels = { "Player name:", "Server IP:", "Port:" };
            for (int i = 0; i < labels.Length; i++)
            {
                RectTransform row = Child(panel.transform, labels[i], 512, 32, new Vector2(0, 48 - 48 * i));
                Label(row, labels[i], 160, new Vector2(-160, 0));
                InputField field = Field(row, 256, new Vector2(96, 0));
                // Only the third row, the port, is limited to integer input.
                if (i == 2)
                {
                    field.contentType = InputField.ContentType.IntegerNumber;
                }
            }
        }
        {
            GameObject axes = Prefab("Prefabs/AxisDebugger", 256, 160);
            axes.AddComponent<AxisDebugger>();
        }
        MakeToggle(Prefab("Prefabs/Toggle", 16, 16));
        {
            // This is the same 16x16 box as "Prefabs/Toggle", with an empty 128-wide label placed
            // to its right at x 80.
            GameObject labeled = Prefab("Prefabs/LabeledToggle", 16, 16);
            MakeToggle(labeled);
            Label(labeled.transform, "", 128, new Vector2(80, 0));
        }
        // The pivot is top left for one panel and top right for the other; everything else about
        // the two is the same.
        InfoPanel(Prefab("Prefabs/TopLeftInfo", 420, 64), new Vector2(0, 1));
        InfoPanel(Prefab("Prefabs/TopRightInfo", 420, 64), new Vector2(1, 1));
        {
            GameObject party = Prefab("Prefabs/PartySelector", 512, 64);
            // The pivot is at the top center, so the bar hangs down from wherever it is placed.
            // Its children are centered by the horizontal layout.
            party.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
            party.AddComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            RectTransform icon = Child(party.transform, "Icon", 64, 64, Vector2.zero);
            icon.gameObject.AddComponent<Image>();
            icon.gameObject.AddComponent<ZImageReplacer>();
        }
        LobbyScreen(Prefab("Prefabs/LobbyScreen", 1280, 720));
        {
            // The node is an 8x8 dot. A name box sits 12 above it, with a half-transparent
            // background and 8-point text. A yellow "Selected" square, 12x12, sits behind the icon
            // and starts inactive.
            GameObject node = Prefab("Prefabs/OpPointNode", 8, 8);
            node.AddComponent<Image>();
            RectTransform nameBox = Child(node.transform, "Name", 96, 16, new Vector2(0, 12));
            nameBox.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
            Label(nameBox, "", 96, Vector2.zero).fontSize = 8;
            Child(node.transform, "Icon", 8, 8, Vector2.zero).gameObject.AddComponent<Image>();
            RectTransform selected = Child(node.transform, "Selected", 12, 12, Vector2.zero);
            selected.gameObject.AddComponent<Image>().color = Color.yellow;
            selected.gameObject.SetActive(false);
        }
        MakeToggle(Prefab("Prefabs/WeapGroupToggle", 24, 24));
        {
            // Stretch makes the background fill its parent. Turning off raycastTarget lets clicks
            // pass through to the controls under it.
            GameObject background = Prefab("Prefabs/CommonBackground", 0, 0);
            Stretch(background.GetComponent<RectTransform>());
            background.AddComponent<RawImage>().raycastTarget = false;
        }
        {
            GameObject swipe = Prefab("Prefabs/Swipe", 0, 0);
            Stretch(swipe.GetComponent<RectTransform>());
            swipe.AddComponent<Image>().raycastTarget = false;
        }
        {
            GameObject version = Prefab("Prefabs/VersionLabel", 256, 24);
            RectTransform rt = version.GetComponent<RectTransform>();
            // The anchors and pivot are both at the bottom-right corner, so the label sits in that
            // corner and its text is aligned toward it.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(1, 0);
            Text text = version.AddComponent<Text>();
            text.text = "Version ";
            text.alignment = TextAnchor.LowerRight;
            text.color = Color.white;
            text.raycastTarget = false;
        }

        // The templates of MainUI's copies (SliderCopy, NewInputField, DropDownCopy, NewScrollRect) and the others
        {
            // The Slider component is added last, on the root, after its Background, Fill Area and
            // Handle Slide Area children exist.
            GameObject slider = Prefab("UIPrefabs/Slider", 160, 20);
            Child(slider.transform, "Background", 160, 20, Vector2.zero).gameObject.AddComponent<Image>();
            Child(Child(slider.transform, "Fill Area", 160, 20, Vector2.zero), "Fill", 160, 20, Vector2.zero).gameObject.AddComponent<Image>();
            Child(Child(slider.transform, "Handle Slide Area", 160, 20, Vector2.zero), "Handle", 20, 20, Vector2.zero).gameObject.AddComponent<Image>();
            slider.AddComponent<Slider>();
        }
        {
            // The placeholder and the text are two separate empty labels. Both are named "Text"
            // and are 150 wide inside the 160-wide field.
            GameObject field = Prefab("UIPrefabs/InputField", 160, 30);
            field.AddComponent<Image>();
            InputField f = field.AddComponent<InputField>();
            f.placeholder = Label(field.transform, "", 150, Vector2.zero);
            f.textComponent = Label(field.transform, "", 150, Vector2.zero);
        }
        MakeDropdown(Prefab("UIPrefabs/Dropdown", 160, 30).transform);
        MakeScrollView(Prefab("UIPrefabs/Scroll View", 200, 200).transform);

        // The HTAL armor panel (HTALPanel.Create): a picture a location, rear torsos beside the front ones, whose materials
        // show the armor left; the three lines under it
        {
            // Each part is a 20x28 image. Head is at y 80, the front torsos at y 48 and the rear
            // torsos at y 16, in the same x columns (-24, 0, 24). Arms are at ±48 and y 40, legs
            // at ±16 and y -24. The three text lines step down by 16, from y -64 to -96.
            GameObject htal = Prefab("UIPrefabs/HTALPanelPrefab", 160, 200);
            HTALPanel panel = htal.AddComponent<HTALPanel>();
            panel.head = HtalPart(htal, "Head", 0, 80);
            panel.torsoL = HtalPart(htal, "Left torso", -24, 48);
            panel.torsoC = HtalPart(htal, "Center torso", 0, 48);
            panel.torsoR = HtalPart(htal, "Right torso", 24, 48);
            panel.torsoL_R = HtalPart(htal, "Left torso rear", -24, 16);
            panel.torsoC_R = HtalPart(htal, "Center torso rear", 0, 16);
            panel.torsoR_R = HtalPart(htal, "Right torso rear", 24, 16);
            panel.armL = HtalPart(htal, "Left arm", -48, 40);
            panel.armR = HtalPart(htal, "Right arm", 48, 40);
            panel.legL = HtalPart(htal, "Left leg", -16, -24);
            panel.legR = HtalPart(htal, "Right leg", 16, -24);
            panel.extras1 = Label(htal.transform, "", 160, new Vector2(0, -64));
            panel.extras2 = Label(htal.transform, "", 160, new Vector2(0, -80));
            panel.extras3 = Label(htal.transform, "", 160, new Vector2(0, -96));
        }

        // The skin of the lobby's OnGUI: a panel's box, then its labels' style
        var skin = new GUISkin();
        skin.customStyles = new GUIStyle[] { new GUIStyle(), new GUIStyle() };
        Resources.Register("UIPrefabs/2DSkin", skin);

        Resources.Register("WeldatraHeader", new TextAsset("W E L D A T R A   console\nUnMech3 "));
    }

    // A root registered at once, so that the components added to it later get no messages (it is a prefab)
    static GameObject Prefab(string path, float width, float height)
    {
        // The name is the text after the last slash, so "UIPrefabs/Scroll View" becomes "Scroll
        // View". A path with no slash gives -1 + 1 = 0 and keeps the whole path.
        var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), typeof(RectTransform));
        Resources.Register(path, go);
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        return go;
    }

    internal static RectTransform Child(Transform parent, string name, float width, float height, Vector2 position)
    {
        // Passing false to SetParent keeps the local values, so the size and position given here
        // are relative to the parent. Because a RectTransform is returned, calls can nest, as in
        // Child(Child(...), ...).
        var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        rt.localPosition = position;
        return rt;
    }

    /// <summary>
    /// Anchors at the parent's two corners plus a zero sizeDelta make the rect exactly the parent's
    /// size.
    /// </summary>
    static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
    }

    /// <summary>
    /// Every label is 24 high, named "Text" and left-aligned. Callers change its alignment, color
    /// or font size afterward where they need to.
    /// </summary>
    static Text Label(Transform parent, string text, float width, Vector2 position)
    {
        Text label = Child(parent, "Text", width, 24, position).gameObject.AddComponent<Text>();
        label.text = text;
        label.alignment = TextAnchor.MiddleLeft;
        return label;
    }

    /// <summary>
    /// The field is 30 high, and its text is 10 narrower than the field: a 256-wide field gets a
    /// 246-wide text.
    /// </summary>
    static InputField Field(Transform parent, float width, Vector2 position)
    {
        RectTransform rt = Child(parent, "InputField", width, 30, position);
        rt.gameObject.AddComponent<Image>();
        InputField field = rt.gameObject.AddComponent<InputField>();
        field.textComponent = Label(rt, "", width - 10, Vector2.zero);
        return field;
    }

    static Image HtalPart(GameObject panel, string name, float x, float y)
    {
        // Each part gets a new Material of its own, so no two parts share one.
        Image part = Child(panel.transform, name, 20, 28, new Vector2(x, y)).gameObject.AddComponent<Image>();
        part.material = new Material(Shader.Find("UnMech3/UI/Default"));
        return part;
    }

    // a box with the check mark as its graphic, unchecked
    static Toggle MakeToggle(GameObject go)
    {
        go.AddComponent<Image>();
        Toggle toggle = go.AddComponent<Toggle>();
        // SetIsOnWithoutNotify sets the toggle off without firing onValueChanged. The check mark
        // below is made the same size as the box.
        toggle.SetIsOnWithoutNotify(false);
        Vector2 size = go.GetComponent<RectTransform>().sizeDelta;
        toggle.graphic = Child(go.transform, "Checkmark", size.x, size.y, Vector2.zero).gameObject.AddComponent<Image>();
        return toggle;
    }

    // a title, then the line that the mechlab writes
    static void InfoPanel(GameObject go, Vector2 pivot)
    {
        go.GetComponent<RectTransform>().pivot = pivot;
        go.AddComponent<Image>().color = Color.clear;
        // The title is a 420x8 image placed 24 above the center. The white 400-wide label at the
        // center is the line that the mechlab writes.
        Child(go.transform, "Title", 420, 8, new Vector2(0, 24)).gameObject.AddComponent<Image>();
        Label(go.transform, "", 400, Vector2.zero).color = Color.white;
    }

    // the caption, the arrow and the hidden list: an item (toggle, check mark, label) over a scroll view with its bar
    static Dropdown MakeDropdown(Transform parent)
    {
        // In a 160-wide dropdown, the 130-wide caption sits at x -10 and the 20-wide arrow at x
        // 65. The 150-high template is placed 90 below the center.
        parent.gameObject.AddComponent<Image>();
        Text caption = Label(parent, "", 130, new Vector2(-10, 0));
        Child(parent, "Arrow", 20, 20, new Vector2(65, 0)).gameObject.AddComponent<Image>();
        RectTransform template = Child(parent, "Template", 160, 150, new Vector2(0, -90));
        ScrollRect scroll = MakeScrollView(template);
        RectTransform item = Child(scroll.content, "Item", 160, 20, Vector2.zero);
        Toggle toggle = item.gameObject.AddComponent<Toggle>();
        item.gameObject.AddComponent<Image>();
        toggle.graphic = Child(item, "Item Checkmark", 20, 20, new Vector2(-70, 0)).gameObject.AddComponent<Image>();
        Text itemLabel = Label(item, "", 130, new Vector2(10, 0));
        // The template is hidden before the Dropdown is added, and its references are set right
        // after, so the list stays closed until the Dropdown shows it.
        template.gameObject.SetActive(false);
        Dropdown dropdown = parent.gameObject.AddComponent<Dropdown>();
        dropdown.template = template;
        dropdown.captionText = caption;
        dropdown.itemText = itemLabel;
        return dropdown;
    }

    // a viewport with the content, and the vertical bar whose handle is its image
    static ScrollRect MakeScrollView(Transform parent)
    {
        // The size is read from the parent, so the parent must already be sized, as Prefab and
        // Child do. For a 200-wide view, the viewport is 180 wide at x -10, and the 20-wide bar
        // sits at x 90, filling the rightmost 20.
        Vector2 size = parent.GetComponent<RectTransform>().sizeDelta;
        parent.gameObject.AddComponent<Image>();
        RectTransform viewport = Child(parent, "Viewport", size.x - 20, size.y, new Vector2(-10, 0));
        viewport.gameObject.AddComponent<Image>();
        // With showMaskGraphic off, the Mask clips the content without drawing the viewport's own
        // image.
        viewport.gameObject.AddComponent<Mask>().showMaskGraphic = false;
        RectTransform content = Child(viewport, "Content", size.x - 20, size.y, Vector2.zero);
        // A top pivot lets the content grow downward from the viewport's top.
        content.pivot = new Vector2(0.5f, 1);
        RectTransform bar = Child(parent, "Scrollbar Vertical", 20, size.y, new Vector2(size.x / 2 - 10, 0));
        bar.gameObject.AddComponent<Image>();
        Scrollbar scrollbar = bar.gameObject.AddComponent<Scrollbar>();
        // The handle is 40 high inside a sliding area as tall as the view, and it is also the
        // image that the scrollbar uses.
        scrollbar.handleRect = Child(Child(bar, "Sliding Area", 20, size.y, Vector2.zero), "Handle", 20, 40, Vector2.zero);
        scrollbar.image = scrollbar.handleRect.gameObject.AddComponent<Image>();
        ScrollRect scroll = parent.gameObject.AddComponent<ScrollRect>();
        scroll.content = content;
        scroll.verticalScrollbar = scrollbar;
        return scroll;
    }

    // MPScreen's lobby: the chat, the players, the lance, the area map, the team and area lists, back and launch
    static void LobbyScreen(GameObject go)
    {
        // Positions are offsets from the center of the 1280x720 screen. Chat and players are on
        // the left, the lance in the middle and the map on the right. The team and area lists sit
        // on the top line at y 320, and Back and Launch sit in the bottom corners at y -320.
        go.AddComponent<Image>().color = Color.clear;
        MPScreen lobby = go.AddComponent<MPScreen>();
        lobby.mpChatContainer = MakeScrollView(Child(go.transform, "Chat", 480, 240, new Vector2(-360, -160)));
        lobby.chatLog = Label(lobby.mpChatContainer.content, "", 440, Vector2.zero);
        lobby.chatLog.alignment = TextAnchor.UpperLeft;
        lobby.chatInput = Field(go.transform, 480, new Vector2(-360, -300));
        lobby.mpPlayerListUI = MakeScrollView(Child(go.transform, "Players", 320, 240, new Vector2(-400, 160)));
        lobby.mpPlayerListName = Label(lobby.mpPlayerListUI.content, "", 280, Vector2.zero);
        // The player-name label is made and then left inactive.
        lobby.mpPlayerListName.gameObject.SetActive(false);
        lobby.mpPlayerMechList = MakeScrollView(Child(go.transform, "Lance", 320, 360, new Vector2(-40, 100)));
        // The lance list's content gets a vertical layout, so any entries added to it stack.
        lobby.mpPlayerMechList.content.gameObject.AddComponent<VerticalLayoutGroup>();
        lobby.mpMapArea = MakeScrollView(Child(go.transform, "Map", 400, 400, new Vector2(380, 80)));
        lobby.selTeam = Label(go.transform, "Team:", 160, new Vector2(-520, 320));
        lobby.teams = MakeDropdown(Child(go.transform, "Teams", 160, 30, new Vector2(-360, 320)));
        Label(go.transform, "Area:", 160, new Vector2(-120, 320));
        lobby.worlds = MakeDropdown(Child(go.transform, "Areas", 240, 30, new Vector2(60, 320)));
        lobby.backButton = LobbyButton(go.transform, "BACK", new Vector2(-520, -320));
        lobby.launchButton = LobbyButton(go.transform, "LAUNCH", new Vector2(520, -320));
    }

    static Button LobbyButton(Transform parent, string text, Vector2 position)
    {
        // The button object is named after its text, "BACK" or "LAUNCH", and it holds a centered
        // label 8 narrower than itself.
        RectTransform rt = Child(parent, text, 128, 40, position);
        rt.gameObject.AddComponent<Image>();
        Label(rt, text, 120, Vector2.zero).alignment = TextAnchor.MiddleCenter;
        return rt.gameObject.AddComponent<Button>();
    }
}
