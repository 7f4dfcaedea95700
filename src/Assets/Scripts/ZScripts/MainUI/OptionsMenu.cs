/*
 * Builds the options screen in code when the object starts and ties each control to the settings
 * object reached through Main.reader, with MainUI supplying widget copies, fonts and the UI size.
 * Start runs once: it hooks the four tab buttons, fills the Graphics section with quality,
 * resolution and UI-scale rows, fills the Audio section with two volume sliders and a toggle, and
 * fills the Controls section with a scroll view holding one rebind row per action plus axis
 * sensitivity, deadzone, invert and auto-return rows. TabChange switches the shown panel and
 * highlighted tab by updating `section`, which the sectionPanel and sectionTab properties read,
 * and creates or removes an AxisDebugger instance on entering or leaving Controls. The quality,
 * resolution and UI-scale controls refuse changes while the menu was opened from a mission,
 * reverting the control and showing a message box. Toggles and display changes call SaveSettings
 * at once, while the sliders only write into quickSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using System.IO;
using UnityEngine.SceneManagement;
using Mech3D;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// Every public field below is dereferenced in Start, so all of them must be assigned on the
/// component before the object starts, or Start throws part way through building the rows.
/// </summary>
public class OptionsMenu : MonoBehaviour
{

    /// <summary>
    /// Each button is bound to one Section in Start, and sectionTab returns the button for the
    /// current section so TabChange can restyle it.
    /// </summary>
    public Button tabButton_Graphics, tabButton_Audio, tabButton_Controls, tabButton_System;
    /// <summary>
    /// TabChange shows and hides these panels through sectionPanel; Start adds rows to the
    /// Graphics, Audio and Controls panels, and this class adds none to the System panel.
    /// </summary>
    public RectTransform section_Graphics, section_Audio, section_Controls, section_System;
    /// <summary>
    /// Holds the section that is currently shown. TabChange hides the panel for this value before
    /// switching, so its starting value has to match the panel that is actually visible, or the
    /// wrong panel stays on screen.
    /// </summary>
    public Section section;
    /// <summary>
    /// tabColors is the ColorBlock put back on a tab button when it stops being the current tab,
    /// restoring its normal tint behaviour.
    /// </summary>
    public UnityEngine.UI.ColorBlock tabColors, tabColorsSel;
    /// <summary>
    /// Members map one-to-one to buttons and panels in the sectionPanel and sectionTab switches; a
    /// new member needs a case in both, or they return null and TabChange throws.
    /// </summary>
    public enum Section
    {
        Graphics, Audio,
        Controls, System,
    }
    void Start()
    {
        // Must exist before any row below is added to it, because every section appends its rows
        // to this list.
        optionsPanelOccludables = new List<GameObject>();
        // Each anonymous delegate captures a fixed Section value, so all four buttons share the
        // one TabChange handler.
        tabButton_Graphics.onClick.AddListener(delegate { TabChange(Section.Graphics); });
        tabButton_Audio.onClick.AddListener(delegate { TabChange(Section.Audio); });
        tabButton_Controls.onClick.AddListener(delegate { TabChange(Section.Controls); });
        tabButton_System.onClick.AddListener(delegate { TabChange(Section.System); });
        // Most rows are iw minus 4 * hMargins wide, and the toggle rows use iwo, which is twice
        // the UI width. Example: uiWidth 1920 gives rows 1920 - 256 = 1664 wide and toggle rows
        // 3840 - 256 = 3584 wide.
        float iw = MainUI.uiWidth, iwo = MainUI.uiWidth * 2;
        // Shown whenever a display setting is changed while stage_returnFromOptions is InGame.
        string onMissionWarning = "Exit the ongoing mission before changing this setting.";
        // Looked up once by name in ui.fonts and passed to almost every label, number and helper
        // below.
        MainUI.ZFont font_MainDarkGreen = MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen");
        int hMargins = 64;
        RectTransform tab;
        {// QUALITY SECTION
            // MainUI.AutoHTab creates the row under the Graphics panel. Its Image is made
            // transparent so only the row's children show.
            tab = MainUI.AutoHTab(section_Graphics);
            tab.SetRectSize(iw - hMargins * (4), 64).GetComponent<Image>().color = Color.clear;
            {// Quality label
                var qualLabel = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                qualLabel.text = "Quality: ";
                // A LayoutElement is added so the row's layout sizes the label along with its
                // other children.
                qualLabel.gameObject.AddComponent<LayoutElement>();
            }
            {//empty
                // The flexible empty cell takes whatever width is left in the row, which pushes
                // the dropdown to the far right.
                MainUI.CreateEmptyRect(tab).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
            }
            {// Qualities dropdown
                // DropDownCopy supplies a fresh Dropdown. Parenting with worldPositionStays false
                // keeps its local size and position values instead of converting them from world
                // space.
                var quals = ui.DropDownCopy();
                quals.gameObject.transform.SetParent(tab, false);
                quals.transform.localPosition = new Vector3((-uiWidth) / 2, (uiHeight) / 2, 0);
                quals.transform.Translate(0, 0, 0, Space.Self);
                // 224 is the same preferred width that every slider below uses, so the right-hand
                // controls line up across rows.
                quals.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                quals.ClearOptions();
                var qualOptionsList = new List<Dropdown.OptionData>();
                Dropdown.OptionData qualOption = null;
                // Options are added in QualitySettings.names order, so a dropdown index equals a
                // quality level index. That is what lets GetQualityLevel be assigned straight to
                // value and value be passed straight to SetQualityLevel.
                foreach (var item in QualitySettings.names)
                {
                    qualOption = new Dropdown.OptionData(item);
                    qualOptionsList.Add(qualOption);
                }
                quals.AddOptions(qualOptionsList);
                // This is set before the listener is added, so the first assignment does not run
                // the handler.
                quals.value = QualitySettings.GetQualityLevel();
                quals.onValueChanged.AddListener(delegate
                {
                    // When the menu was opened from a mission, the dropdown is put back to the
                    // active level with SetValueWithoutNotify, which avoids running this handler
                    // again, and the warning is shown instead.
                    if (ui.stage_returnFromOptions == MainUI.Stage.InGame) { quals.SetValueWithoutNotify(QualitySettings.GetQualityLevel()); MessageBox.QuickMessageBox(onMissionWarning); return; }
                    QualitySettings.SetQualityLevel(quals.value);
                });
                // Added to optionsPanelOccludables, which this class only ever appends to.
                optionsPanelOccludables.Add(quals.gameObject);
            }
        }
        {// RESOLUTIONS
            tab = MainUI.AutoHTab(section_Graphics);
            tab.SetRectSize(iw - hMargins * 4, 64).GetComponent<Image>().color = Color.clear;
            {// resolution label
                var resLabel = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                resLabel.text = "Resolutions: ";
                resLabel.gameObject.AddComponent<LayoutElement>();
            }
            {//empty
                MainUI.CreateEmptyRect(tab).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
            }
            {// Resolutions dropdown
                var reses = ui.DropDownCopy();
                reses.gameObject.transform.SetParent(tab, false);
                reses.transform.localPosition = new Vector3((-uiWidth) / 2, (uiHeight) / 2, 0);
                reses.transform.Translate(0, 0, 0, Space.Self);
                reses.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;

                var resolutions = new Dictionary<int, Resolution>();// we dont show weirdly tiny resolutions (e.g. 640x480) to the user and clamp it to above 1024x768, not the actual options for resolution available on the device that we don't care about here but the dropdown shows
                int resCounter = 0;
                foreach (var res in Screen.resolutions)
                {
                    // resCounter advances for every entry, kept or not, so each key stays the
                    // entry's index in Screen.resolutions. Example: [800x600, 1280x1024,
                    // 1920x1080] keeps keys 1 and 2, which become dropdown positions 0 and 1.
                    if (res.width >= 1024 && res.height >= 768) resolutions.Add(resCounter, res);
                    resCounter++;
                }
                reses.ClearOptions();
                var resOptionsList = new List<Dropdown.OptionData>();
                Dropdown.OptionData resOption = null;
                // Stays -1 when no listed option matches the current resolution, for example when
                // the screen runs below 1024x768.
                int currentResValue = -1;
                int rco2 = 0;
                // rco2 counts dropdown positions in the dictionary's enumeration order. This is
                // the same order used to build the option list and, in the handler below, to map a
                // chosen position back to a key.
                foreach (var res in resolutions)
                {
                    var item = res.Value;
                    // The label shows width, height and refresh rate, so the same size at two
                    // refresh rates appears as two separate options.
                    resOption = new Dropdown.OptionData(item.width + " x " + item.height + " at " + item.refreshRate + "Hz");
                    resOptionsList.Add(resOption);
                    Resolution currentRes = Screen.currentResolution;
                    // A match needs width, height and refresh rate all to be equal. A size match
                    // on its own leaves currentResValue at -1.
                    if (currentRes.width == item.width && currentRes.height == item.height && currentRes.refreshRate == item.refreshRate)
                    { currentResValue = rco2; }
                    rco2++;
                }
                reses.AddOptions(resOptionsList);
                // Without a match the dropdown keeps its default selection, so its shown value
                // need not be the active resolution.
                if (currentResValue != -1) reses.value = currentResValue;
                reses.onValueChanged.AddListener(delegate
                {
                    // The dropdown reverts to currentResValue, which was captured while building
                    // the menu, not to a selection made later. If there was no match, it is left
                    // on the refused choice.
                    if (ui.stage_returnFromOptions == MainUI.Stage.InGame) { if (currentResValue != -1) reses.SetValueWithoutNotify(currentResValue); MessageBox.QuickMessageBox(onMissionWarning); return; }
                    int currentRes = -1;
                    int i = 0;
                    // Walks the dictionary in the same order the options were built, turning the
                    // dropdown position back into a Screen.resolutions index. Example: position 1
                    // with keys {1, 2} gives key 2. If no position matches, currentRes stays -1.
                    foreach (var res in resolutions)
                    {
                        if (i == reses.value)
                        {
                            currentRes = res.Key;
                            break;
                        }
                        i++;
                    }
                    // The stage is set to ChangeRes before ChangeResExt gets the
                    // Screen.resolutions index, and SaveSettings then stores the result.
                    ui.stage = MainUI.Stage.ChangeRes;
                    Main.reader.ChangeResExt(currentRes, -1);
                    reader.SaveSettings();
                });
                optionsPanelOccludables.Add(reses.gameObject);
            }
            {
                // A helper-built toggle row on the Graphics panel, using the doubled width iwo.
                var t = QuickToggle("Proportional UI size  ", font_MainDarkGreen, section_Graphics, iwo - hMargins * (4));
                // The toggle is on when uiScale is 1. SetIsOnWithoutNotify keeps this setup step
                // from running the listener.
                t.SetIsOnWithoutNotify(reader.quickSettings.uiScale == 1);
                {// uiscale listeners
                    t.onValueChanged.AddListener(delegate
                    {
                        // The setting is only changed while the UI is in the Options stage. The
                        // listener itself moves the stage to ChangeRes, so a second change is
                        // ignored until the stage is set back.
                        if (ui.stage == MainUI.Stage.Options)
                        {
                            if (ui.stage_returnFromOptions == MainUI.Stage.InGame) { t.SetIsOnWithoutNotify(reader.quickSettings.uiScale == 1); MessageBox.QuickMessageBox(onMissionWarning); return; }
                            // Flips uiScale between 1 and 0. Any value other than 1 becomes 1.
                            if (reader.quickSettings.uiScale == 1) reader.quickSettings.uiScale = 0; else reader.quickSettings.uiScale = 1;
                            ui.stage = MainUI.Stage.ChangeRes;
                            // Passes -1 for both arguments, unlike the resolution handler, which
                            // passes the chosen index. The new scale is then stored by
                            // SaveSettings.
                            Main.reader.ChangeResExt(-1, -1);
                            reader.SaveSettings();
                        }
                    });
                }
            }
        }
        {// AUDIO
            // The Audio rows follow one pattern: a left label, a flexible half-transparent bar, a
            // right-aligned number, and a 224-wide slider.
            tab = MainUI.AutoHTab(section_Audio);
            tab.SetRectSize(iw - hMargins * 4, 64).GetComponent<Image>().color = Color.clear;
            {
                var label = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                label.text = "Sound volume";
                label.alignment = TextAnchor.MiddleLeft;
                label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                // The bar is 8 high and stretches to fill the space between the label and the
                // number.
                var sep = MainUI.CreateImageRect(tab);
                sep.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                sep.color = new Color(0, 0, 0, 0.5f);
                sep.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                {
                    {
                        var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                        number.alignment = TextAnchor.MiddleRight;
                        number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                        {
                            // SliderCopy supplies a fresh Slider, which is limited here to 0 to 1
                            // to match the stored volume.
                            var slider = ui.SliderCopy();
                            slider.minValue = 0; slider.maxValue = 1;
                            slider.transform.SetParent(tab, false);
                            ((slider.transform as RectTransform)).SetRectSize(128, 18);
                            slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                            // The value is assigned before the listener is added, so the handler
                            // does not run. That is why the number text is filled in by hand on
                            // the next line.
                            slider.value = reader.quickSettings.soundVolume;
                            // Round(v * 100) / 100 keeps two decimals and Abs drops any sign.
                            // Example: 0.456 becomes 45.6, rounds to 46, and displays as 0.46.
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.soundVolume * 100) / 100).ToString();
                            slider.onValueChanged.AddListener(delegate {
                                // The handler writes only to quickSettings and, unlike the toggle
                                // and dropdown handlers, does not call SaveSettings.
                                reader.quickSettings.soundVolume = slider.value;
                                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.soundVolume * 100) / 100).ToString();
                            });
                        }
                    }

                }
            }
            {
                // Music volume row, built the same way as sound volume but writing to
                // quickSettings.musicVolume.
                tab = MainUI.AutoHTab(section_Audio);
                tab.SetRectSize(iw - hMargins * 4, 64);
                var label = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                label.text = "Music volume";
                label.alignment = TextAnchor.MiddleLeft;
                label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                var sep = MainUI.CreateImageRect(tab);
                sep.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                sep.color = new Color(0, 0, 0, 0.5f);
                sep.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                number.alignment = TextAnchor.MiddleRight;
                number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                var slider = ui.SliderCopy();
                slider.minValue = 0; slider.maxValue = 1;
                slider.transform.SetParent(tab, false);
                ((slider.transform as RectTransform)).SetRectSize(128, 18);
                slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                // As with sound volume, the value is set before the listener exists, so the label
                // text is initialised separately.
                slider.value = reader.quickSettings.musicVolume;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.musicVolume * 100) / 100).ToString();
                slider.onValueChanged.AddListener(delegate
                {
                    reader.quickSettings.musicVolume = slider.value;
                    number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.musicVolume * 100) / 100).ToString();
                });
            }
            {
                // Toggle rows from QuickToggle come back unwired. The caller sets the initial
                // state without notifying, then adds a listener that saves at once.
                var t = QuickToggle("Betty weapon speech  ", font_MainDarkGreen, section_Audio, iwo - hMargins * 4);
                t.SetIsOnWithoutNotify(reader.quickSettings.bettyWeapons);
                t.onValueChanged.AddListener(delegate
                {
                    reader.quickSettings.bettyWeapons = t.isOn;
                    reader.SaveSettings();
                });
            }
        }
        {// Controls
            // Binding rows are 40 high. tabHeight is raised to 64 further down for the axis rows.
            float tabHeight = 40;
            // The controls list lives in a scroll view. Its content gets a vertical layout with 16
            // padding on each side and a ContentSizeFitter set to PreferredSize vertically, so the
            // content grows with each row and becomes scrollable.
            var controlsSr = ui.NewScrollRect();
            controlsSr.transform.SetParent(section_Controls, false);
            var srParent = controlsSr.content;
            controlsSr.GetComponent<Image>().color = Color.clear;
            var contentsSrLayout = srParent.gameObject.AddComponent<VerticalLayoutGroup>();
            contentsSrLayout.padding.left = 16; contentsSrLayout.padding.right = 16;
            var contentFitter = srParent.gameObject.AddComponent<ContentSizeFitter>();
            contentFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // The scrollbar receives a sprite and its own Image is then made transparent.
            controlsSr.verticalScrollbar.image.sprite = ui.mLabContainer3;
            controlsSr.verticalScrollbar.GetComponent<Image>().color = Color.clear;
            TitleLabel("C O N T R O L S   S E T U P", font_MainDarkGreen, srParent);
            // Rows are built from the current action map of Main.reader.inputs, so that map must
            // be set before Start runs or the loop below throws.
            PlayerInput pl = Main.reader.inputs;
            // One shared overlay covers the full UI at x = -uiWidth under page_Main and starts
            // hidden. Every RebindActionUI below gets it as rebindOverlay and gets promptText as
            // rebindPrompt, so the sample component shows them during an interactive rebind.
            var prompt = MainUI.CreateImageRect(ui.page_Main.transform);
            prompt.gameObject.SetActive(false);
            prompt.rectTransform.SetRectSize(uiWidth, uiHeight);
            prompt.transform.localPosition = new Vector3(-uiWidth, 0, 0);
            prompt.color = new Color(0, 0, 0, 0.5f);
            var promptText = MainUI.CreateTextRect(font_MainDarkGreen, prompt.transform);
            promptText.horizontalOverflow = HorizontalWrapMode.Overflow;
            promptText.verticalOverflow = VerticalWrapMode.Overflow;
            promptText.alignment = TextAnchor.MiddleCenter;
            // One row per action. Each row holds the action name, a separator line, one cell per
            // non-composite-part binding, and a trailing spacer.
            foreach (var action in pl.currentActionMap.actions)
            {
                tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw, tabHeight);
                tab.GetComponent<Image>().color = Color.clear;
                // The action name is given a 192 preferred width so the binding cells start in the
                // same column on every row.
                var btn_label = MainUI.CreateTextRect(font_MainDarkGreen, tab); btn_label.text = action.name;
                btn_label.alignment = TextAnchor.MiddleLeft;
                btn_label.gameObject.AddComponent<LayoutElement>().preferredWidth = 192;
                {// separator
                    // The separator line gets a Button whose normal colour is clear and whose
                    // highlighted, pressed and selected colours are white, so the line only
                    // appears while the pointer is over it or after it is clicked.
                    var image = MainUI.CreateImageRect(tab);
                    image.sprite = ui.main_line1; image.type = Image.Type.Sliced;
                    image.rectTransform.SetRectSize(128, 24);
                    var separatorLayout = image.gameObject.AddComponent<LayoutElement>();
                    separatorLayout.preferredHeight = 2; separatorLayout.preferredWidth = 192; separatorLayout.flexibleWidth = 0;
                    var btnIMG = image.gameObject.AddComponent<Button>();
                    // colorMultiplier and fadeDuration are set explicitly because a newly
                    // constructed ColorBlock starts them at zero, and a zero multiplier would tint
                    // the line to nothing.
                    var colorsImg = new ColorBlock
                    {
                        highlightedColor = Color.white,
                        normalColor = Color.clear,
                    };
                    colorsImg.pressedColor = colorsImg.highlightedColor;
                    colorsImg.selectedColor = colorsImg.highlightedColor;
                    colorsImg.colorMultiplier = 1f; colorsImg.fadeDuration = 0.125f;
                    btnIMG.colors = colorsImg;
                }

                if (action.bindings.Count > 0)
                {
                    foreach (var binding in action.bindings)
                    {
                        // Parts of a composite are skipped. The composite's own head binding is
                        // not a part, so a composite gets one cell and its parts get none.
                        if (binding.isPartOfComposite) continue;
                        {//control label
                            // Each binding cell is a 128 x 32 sliced image whose horizontal layout
                            // holds the binding text and a small reset icon.
                            var controlLabel = MainUI.CreateImageRect(tab);
                            controlLabel.sprite = ui.sprite_dropDownGraphic1; controlLabel.type = Image.Type.Sliced;
                            controlLabel.rectTransform.SetRectSize(128, 32);
                            var controlLayout = controlLabel.gameObject.AddComponent<LayoutElement>();
                            controlLayout.preferredHeight = 32;
                            controlLayout.preferredWidth = 128;
                            controlLayout.flexibleWidth = 0;
                            {// Reset button
                                var hor = controlLabel.gameObject.AddComponent<HorizontalLayoutGroup>();
                                hor.childForceExpandWidth = false;
                                hor.childForceExpandHeight = false;
                                hor.childAlignment = TextAnchor.MiddleLeft;
                                // Padding of 8 on both sides keeps the text and the icon off the
                                // cell's edges.
                                hor.padding.left = 8; hor.padding.right = hor.padding.left;
                                // The RebindActionUI goes on the row, not the cell. A row with
                                // several bindings therefore carries several of these components
                                // on one GameObject, each set apart by its own bindingId and
                                // bindingText.
                                var rbinding = tab.gameObject.AddComponent<RebindActionUI>();
                                var resetSprite = MainUI.CreateImageRect(controlLabel.transform);
                                resetSprite.rectTransform.SetRectSize(18, 18);
                                resetSprite.sprite = ui.sprite_checked;
                                {
                                    var resetButton = resetSprite.gameObject.AddComponent<Button>();
                                    // The lambda captures this binding's component, so reset
                                    // restores only this binding's default.
                                    resetButton.onClick.AddListener(() => { rbinding.ResetToDefault(); });
                                    // The icon stays faint at 0.125 alpha, rises to 0.5 on hover
                                    // and becomes fully opaque while pressed. colorMultiplier is
                                    // set because a new ColorBlock would otherwise start it at
                                    // zero.
                                    var resetButtonColors = new ColorBlock
                                    {
                                        normalColor = new Color(1, 1, 1, 0.125f),
                                        selectedColor = new Color(1, 1, 1, 0.125f),
                                        disabledColor = Color.clear,
                                        pressedColor = new Color(1, 1, 1, 1),
                                        highlightedColor = new Color(1, 1, 1, .5f),
                                        colorMultiplier = 1f
                                    };
                                    resetButton.colors = resetButtonColors;
                                }
                                var controlText = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_green"), controlLabel.transform);
                                controlText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 96); // that 96 here is very magic and tweaked by hand to get the precious mono font to fit. 
                                // around 8 and the rest is from the 'ResetButton RectTransform' being 24 wide
                                controlText.text = "N/A";
                                controlText.alignment = TextAnchor.MiddleLeft;
                                controlText.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                                controlText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 24);
                                // InputActionReference.Create wraps the runtime action for the
                                // sample component. bindingId is the binding's Guid as a string,
                                // so the component targets exactly this binding.
                                var bReference = InputActionReference.Create(action);
                                rbinding.actionReference = bReference;
                                rbinding.actionLabel = btn_label;
                                rbinding.bindingId = binding.id.ToString();
                                rbinding.rebindOverlay = prompt.gameObject;
                                rbinding.rebindPrompt = promptText;
                                rbinding.bindingText = controlText;

                                {
                                    var cbtn = controlText.gameObject.AddComponent<Button>();
                                    // The Input System will not run an interactive rebinding on an
                                    // enabled action, so the action is disabled before the rebind
                                    // starts.
                                    cbtn.onClick.AddListener(() => { rbinding.actionReference.action.Disable(); rbinding.StartInteractiveRebind(); });
                                }

                                // The reset icon was created before the text, so it is moved to
                                // last sibling to sit to the right of the text in the cell.
                                resetSprite.transform.SetAsLastSibling();
                            }
                        }
                    }
                }

                {
                    // A flexible, transparent trailing cell takes the rest of the row width,
                    // keeping the cells packed to the left.
                    var image = MainUI.CreateImageRect(tab);
                    image.color = Color.clear;
                    image.rectTransform.SetRectSize(128, 24);
                    var separatorLayout = image.gameObject.AddComponent<LayoutElement>();
                    separatorLayout.preferredHeight = 2; separatorLayout.preferredWidth = 192; separatorLayout.flexibleWidth = 1;
                }
                optionsPanelOccludables.Add(tab.gameObject);
            }
            {
                // Sensitivity rows store inversion as the sign of a single float: the magnitude is
                // the sensitivity and a negative value means inverted.
                TitleLabel("M O V E M E N T   A X E S", font_MainDarkGreen, srParent);
                tabHeight = 64;
                {
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var torso_label = MainUI.CreateTextRect(font_MainDarkGreen, tab); torso_label.text = "Torso twist sensitivity"; torso_label.alignment = TextAnchor.MiddleLeft;
                    torso_label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    var image = MainUI.CreateImageRect(tab);
                    {
                        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                    }
                    image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;

                    var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                    number.alignment = TextAnchor.MiddleRight;
                    number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    // The toggle starts on when axisZsens is negative. Its handler multiplies by
                    // -1 only when the sign disagrees with the toggle. Example: 0.7 with the
                    // toggle turned on becomes -0.7, and turning it off gives 0.7 again. At 0 the
                    // sign cannot change, so 0 stays 0.
                    var axisInvert = ui.CreateToggle();
                    axisInvert.transform.SetParent(tab, false);
                    axisInvert.isOn = reader.quickSettings.axisZsens < 0;
                    axisInvert.gameObject.AddComponent<LayoutElement>().preferredWidth = 16;
                    axisInvert.onValueChanged.AddListener(delegate
                    {
                        if (axisInvert.isOn)
                        {
                            if (reader.quickSettings.axisZsens >= 0) { reader.quickSettings.axisZsens *= -1; }
                        }
                        else { if (reader.quickSettings.axisZsens < 0) reader.quickSettings.axisZsens *= -1; }

                    });
                    var axisInvertLabel = MainUI.CreateTextRect(font_MainDarkGreen, tab); axisInvertLabel.text = "Invert";
                    axisInvertLabel.alignment = TextAnchor.MiddleRight;
                    axisInvertLabel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    axisInvertLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                    var invertLabelButton = axisInvertLabel.gameObject.AddComponent<Button>();
                    // Clicking the "Invert" label flips the toggle, which in turn runs the toggle
                    // handler above.
                    invertLabelButton.onClick.AddListener(delegate { axisInvert.isOn = !axisInvert.isOn; });
                    {
                        var slider = ui.SliderCopy();
                        slider.minValue = 0; slider.maxValue = 1;
                        slider.transform.SetParent(tab, false);
                        ((slider.transform as RectTransform)).SetRectSize(128, 18);
                        slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                        // The slider shows only the magnitude; the sign lives with the toggle.
                        slider.value = Mathf.Abs(reader.quickSettings.axisZsens);
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZsens * 100) / 100).ToString();
                        slider.onValueChanged.AddListener(delegate
                        {
                            // The stored value takes its sign from the toggle, and the toggle is
                            // then resynced to the sign. Example: slider 0 with invert on stores
                            // -0, which is not below 0, so the toggle switches off.
                            if (axisInvert.isOn) { reader.quickSettings.axisZsens = -slider.value; }
                            else { reader.quickSettings.axisZsens = slider.value; }
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZsens * 100) / 100).ToString();
                            axisInvert.isOn = reader.quickSettings.axisZsens < 0;
                        });
                    }
                    // Moving the toggle and then the label to the end gives the order label, bar,
                    // number, slider, toggle, "Invert", even though the toggle and label were
                    // created before the slider.
                    axisInvert.transform.SetAsLastSibling();
                    invertLabelButton.transform.SetAsLastSibling();
                    optionsPanelOccludables.Add(tab.gameObject);
                };
                {
                    // Deadzone row. No min or max is set on this slider, so it keeps whatever
                    // range the copied slider carries.
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var label = MainUI.CreateTextRect(font_MainDarkGreen, tab); label.text = "Deadzone"; label.alignment = TextAnchor.MiddleLeft;
                    label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    {
                        var image = MainUI.CreateImageRect(tab);
                        {
                            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                        }
                        image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                    }
                    var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                    number.alignment = TextAnchor.MiddleRight;
                    number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    {
                        var slider = ui.SliderCopy();
                        slider.transform.SetParent(tab, false);
                        ((slider.transform as RectTransform)).SetRectSize(128, 18);
                        slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                        slider.value = reader.quickSettings.axisZdeadZone;
                        slider.value = reader.quickSettings.axisZdeadZone;
                        // The number shows the stored deadzone rounded to two decimals, as in the
                        // volume rows.
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZdeadZone * 100) / 100).ToString();
                        slider.onValueChanged.AddListener(delegate
                        {
                            reader.quickSettings.axisZdeadZone = slider.value;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZdeadZone * 100) / 100).ToString();
                        });
                    }
                    // A 64-wide empty cell ends the row after the slider.
                    var endSeparator1 = MainUI.CreateEmptyRect(tab);
                    endSeparator1.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    endSeparator1.gameObject.AddComponent<LayoutElement>().preferredWidth = 64;
                    optionsPanelOccludables.Add(tab.gameObject);
                }
                // A spacer row 4 wide and 16 high separates one axis's pair of rows from the next.
                QuickSeparator(srParent, 16, 4);
                {
                    // Pitch row, the same as the twist row but using axisYsens for both sign and
                    // magnitude.
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var torso_label = MainUI.CreateTextRect(font_MainDarkGreen, tab); torso_label.text = "Torso pitch sensitivity"; torso_label.alignment = TextAnchor.MiddleLeft;
                    torso_label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    var image = MainUI.CreateImageRect(tab);
                    {
                        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                    }
                    image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                    {
                        var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                        number.alignment = TextAnchor.MiddleRight;
                        number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                        var axisInvert = ui.CreateToggle();
                        axisInvert.transform.SetParent(tab, false);
                        // The toggle starts on when axisYsens is negative, and its handler flips
                        // the sign only when the two disagree.
                        axisInvert.isOn = reader.quickSettings.axisYsens < 0;
                        axisInvert.gameObject.AddComponent<LayoutElement>().preferredWidth = 16;
                        axisInvert.onValueChanged.AddListener(delegate
                        {
                            if (axisInvert.isOn)
                            {
                                if (reader.quickSettings.axisYsens >= 0) { reader.quickSettings.axisYsens *= -1; }
                            }
                            else { if (reader.quickSettings.axisYsens < 0) reader.quickSettings.axisYsens *= -1; }
                        });
                        var axisInvertLabel = MainUI.CreateTextRect(font_MainDarkGreen, tab); axisInvertLabel.text = "Invert";
                        axisInvertLabel.alignment = TextAnchor.MiddleRight;
                        axisInvertLabel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                        axisInvertLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                        var invertLabelButton = axisInvertLabel.gameObject.AddComponent<Button>();
                        invertLabelButton.onClick.AddListener(delegate { axisInvert.isOn = !axisInvert.isOn; });
                        var slider = ui.SliderCopy();
                        slider.minValue = 0; slider.maxValue = 1;
                        slider.transform.SetParent(tab, false);
                        ((slider.transform as RectTransform)).SetRectSize(128, 18);
                        slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                        slider.value = Mathf.Abs(reader.quickSettings.axisYsens);
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYsens * 100) / 100).ToString();
                        // The sign is taken from the toggle and the toggle is resynced to the sign
                        // afterwards, as in the twist row.
                        slider.onValueChanged.AddListener(delegate
                        {
                            if (axisInvert.isOn) { reader.quickSettings.axisYsens = -slider.value; }
                            else { reader.quickSettings.axisYsens = slider.value; }
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYsens * 100) / 100).ToString();
                            axisInvert.isOn = reader.quickSettings.axisYsens < 0;
                        });
                        axisInvert.transform.SetAsLastSibling();
                        invertLabelButton.transform.SetAsLastSibling();
                    };
                    optionsPanelOccludables.Add(tab.gameObject);

                }
                {
                    // Pitch deadzone row. Like the twist deadzone, this slider has no range set
                    // here.
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var label = MainUI.CreateTextRect(font_MainDarkGreen, tab); label.text = "Deadzone"; label.alignment = TextAnchor.MiddleLeft;
                    label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    var image = MainUI.CreateImageRect(tab);
                    {
                        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                    }
                    image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                    {
                        var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                        number.alignment = TextAnchor.MiddleRight;
                        number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                        var slider = ui.SliderCopy();
                        slider.transform.SetParent(tab, false);
                        ((slider.transform as RectTransform)).SetRectSize(128, 18);
                        slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                        slider.value = reader.quickSettings.axisYdeadZone;
                        slider.value = reader.quickSettings.axisYdeadZone;
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYdeadZone * 100) / 100).ToString();
                        slider.onValueChanged.AddListener(delegate
                        {
                            reader.quickSettings.axisYdeadZone = slider.value;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYdeadZone * 100) / 100).ToString();
                        });
                        var endSeparator1 = MainUI.CreateEmptyRect(tab);
                        endSeparator1.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                        endSeparator1.gameObject.AddComponent<LayoutElement>().preferredWidth = 64;
                    }
                    optionsPanelOccludables.Add(tab.gameObject);
                }
                QuickSeparator(srParent, 16, 4);
                {
                    // Leg turning row, using axisXsens with the same sign-as-inversion scheme.
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var label = MainUI.CreateTextRect(font_MainDarkGreen, tab); label.text = "Leg turning sensitivity"; label.alignment = TextAnchor.MiddleLeft;
                    label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    {
                        var image = MainUI.CreateImageRect(tab);
                        {
                            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                        }
                        image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                    }
                    var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                    number.alignment = TextAnchor.MiddleRight;
                    number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    var axisInvert = ui.CreateToggle();
                    axisInvert.transform.SetParent(tab, false);
                    axisInvert.isOn = reader.quickSettings.axisXsens < 0;
                    axisInvert.gameObject.AddComponent<LayoutElement>().preferredWidth = 16;
                    axisInvert.onValueChanged.AddListener(delegate
                    {
                        if (axisInvert.isOn)
                        {
                            if (reader.quickSettings.axisXsens >= 0) { reader.quickSettings.axisXsens *= -1; }
                        }
                        else { if (reader.quickSettings.axisXsens < 0) reader.quickSettings.axisXsens *= -1; }
                    });
                    var axisInvertLabel = MainUI.CreateTextRect(font_MainDarkGreen, tab); axisInvertLabel.text = "Invert";
                    axisInvertLabel.alignment = TextAnchor.MiddleRight;
                    axisInvertLabel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    axisInvertLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                    var invertLabelButton = axisInvertLabel.gameObject.AddComponent<Button>();
                    invertLabelButton.onClick.AddListener(delegate { axisInvert.isOn = !axisInvert.isOn; });
                    {
                        var slider = ui.SliderCopy();
                        slider.minValue = 0; slider.maxValue = 1;
                        slider.transform.SetParent(tab, false);
                        ((slider.transform as RectTransform)).SetRectSize(128, 18);
                        slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                        slider.value = Mathf.Abs(reader.quickSettings.axisXsens);
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXsens * 100) / 100).ToString();
                        // The toggle is resynced to the stored sign after each slider move, as in
                        // the two rows above.
                        slider.onValueChanged.AddListener(delegate
                        {
                            if (axisInvert.isOn) { reader.quickSettings.axisXsens = -slider.value; }
                            else { reader.quickSettings.axisXsens = slider.value; }
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXsens * 100) / 100).ToString();
                            axisInvert.isOn = reader.quickSettings.axisXsens < 0;
                        });
                    }
                    axisInvert.transform.SetAsLastSibling();
                    invertLabelButton.transform.SetAsLastSibling();
                    optionsPanelOccludables.Add(tab.gameObject);
                }
                {
                    // Leg deadzone row writing to axisXdeadZone.
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var label = MainUI.CreateTextRect(font_MainDarkGreen, tab); label.text = "Deadzone"; label.alignment = TextAnchor.MiddleLeft;
                    label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    {
                        var image = MainUI.CreateImageRect(tab);
                        {
                            image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                        }
                        image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                    }
                    var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                    number.alignment = TextAnchor.MiddleRight;
                    number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    var slider = ui.SliderCopy();
                    slider.transform.SetParent(tab, false);
                    ((slider.transform as RectTransform)).SetRectSize(128, 18);
                    slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                    slider.value = reader.quickSettings.axisXdeadZone;
                    slider.value = reader.quickSettings.axisXdeadZone;
                    number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXdeadZone * 100) / 100).ToString();
                    slider.onValueChanged.AddListener(delegate
                    {
                        reader.quickSettings.axisXdeadZone = slider.value;
                        number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXdeadZone * 100) / 100).ToString();
                    });
                    var endSeparator1 = MainUI.CreateEmptyRect(tab);
                    endSeparator1.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                    endSeparator1.gameObject.AddComponent<LayoutElement>().preferredWidth = 64;
                    optionsPanelOccludables.Add(tab.gameObject);
                }

                QuickSeparator(srParent, 16, 4);
                {
                    // Mouse twist row. It has no invert toggle and keeps a positive range.
                    tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iw - hMargins * 4, tabHeight);
                    var label = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                    label.text = "Mouse torso twist sensitivity (Experimental)";
                    label.alignment = TextAnchor.MiddleLeft;
                    label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                    var image = MainUI.CreateImageRect(tab);
                    {
                        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8); image.color = new Color(0, 0, 0, 0.5f);
                    }
                    image.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
                    {
                        var number = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                        number.alignment = TextAnchor.MiddleRight;
                        number.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                        {
                            var slider = ui.SliderCopy();
                            // The range is 0.25 to 1, so Slider clamps a stored value outside it.
                            // Example: a stored 0.1 shows the slider at 0.25 while the number
                            // reads 0.1, and quickSettings keeps 0.1 until the slider is moved.
                            slider.minValue = 0.25f; slider.maxValue = 1;
                            slider.transform.SetParent(tab, false);
                            ((slider.transform as RectTransform)).SetRectSize(128, 18);
                            slider.gameObject.AddComponent<LayoutElement>().preferredWidth = 224;
                            slider.SetValueWithoutNotify(reader.quickSettings.torsoTwistMouseSens);
                            slider.value = reader.quickSettings.torsoTwistMouseSens;
                            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.torsoTwistMouseSens * 100) / 100).ToString();
                            // The listener is added only after both initial assignments, so
                            // neither assignment writes back to quickSettings.
                            slider.onValueChanged.AddListener(delegate
                            {
                                reader.quickSettings.torsoTwistMouseSens = slider.value;
                                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.torsoTwistMouseSens * 100) / 100).ToString();
                            });
                            var endSeparator4 = MainUI.CreateEmptyRect(tab);
                            endSeparator4.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
                            endSeparator4.gameObject.AddComponent<LayoutElement>().preferredWidth = 64;

                        }
                    }

                    optionsPanelOccludables.Add(tab.gameObject);
                }

            }
            QuickSeparator(srParent, 16, 4);
            {

                tabHeight = 64;
                // Auto-return toggle row at the doubled width. Its handler writes to quickSettings
                // without saving.
                tab = MainUI.AutoHTab(srParent); tab.SetRectSize(iwo - hMargins * 4, tabHeight);
                var label = MainUI.CreateTextRect(font_MainDarkGreen, tab);
                label.text = "Torso auto-return";
                label.alignment = TextAnchor.MiddleRight;
                label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
                label.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
                var t = ui.CreateToggle();
                t.transform.SetParent(tab, false);
                t.isOn = reader.quickSettings.torsoAutoReturn;
                t.onValueChanged.AddListener(delegate
                {
                    reader.quickSettings.torsoAutoReturn = t.isOn;
                });
                t.gameObject.AddComponent<LayoutElement>().preferredWidth = 16;
                optionsPanelOccludables.Add(tab.gameObject);
            }
            // A 64-high spacer gives the end of the scroll content some bottom padding.
            QuickSeparator(srParent, 64, 4);

        }
        // MainUI gets this instance only after every row is built, so anything reading
        // ui.optionsMenu sees a fully built menu.
        ui.optionsMenu = this;
    }
    /// <summary>
    /// Builds a transparent row of the given width and height 64 in the given panel, with a
    /// 200-wide right-aligned label and a 16-wide toggle. The toggle is returned unwired. The
    /// parameter named section_Graphics hides the field of that name and also receives the Audio
    /// panel.
    /// </summary>
    Toggle QuickToggle(string v, MainUI.ZFont font_MainDarkGreen, RectTransform section_Graphics, float w)
    {// general options tab toggle
        var tab = MainUI.AutoHTab(section_Graphics);
        tab.SetRectSize(w, 64);
        tab.GetComponent<Image>().color = Color.clear;
        {//label
            var label = MainUI.CreateTextRect(font_MainDarkGreen, tab); label.text = v;
            label.alignment = TextAnchor.MiddleRight;
            label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
            label.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);
        }
        {
            {
                var t = ui.CreateToggle();
                t.transform.SetParent(tab, false);
                t.gameObject.AddComponent<LayoutElement>().preferredWidth = 16;
                return t;
            }
        }
    }
    /// <summary>
    /// tabHeight is the spacer's height and v is its width. The LayoutElement's preferredHeight
    /// fixes the height inside the vertical scroll layout.
    /// </summary>
    private void QuickSeparator(RectTransform srParent, float tabHeight, float v)
    {
        var tab = MainUI.AutoHTab(srParent);
        tab.SetRectSize(v, tabHeight);
        tab.GetComponent<Image>().color = Color.clear;
        {
            var t = tab.gameObject.AddComponent<LayoutElement>();
            t.preferredHeight = tabHeight;
        }
    }
    /// <summary>
    /// Adds a left-aligned heading straight under the given parent, with a preferred height of 64
    /// in the layout.
    /// </summary>
    private void TitleLabel(string v, MainUI.ZFont font_MainDarkGreen, RectTransform srParent)
    {
        var title_Label = MainUI.CreateTextRect(font_MainDarkGreen, srParent);
        title_Label.text = v;
        title_Label.alignment = TextAnchor.MiddleLeft;
        title_Label.rectTransform.SetRectSize(128, 128);
        title_Label.gameObject.AddComponent<LayoutElement>().preferredHeight = 64;
    }
    internal static void SetOccludables(bool t)
    {
    }
    void Update()
    {
        // Runs every frame, so the panel is placed at x = -uiWidth and sized to uiWidth by
        // uiHeight - 256 again after any change to the UI size.
        transform.localPosition = new Vector3(-uiWidth, 0, 0);
        (transform as RectTransform).SetRectSize(uiWidth, uiHeight - 256);
    }
    /// <summary>
    /// Filled during Start with the dropdowns and rows built there.
    /// </summary>
    List<GameObject> optionsPanelOccludables;

    internal void TabChange(Section s)
    {
        // Clicking the current tab does nothing, because nothing changes when s equals section.
        if (s != section)
        {
            // sectionTab and sectionPanel read `section`, so the old tab is restyled and the old
            // panel hidden before section is reassigned. Afterwards the same properties return the
            // new ones. Swapping these steps would restyle the wrong button.
            sectionTab.transition = Selectable.Transition.ColorTint;
            sectionTab.colors = tabColors;
            sectionPanel.gameObject.SetActive(false);
            section = s;
            // The current tab drops its colour transition and is painted black, so hovering does
            // not change its look until it is deselected and tabColors is put back.
            sectionTab.transition = Selectable.Transition.None;
            sectionTab.image.color = Color.black;
            sectionPanel.gameObject.SetActive(true);

            if (section == Section.Controls) { // detect rebinding
                // Entering Controls instantiates the prefab at index 2 of MainUI's prefab list
                // under the MainUI object, unless AxisDebugger.main already exists.
                if (AxisDebugger.main == null)
                {
                    Instantiate(MainUI.mainUI.prefabs[2]).transform.SetParent(MainUI.mainUI.gameObject.transform, false);
                }
            } else
            {
                // Leaving Controls destroys the existing AxisDebugger unless its keepVisible
                // toggle is on.
                if (AxisDebugger.main != null) if (!AxisDebugger.main.keepVisible.isOn) Destroy(AxisDebugger.main.gameObject);
            }
        }
    }
    /// <summary>
    /// Maps the current section to its panel. A value outside the four members returns null.
    /// </summary>
    RectTransform sectionPanel
    {
        get
        {
            switch (section)
            {
                case Section.Graphics: return section_Graphics;
                case Section.Audio: return section_Audio;
                case Section.Controls: return section_Controls;
                case Section.System: return section_System;
                default: return null;
            }
        }
    }
    /// <summary>
    /// Maps the current section to its tab button, with the same null default as sectionPanel.
    /// </summary>
    Button sectionTab
    {
        get
        {
            switch (section)
            {
                case Section.Graphics: return tabButton_Graphics;
                case Section.Audio: return tabButton_Audio;
                case Section.Controls: return tabButton_Controls;
                case Section.System: return tabButton_System;
                default: return null;
            }
        }
    }
    /// <summary>
    /// These shortcuts read the static MainUI and Main instances on every access, not a stored
    /// copy.
    /// </summary>
    internal MainUI ui => MainUI.mainUI;
    internal Main reader => Main.reader;
    internal float uiWidth => MainUI.uiWidth;
    internal float uiHeight => MainUI.uiHeight;
    public void OpenMetadata()
    {
        // Passes the application's persistent data folder to OpenInFileBrowser.Open.
        OpenInFileBrowser.Open(Application.persistentDataPath);
    }
    public void ReturnFromOptions()
    {
        // Delegates to the MainUI instance, which handles leaving the options screen.
        MainUI.mainUI.ReturnFromOptions();
    }
}
