/*
 * Builds a panel with a half-transparent backdrop over the whole UI and a centred scroll view of
 * label and input rows. Each input writes into a local CustomAreaData when editing ends. The
 * lambdas capture that object, so it lives on after the method returns. Leaving the options screen
 * saves key bindings and settings, then restores the earlier stage.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    private void NewMPAreaWindow()
    {
        // Rows are width minus four tab heights: 800 - 256 = 544, which exactly fills the space
        // inside the 128-pixel left and right padding.
        int width = 800;
        int _tabHeight = 64;
        string _fontName = "main_darkgreen";
        var i1 = CreateImageRect(mainUI.transform);
        i1.color = new Color(0, 0, 0, 0.5f);
        SetRectSize(i1.rectTransform, uiWidth, uiHeight);
        var s = NewScrollRect();
        s.transform.SetParent(i1.rectTransform, false);
        // The scroll view is 800 pixels wide and three quarters of the UI height, centred on the
        // backdrop.
        SetRectSize(s.transform as RectTransform, width, uiHeight * 0.75f);
        s.transform.localPosition = Vector3.zero;
        var img = s.gameObject.GetComponent<Image>();
        img.sprite = null;
        img.color = new Color(0, 0, 0, 0.5f);
        var content = s.content.gameObject.AddComponent<VerticalLayoutGroup>();
        // The layout group does not size its children, so each row keeps the size given by
        // SetRectSize.
        content.childControlHeight = false;
        content.childControlWidth = false;
        content.childForceExpandHeight = false;
        content.childForceExpandWidth = false;
        content.padding.top = 2;
        content.padding.bottom = content.padding.top;
        content.padding.left = _tabHeight * 2;
        content.padding.right = content.padding.left;
        content.spacing = 0;

        s.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
        s.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
        var csf = s.content.gameObject.AddComponent<ContentSizeFitter>();
        // The content grows to its preferred height, so the scroll range follows the number of
        // rows.
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        CustomAreaData cad = new CustomAreaData();
        cad.name = "Damocles sector";
        {
            var t = AutoHTab(s.content, false, true);
            SetRectSize(t, width - _tabHeight * 4, _tabHeight);
            var txt = CreateTextRect(ZFont.GetByName(fonts, _fontName), t);
            txt.text = "Area name: ";
            txt.gameObject.AddComponent<LayoutElement>();
            CreateEmptyRect(t).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
            var o = NewInputField();
            o.transform.SetParent(t, false);
            o.text = cad.name;
            // The field's current text is copied into cad.name only when editing ends, not on each
            // keystroke.
            o.onEndEdit.AddListener((a) => { cad.name = o.text; });
            o.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
        }
        {
            var t = AutoHTab(s.content, false, true);
            SetRectSize(t, width - _tabHeight * 4, _tabHeight);
            var txt = CreateTextRect(ZFont.GetByName(fonts, _fontName), t);
            txt.text = "Temperature: ";
            txt.gameObject.AddComponent<LayoutElement>();
            CreateEmptyRect(t).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
            var o = NewInputField();
            o.transform.SetParent(t, false);
            o.contentType = InputField.ContentType.DecimalNumber;
            // If parsing fails, TryParse stores 0 in temperature, so invalid or empty text resets
            // it to zero.
            o.onEndEdit.AddListener((a) => { float.TryParse(o.text, out cad.temperature); });
            o.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
        }
    }

    internal void ReturnFromOptions()
    {
        if (stage == Stage.Options)
        {
            // This runs only while in the Options stage. It overwrites keymaps.json in the
            // persistent data folder with the current binding overrides.
            string json = Main.reader.inputs.actions.SaveBindingOverridesAsJson();
            File.WriteAllText(Application.persistentDataPath + @"/keymaps.json", json);
            reader.SaveSettings();

            // Returns to whichever stage was stored in stage_returnFromOptions, then resets the
            // options menu to its Graphics tab.
            stage = stage_returnFromOptions;
            optionsMenu.TabChange(OptionsMenu.Section.Graphics);
            OptionsMenu.SetOccludables(false);
        }
    }
}
