/*
 * Covers part of the main menu's behaviour: leaving and joining a multiplayer lobby, rebuilding
 * the multiplayer area dropdown, UI scaling, UI sound playback, the loading bar and resetting the
 * swipe transition material. It also holds static get-or-add helpers that configure Unity layout
 * groups and layout elements. Joining is guarded by the shared stage field: it is set to
 * MultiplayerJoining before the join coroutine first yields, and leaving the lobby sets it to
 * BackToMain. The networked property and the reader object decide whether network calls are made.
 */
using Mech3DotNet;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Does nothing unless the stage is MultiplayerLobby; otherwise it disconnects when networked,
    /// resets the swipe material, starts the closing swipe and moves the stage to BackToMain.
    /// </summary>
    internal void BackFromLobby()
    {
        if (stage == MainUI.Stage.MultiplayerLobby)
        {
            if (networked)
            {
                reader.netBenchWrapper.ProperDisconnect();
            }
            SwipeReset();
            StartCoroutine(AutoSwipeClose(false));
            stage = MainUI.Stage.BackToMain;
        }
    }

    /// <summary>
    /// The label is created as a child of the button's rect at the given local offset, which is
    /// zero by default; turning off raycastTarget keeps the text from catching pointer events aimed
    /// at the button.
    /// </summary>
    internal void QuickLabel(Image connectButton, string txt, MainUI.ZFont zFont, Vector3 offset = default(Vector3))
    {
        Text text3 = CreateTextRect(zFont, connectButton.rectTransform);
        text3.text = txt;
        text3.raycastTarget = false;
        text3.rectTransform.localPosition = offset;
    }

    /// <summary>
    /// Both screen sides must be strictly larger than 1280x720 and uiScale exactly 1 to scale with
    /// screen size. For example, 1920x1080 at scale 1 scales against the 1280x720 reference, while
    /// exactly 1280x720 or any other uiScale falls back to constant pixel size.
    /// </summary>
    private void UIScalerUpdate()
    {
        if (Screen.width > 1280 && Screen.height > 720 && Main.reader.quickSettings.uiScale == 1f)
        {
            scalerComponent.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scalerComponent.referenceResolution = new Vector2(1280f, 720f);
            return;
        }
        scalerComponent.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
    }

    /// <summary>
    /// The new options menu sits one UI width to the left of pageMain's origin, with width uiWidth
    /// and height uiHeight minus 256.
    /// </summary>
    private void ControlsOptions(Transform pageMain)
    {
        float num = MainUI.uiWidth;
        MonoBehaviour monoBehaviour = NewOptionsMenu();
        monoBehaviour.transform.SetParent(pageMain, false);
        monoBehaviour.transform.localPosition = new Vector3(-MainUI.uiWidth, 0f, 0f);
        SetRectSize(monoBehaviour.transform as RectTransform, num, MainUI.uiHeight - 256f);
    }

    /// <summary>
    /// Volume is read from quick settings on each call, so a changed setting applies from the next
    /// sound played through this source.
    /// </summary>
    public static void UISoundPlayback(AudioSource UIaudio, AudioClip clip, float pitch = 1f)
    {
        UIaudio.pitch = pitch;
        UIaudio.clip = clip;
        UIaudio.volume = Main.reader.quickSettings.soundVolume;
        UIaudio.Play();
    }

    /// <summary>
    /// The preferred width is written only when flexWidth is 0 and pref is non-zero; in every other
    /// case any existing preferred width is left as it was.
    /// </summary>
    internal static void Layout_FlexWidth(RectTransform rect, float flexWidth, float pref = 0f)
    {
        LayoutElement layoutElement = ItemLayoutElement(rect.gameObject);
        layoutElement.flexibleWidth = flexWidth;
        if (flexWidth == 0f && pref != 0f)
        {
            layoutElement.preferredWidth = pref;
        }
    }

    internal static void Layout_FlexHeight(RectTransform rect, float flexHeight, float pref = 0f)
    {
        LayoutElement layoutElement = ItemLayoutElement(rect.gameObject);
        layoutElement.flexibleHeight = flexHeight;
        if (flexHeight == 0f && pref != 0f)
        {
            layoutElement.preferredHeight = pref;
        }
    }

    /// <summary>
    /// Get-or-add: repeated calls on the same object reuse one LayoutElement instead of stacking
    /// new ones.
    /// </summary>
    internal static LayoutElement ItemLayoutElement(GameObject obj)
    {
        LayoutElement layoutElement = obj.GetComponent<LayoutElement>();
        if (layoutElement == null)
        {
            layoutElement = obj.AddComponent<LayoutElement>();
        }
        return layoutElement;
    }

    /// <summary>
    /// Like the other list helpers, this creates the HorizontalLayoutGroup if missing; v1 and v2
    /// set control of child width and height, and both default to false.
    /// </summary>
    internal static void HorizontalList_ControlSize(GameObject obj, bool v1 = false, bool v2 = false)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = HorizontalList_Exist(obj);
        horizontalLayoutGroup.childControlWidth = v1;
        horizontalLayoutGroup.childControlHeight = v2;
    }

    /// <summary>
    /// v3 and v4 set force-expand of width and height; calling with no flags turns both off.
    /// </summary>
    internal static void HorizontalList_ControlExpand(GameObject obj, bool v3 = false, bool v4 = false)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = HorizontalList_Exist(obj);
        horizontalLayoutGroup.childForceExpandWidth = v3;
        horizontalLayoutGroup.childForceExpandHeight = v4;
    }

    internal static void HorizontalList_ControlExpandStretch(GameObject obj, bool v1 = false, bool v2 = false, bool v3 = false, bool v4 = false)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = HorizontalList_Exist(obj);
        horizontalLayoutGroup.childControlWidth = v1;
        horizontalLayoutGroup.childControlHeight = v2;
        horizontalLayoutGroup.childForceExpandWidth = v3;
        horizontalLayoutGroup.childForceExpandHeight = v4;
    }

    internal static HorizontalLayoutGroup HorizontalList_Exist(GameObject obj)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = obj.GetComponent<HorizontalLayoutGroup>();
        if (horizontalLayoutGroup == null)
        {
            horizontalLayoutGroup = obj.AddComponent<HorizontalLayoutGroup>();
        }
        return horizontalLayoutGroup;
    }

    /// <summary>
    /// Vertical counterparts of the horizontal helpers, with the same flag meanings and defaults.
    /// </summary>
    internal static void VerticalList_ControlSize(GameObject obj, bool v1 = false, bool v2 = false)
    {
        VerticalLayoutGroup component = VerticalList_Exist(obj);
        component.childControlWidth = v1;
        component.childControlHeight = v2;
    }

    internal static void VerticalList_ControlExpand(GameObject obj, bool v3 = false, bool v4 = false)
    {
        VerticalLayoutGroup component = VerticalList_Exist(obj);
        component.childForceExpandWidth = v3;
        component.childForceExpandHeight = v4;
    }

    internal static void VerticalList_ControlSizeExpand(GameObject obj, bool v1 = false, bool v2 = false, bool v3 = false, bool v4 = false)
    {
        VerticalLayoutGroup component = VerticalList_Exist(obj);
        component.childControlWidth = v1;
        component.childControlHeight = v2;
        component.childForceExpandWidth = v3;
        component.childForceExpandHeight = v4;
    }

    /// <summary>
    /// Writes the four sides straight into the group's existing padding object, in the order left,
    /// right, top, bottom.
    /// </summary>
    internal static void VerticalList_Padding(GameObject obj, int left, int right, int top, int bottom)
    {
        VerticalLayoutGroup component = VerticalList_Exist(obj);
        component.padding.left = left;
        component.padding.right = right;
        component.padding.top = top;
        component.padding.bottom = bottom;
    }

    internal static VerticalLayoutGroup VerticalList_Exist(GameObject obj)
    {
        VerticalLayoutGroup verticalLayoutGroup = obj.GetComponent<VerticalLayoutGroup>();
        if (verticalLayoutGroup == null)
        {
            verticalLayoutGroup = obj.AddComponent<VerticalLayoutGroup>();
        }
        return verticalLayoutGroup;
    }

    internal void AreaListMP_Refresh()
    {
        StopCoroutine(AreaListMP_Refreshing());
        StartCoroutine(AreaListMP_Refreshing());
    }

    /// <summary>
    /// Waits 0.1 seconds, then rebuilds the area dropdown from the network wrapper's custom areas,
    /// but only when networked.
    /// </summary>
    private IEnumerator AreaListMP_Refreshing()
    {
        yield return new WaitForSeconds(0.1f);
        if (networked)
        {
            MPScreen.main.worlds.ClearOptions();
            MPScreen.main.selectedOpPoint = null;
            List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
            // Dropdown indices run from 0, but area keys need not, so this map links each option
            // to its key; for example, areas keyed 5 and 9 become options 0 and 1, mapping to 5
            // and 9 in the dictionary's enumeration order.
            Dictionary<int, int> areaIdByOption = new Dictionary<int, int>();
            int index = 0;
            foreach (KeyValuePair<int, CustomAreaData> ka in reader.netBenchWrapper.customAreas)
            {
                Dropdown.OptionData or = new Dropdown.OptionData();
                or.text = ka.Value.name;
                data.Add(or);
                areaIdByOption.Add(index, ka.Key);
                index++;
            }
            MPScreen.main.worlds.options = data;
            // Clearing listeners first stops repeated refreshes from stacking one handler per
            // refresh.
            MPScreen.main.worlds.onValueChanged.RemoveAllListeners();
            MPScreen.main.worlds.onValueChanged.AddListener(delegate (int x)
            {
                // Looks up the area through the dropdown's current value and the index map, not
                // through the handler argument.
                MPScreen.main.area = reader.netBenchWrapper.customAreas[areaIdByOption[MPScreen.main.worlds.value]];
            });
            MPAreaTabUI.RefreshAllDropnodes();
        }
        yield return null;
    }

    internal void AreaListMP_AddEntry(CustomAreaData area)
    {
        if (!Main.minimal && reader.networked)
        {
            // flag stays true when no URI data is present; with URI data it is true only if its
            // areaID parses as an integer equal to this area's ID.
            bool flag = true;
            if (NetWrapper.uriData != null)
            {
                flag = false;
                int num = -1;
                if (int.TryParse(NetWrapper.uriData.areaID, out num) && area.ID == num)
                {
                    flag = true;
                }
            }
            // A hidden area seen by a non-admin returns here unless URI data exists and names this
            // area.
            if (area.hidden && !reader.netBenchWrapper.admin)
            {
                if (NetWrapper.uriData == null || !flag)
                {
                    return;
                }
            }
        }
    }

    internal void AreaListMP_RemEntry(CustomAreaData area)
    {
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {
        }
    }

    internal void AreaListMP_RemEntry(int id)
    {
        if (!Main.minimal && reader.networked && !reader.network.fullAuthLocal)
        {
        }
    }

    /// <summary>
    /// Because the coroutine sets the stage before its first yield, a second call made while
    /// joining is ignored.
    /// </summary>
    internal void MultiplayerLobbyJoin(string ipField, string portField, bool swipeReset = false)
    {
        if (stage != MainUI.Stage.MultiplayerJoining)
        {
            StartCoroutine(AutoJoinMatch(ipField, portField, swipeReset));
        }
    }

    private IEnumerator AutoJoinMatch(string ipField, string portField, bool swipeReset = false)
    {
        stage = MainUI.Stage.MultiplayerJoining;
        // The join steps run one second after the call.
        yield return new WaitForSeconds(1f);
        if (swipeReset)
        {
            SwipeReset();
            StartCoroutine(AutoSwipeOpen());
        }
        // If the port text does not parse, portNum stays 0; for example "abc" joins and saves port
        // "0".
        int portNum = 0;
        int.TryParse(portField, out portNum);
        // Fixed map and mission values are stored along with the last server and port before
        // joining.
        Main.reader.quickSettings.map = "c3";
        Main.reader.quickSettings.mission = "readerm1";
        Main.reader.quickSettings.lastServer = ipField;
        Main.reader.quickSettings.lastPort = portNum.ToString();
        // The typed address is resolved through NetWrapper.GetIP before QuickJoin, and the
        // settings are saved after the join call.
        string realIP = NetWrapper.GetIP(ipField);
        Main.reader.network.QuickJoin(realIP, portNum);
        Main.reader.SaveSettings();
        yield return null;
    }

    /// <summary>
    /// Builds "icon_" plus the lowercased chassis enum name plus "_red"; for example, a chassis
    /// named Abc gives "icon_abc_red".
    /// </summary>
    public static string MechIcon_Yellow(Mech.Chassis chas)
    {
        return "icon_" + chas.ToString().ToLowerInvariant() + "_red";
    }

    /// <summary>
    /// Same pattern with a "_green" suffix.
    /// </summary>
    public static string MechIcon_Green(Mech.Chassis chas)
    {
        return "icon_" + chas.ToString().ToLowerInvariant() + "_green";
    }

    /// <summary>
    /// Sets left to v, then copies it to the other three sides, so all padding equals v.
    /// </summary>
    private static void PaddingSet(HorizontalLayoutGroup hlg, int v)
    {
        hlg.padding.left = v;
        hlg.padding.right = hlg.padding.left;
        hlg.padding.top = hlg.padding.left;
        hlg.padding.bottom = hlg.padding.left;
    }

    /// <summary>
    /// Adds an empty rect whose horizontal group leaves child sizes alone, while the size fitter
    /// fits the rect to its children's preferred size by default.
    /// </summary>
    private static RectTransform AutofitHTab(RectTransform content, ContentSizeFitter.FitMode hFit = ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode vFit = ContentSizeFitter.FitMode.PreferredSize)
    {
        RectTransform r = CreateEmptyRect(content);
        HorizontalLayoutGroup horizontalLayoutGroup = r.gameObject.AddComponent<HorizontalLayoutGroup>();
        horizontalLayoutGroup.childControlHeight = false;
        horizontalLayoutGroup.childControlWidth = false;
        horizontalLayoutGroup.childForceExpandHeight = false;
        horizontalLayoutGroup.childForceExpandWidth = false;
        ContentSizeFitter component = r.gameObject.AddComponent<ContentSizeFitter>();
        component.horizontalFit = hFit;
        component.verticalFit = vFit;
        return r;
    }

    /// <summary>
    /// Adds a half-transparent black background image whose horizontal group aligns children
    /// middle-left and never force-expands them.
    /// </summary>
    internal static RectTransform AutoHTab(RectTransform content, bool cHeight = false, bool cWidth = false)
    {
        Image image = CreateImageRect(content);
        image.color = new Color(0f, 0f, 0f, 0.5f);
        RectTransform rectTransform = image.rectTransform;
        HorizontalLayoutGroup horizontalLayoutGroup = rectTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
        horizontalLayoutGroup.childControlHeight = cHeight;
        horizontalLayoutGroup.childControlWidth = cWidth;
        horizontalLayoutGroup.childForceExpandHeight = false;
        horizontalLayoutGroup.childForceExpandWidth = false;
        horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
        return rectTransform;
    }

    /// <summary>
    /// Clears SatMap when this component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        SatMap.ClearAll();
    }

    /// <summary>
    /// Shows the bar, sets its fill to progress and moves its parent to the last sibling so it
    /// draws above the other siblings.
    /// </summary>
    public void ProgressLoadingBar(float progress)
    {
        loadingBar1Parent.gameObject.SetActive(true);
        loadingBar1.fillAmount = progress;
        loadingBar1Parent.rectTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Sets the swipe open and close values to 1, the letter-open value to 0 and the colour to
    /// black, before an open or close swipe coroutine starts.
    /// </summary>
    private void SwipeReset()
    {
        swipeMat.SetFloat(mat_swipeOpen, 1f);
        swipeMat.SetFloat(mat_swipeClose, 1f);
        swipeMat.SetFloat(mat_swipeLetterOpen, 0f);
        swipeMat.SetColor(mat_swipeColor, Color.black);
    }

    /// <summary>
    /// Passes through the reader's networked flag.
    /// </summary>
    public bool networked
    {
        get
        {
            return reader.networked;
        }
    }
}
