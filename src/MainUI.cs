/*
 * Builds the whole main-menu canvas once at startup, but only when Main.reader exists and
 * Main.minimal is false; otherwise the component destroys its own GameObject. Start creates the
 * background layers, the main page buttons, the multiplayer setup page, the loading bar, the swipe
 * overlay and the GUI skin. Button handlers do not act directly on most screens: they check and
 * set the shared stage field, and other code reacts to the new value. Player name, map and mission
 * choices are read from and written back to reader.quickSettings, so the menu reopens with the
 * last choices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public partial class MainUI : MonoBehaviour {
    private void Start() {
        if (Main.reader != null && !Main.minimal) {
            // Textures from rimage.zbd are loaded first because the background, the banner and the
            // instant-action icons below look them up by name in manifestTextures.
            manifestTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, null, "rimage.zbd");
            // Only the first instance is stored as mainUI, but any later instance still builds its
            // own full menu below.
            if (mainUI == null) {
                mainUI = this;
            }
            _fonts = ZFont.GetAllFonts();
            gameCanvas = gameObject.GetComponent<Canvas>();
            UIScalerUpdate();
            defaultMaterial = new Material(Shader.Find("UnMech3/UI/Default"));
            // HUD and rGUI are clear and have raycastTarget off, so they act as invisible
            // containers that never take pointer clicks from the controls under them.
            HUD = CreateImageRect(gameCanvas.transform);
            HUD.raycastTarget = false;
            HUD.color = Color.clear;
            rGUI = CreateImageRect(gameCanvas.transform);
            rGUI.gameObject.name = "rGUI";
            rGUI.raycastTarget = false;
            rGUI.color = Color.clear;
            page_Main = CreateEmptyRect(rGUI.rectTransform);
            page_Main.gameObject.name = "page_Main";
            page_MultiplayerSetup = CreateEmptyRect(page_Main);
            page_MultiplayerSetup.gameObject.name = "page_MultiplayerSetup";
            // The multiplayer page is a child of page_Main, moved one uiWidth to the right in
            // local space, so it starts beside the visible main page rather than on top of it.
            page_MultiplayerSetup.Translate(uiWidth, 0f,0f, Space.Self);
            mpBGBanner = CreateImageRect(page_MultiplayerSetup);
            SetRectSize(mpBGBanner.rectTransform, uiWidth, 256f);
            mpBGBanner.color = new Color(0.125f, 0.125f, 0.125f, 0.75f);

            //MULTIPLAYER PANEL

            GameObject multiplayerPanel = Instantiate(prefabs[1]);
            Image multiplayerBackground = multiplayerPanel.GetComponent<Image>();
            multiplayerBackground.rectTransform.SetParent(page_MultiplayerSetup, false);

            // The child indices assume the layout of prefabs[1]: children 0, 1 and 2 are rows, and
            // each row holds its InputField at child index 1.
            InputField playerName = multiplayerBackground.rectTransform.GetChild(0).GetChild(1).GetComponent<InputField>();
            InputField ipField = multiplayerBackground.rectTransform.GetChild(1).GetChild(1).GetComponent<InputField>();
            InputField portField = multiplayerBackground.rectTransform.GetChild(2).GetChild(1).GetComponent<InputField>();

            // The name is set without notification before the listener is added, so filling in the
            // saved value does not write back to the settings.
            playerName.SetTextWithoutNotify(reader.quickSettings.playerName);
            // Each edit copies the field's whole text into quickSettings.playerName. IP and port
            // have no such listener and are only read when CONNECT is clicked.
            playerName.onValueChanged.AddListener(delegate (string a) {
                reader.quickSettings.playerName = playerName.text;
            });
            ipField.SetTextWithoutNotify(Main.reader.quickSettings.lastServer);
            portField.SetTextWithoutNotify(Main.reader.quickSettings.lastPort);


            ZFont versionStyle = MainUI.ZFont.GetByName(fonts, "wepstring_yellow");

            Image multiplayerConnect = CreateImageRect(page_MultiplayerSetup);
            multiplayerConnect.sprite = cachedSprites.GetByName("icon_launch_yellow");
            SetRectSizeToSprite(multiplayerConnect);
            multiplayerConnect.rectTransform.pivot = new Vector2(1f, 0);
            // With pivot (1,0) this point is the icon's bottom-right corner: x = 400 - 128 = 272,
            // and y = 128 above -uiHeight/2. The BACK icon below mirrors it with pivot (0,0) at x
            // = -272.
            multiplayerConnect.rectTransform.localPosition = new Vector3(400, -uiHeight / 2, 0) + new Vector3(-128, 128, 0);
            // The handler reads ipField and portField at click time, so it always uses whatever
            // the user last typed.
            multiplayerConnect.gameObject.AddComponent<Button>().onClick.AddListener(delegate () {
                if (stage == Stage.MultiplayerSetup) {
                    MultiplayerLobbyJoin(ipField.text, portField.text);
                }
            });
            QuickLabel(multiplayerConnect, "CONNECT", versionStyle, new Vector3(-15, -16, 0));
            Image multiplayerBack = CreateImageRect(page_MultiplayerSetup);
            multiplayerBack.sprite = cachedSprites.GetByName("icon_replay_red");
            SetRectSizeToSprite(multiplayerBack);
            multiplayerBack.rectTransform.pivot = new Vector2(0, 0);
            multiplayerBack.rectTransform.localPosition = new Vector3(-400, -uiHeight / 2, 0) + new Vector3(128, 128, 0);
            multiplayerBack.gameObject.AddComponent<Button>().onClick.AddListener(delegate () {
                if (stage == Stage.MultiplayerSetup) {
                    // BACK only moves stage to MultiplayerSetup_BackToMain. Leaving the page is
                    // left to whatever code reacts to that stage value.
                    stage = Stage.MultiplayerSetup_BackToMain;
                }
            });
            QuickLabel(multiplayerBack, "BACK", versionStyle, new Vector3(-15, -16, 0));

            //BUTTON AREA

            Image occlusionArea = CreateImageRect(page_MultiplayerSetup);
            occlusionArea.gameObject.name = "Button area";
            occlusionArea.rectTransform.pivot = new Vector2(0, 0);
            // Pivot (0,0) places the area's bottom-left corner at half a width to the right and at
            // the bottom of the page.
            occlusionArea.rectTransform.localPosition = new Vector3(uiWidth / 2f, -uiHeight / 2, 0);
            occlusionArea.color = Color.clear;
            // With NetWrapper.uriData present the area spans a full uiWidth instead of half. Both
            // cases use a quarter of uiHeight.
            if (NetWrapper.uriData != null) {
                SetRectSize(occlusionArea.rectTransform, uiWidth, uiHeight / 4 * 1);
            } else {
                SetRectSize(occlusionArea.rectTransform, uiWidth / 2, uiHeight / 4 * 1);
            }
            // The layout group sets the children's widths, keeps their own heights, and spaces
            // them 48 apart inside 32 of padding on the top, left and right.
            HorizontalLayoutGroup layoutGroup1 = occlusionArea.gameObject.AddComponent<HorizontalLayoutGroup>();
            layoutGroup1.childControlHeight = false;
            layoutGroup1.childControlWidth = true;
            layoutGroup1.childForceExpandHeight = false;
            layoutGroup1.childForceExpandWidth = false;
            layoutGroup1.childAlignment = TextAnchor.UpperLeft;
            layoutGroup1.padding.top = 32;
            layoutGroup1.padding.left = 32;
            layoutGroup1.padding.right = 32;
            layoutGroup1.spacing = 48;

           
            commonBG = Instantiate(prefabs[11], gameCanvas.transform).GetComponent<RawImage>();
            // Each background gets its own copy of defaultMaterial, so setting _Scroll on one does
            // not change the other.
            commonBG.material = Instantiate(defaultMaterial);
            commonBG.texture = ZTexture.GetTexture(manifestTextures, "common_background");
            // The halved vector gives a scroll of (0.0625, -0.0625), a diagonal drift. The banner
            // below gets (0.08, 0), which is horizontal only.
            commonBG.material.SetVector("_Scroll", new Vector2(0.125f, -0.125f) / 2);

            bannerBG = CreateRawImageRect(gameCanvas.transform);
            bannerBG.material = Instantiate(defaultMaterial);
            bannerBG.texture = ZTexture.GetTexture(manifestTextures, "main_mech3");
            SetRectSize(bannerBG.rectTransform, 1436, 228);
            bannerBG.material.SetVector("_Scroll", new Vector2(0.160f, 0.00f) / 2);
            // 228 / 2 is integer division giving 114, so the banner is moved to y = -uiHeight/2 +
            // 114 in its own local axes.
            bannerBG.rectTransform.Translate(0, -uiHeight / 2 + 228 / 2, 0);

            cursorUI = CreateImageRect(gameCanvas.transform);
            cursorUI.sprite = sprite_UI_cursorOrange;
            SetRectSize(cursorUI.rectTransform, sprite_UI_cursorOrange.rect.width, sprite_UI_cursorOrange.rect.height);
            cursorUI.rectTransform.gameObject.name = "Cursor";
            // The cursor image must not catch raycasts, or it would sit under the pointer and
            // block every button.
            cursorUI.raycastTarget = false;
            
            // The system cursor is hidden because cursorUI draws the pointer instead.
            Cursor.visible = false;

            // All main-page buttons are placed relative to this point. Their offsets alternate x
            // between 20 and 92 and step y down by 75 each time, giving a zigzag column.
            Vector3 buttonStart = new Vector3(-320, 240, 0);

            //MECH LAB

            Button mechLab = UIButtonCopy();
            mechLab.transform.SetParent(page_Main.transform,false);
            SetRectSize(mechLab.transform as RectTransform,82,82);
            mechLab.transform.localPosition = buttonStart + new Vector3(20, -20, 0);
            mechLab.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            mechLab.onClick.AddListener(delegate () {
                if (stage == Stage.Main) {
                    // The local Button named mechLab hides the field, so this.mechLab is needed. A
                    // new MechLab is only created when none exists, and repeat clicks while one is
                    // open do nothing.
                    if (this.mechLab == null) {
                        this.mechLab = new MechLab(Main.lastMechlabVariant);
                        UISoundPlayback(UIaudio, ui_sfx_button6.clip);
                    }
                }
            });
            Text buttonLabel = CreateTextRect(MainUI.ZFont.GetByName(fonts, "main_red"), mechLab.transform);
            buttonLabel.rectTransform.pivot = new Vector2(0, 1);
            buttonLabel.verticalOverflow = VerticalWrapMode.Overflow;
            buttonLabel.text = "M E C H L A B";
            buttonLabel.rectTransform.localPosition = new Vector3(47, -35, 0);

            //INSTANT ACTION

            Button instantAction = UIButtonCopy();
            instantAction.transform.SetParent(page_Main.transform, false);
            SetRectSize(instantAction.transform as RectTransform, 82, 82);
            instantAction.transform.localPosition = buttonStart + new Vector3(92, -95, 0);
            instantAction.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            instantAction.onClick.AddListener(delegate () {
                // Each click while stage is Main builds a new occluder and panel from scratch. The
                // panel is removed only by LAUNCH or BACK destroying actionOccluder.
                if (stage == Stage.Main) {
                    // actionbuttonsWidth is used as the panel's height (480). actionBGWidth is its
                    // width, a full uiWidth.
                    float actionbuttonsWidth = 480;
                    float actionBGWidth = uiWidth;

                    Image actionOccluder = CreateImageRect(page_Main.transform);
                    SetRectSize(actionOccluder.rectTransform, uiWidth, uiHeight);
                    actionOccluder.color = new Color(0, 0, 0, 0.5f);
                    Image actionPanelBG = CreateImageRect(actionOccluder.rectTransform);
                    SetRectSize(actionPanelBG.rectTransform, actionBGWidth, actionbuttonsWidth);
                    actionPanelBG.color = new Color(0.125f, 0.125f, 0.125f, 1);

                    //Set up the Dropdown

                    Dropdown dropDown = null;

                    // dropDown is declared null earlier so this world listener can capture it. By
                    // the time a user can change the world, it has been assigned at the line that
                    // copies the second dropdown.
                    Dropdown dropDownWorld = DropDownCopy();
                    dropDownWorld.gameObject.transform.SetParent(actionPanelBG.rectTransform, false);
                    dropDownWorld.transform.localPosition = Vector3.zero;
                    dropDownWorld.transform.Translate(-192, 0, 0,Space.Self);
                    dropDownWorld.ClearOptions();

                    List<Dropdown.OptionData> dropDownWorldList = new List<Dropdown.OptionData>();

                    dropDownWorldList.Add(new Dropdown.OptionData("c1"));
                    dropDownWorldList.Add(new Dropdown.OptionData("c2"));
                    dropDownWorldList.Add(new Dropdown.OptionData("c3"));
                    dropDownWorldList.Add(new Dropdown.OptionData("c4"));
                    dropDownWorldList.Add(new Dropdown.OptionData("c4b"));
                    dropDownWorldList.Add(new Dropdown.OptionData("t1"));

                    dropDownWorld.AddOptions(dropDownWorldList);

                    int preselectedWorldIndex = 0;
                    // The saved map is matched against the option texts by position. If none
                    // matches, value is never set and the dropdown keeps its current selection.
                    // For example, a saved map of "c3" gives index 2.
                    foreach (Dropdown.OptionData o in dropDownWorld.options) {
                        if (o.text == reader.quickSettings.map) {
                            dropDownWorld.value = preselectedWorldIndex;
                            break;
                        }
                        preselectedWorldIndex++;
                    }

                    // The listener is added after the preselection loop, so setting value above
                    // neither rewrites quickSettings nor calls FillMissionDropDown while dropDown
                    // is still null.
                    dropDownWorld.onValueChanged.AddListener(delegate (int index) {
                        reader.quickSettings.map = dropDownWorld.options[dropDownWorld.value].text;
                        reader.cWorld = dropDownWorld.options[dropDownWorld.value].text;
                        // Changing the world saves the map, sets reader.cWorld and then refills
                        // the mission list for that world. The mission selection is not restored
                        // afterwards.
                        FillMissionDropDown(dropDown);
                    });

                    Text worldLabel = CreateTextRect(MainUI.ZFont.GetByName(fonts, "main_green"), actionPanelBG.rectTransform);
                    worldLabel.text = "OP mission area:";
                    worldLabel.rectTransform.position = dropDownWorld.transform.position;
                    // The label is placed on the dropdown and then shifted left by half its width
                    // and up by twice its height, so it sits above the dropdown's left side.
                    worldLabel.transform.Translate(-(dropDownWorld.transform as RectTransform).sizeDelta.x / 2, (dropDownWorld.transform as RectTransform).sizeDelta.y * 2, 0, Space.Self);

                    dropDown = DropDownCopy();
                    dropDown.gameObject.transform.SetParent(actionPanelBG.rectTransform, false);
                    dropDown.transform.localPosition = Vector3.zero;
                    dropDown.transform.Translate(192, 0, 0,Space.Self);
                    // The mission list must be filled before the preselection loop, because the
                    // loop searches dropDown.options for quickSettings.mission.
                    FillMissionDropDown(dropDown);

                    int preselectedMissionIndex = 0;
                    foreach (Dropdown.OptionData o in dropDown.options) {
                        if (o.text == reader.quickSettings.mission) {
                            dropDown.value = preselectedMissionIndex;
                            break;
                        }
                        preselectedMissionIndex++;
                    }

                    // As with the world list, the listener comes after preselection, so only user
                    // changes write quickSettings.mission and reader.cMap.
                    dropDown.onValueChanged.AddListener(delegate (int index) {
                        reader.quickSettings.mission = dropDown.options[dropDown.value].text;
                        reader.cMap = dropDown.options[dropDown.value].text;
                    });

                    Text dropDownLabel = CreateTextRect(MainUI.ZFont.GetByName(fonts, "main_green"), actionPanelBG.rectTransform);
                    dropDownLabel.text = "Mission metadata:";
                    dropDownLabel.rectTransform.position = dropDown.transform.position;
                    dropDownLabel.transform.Translate(-(dropDown.transform as RectTransform).sizeDelta.x / 2, (dropDown.transform as RectTransform).sizeDelta.y * 2, 0, Space.Self);


                    //Begin Launch or cancel

                    RawImage launchIcon = CreateRawImageRect(actionPanelBG.rectTransform);
                    launchIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_launch_yellow");
                    SetRectSize(launchIcon.rectTransform, launchIcon.texture.width, launchIcon.texture.height);
                    launchIcon.rectTransform.pivot = new Vector2(1f, 0);
                    // With pivot (1,0) and a 480-tall panel, the icon's bottom-right corner is at
                    // x = actionBGWidth/2 - 128 and y = -240 + 128 = -112 from the panel's origin.
                    launchIcon.rectTransform.localPosition = new Vector3(actionBGWidth / 2, -actionbuttonsWidth / 2, 0) + new Vector3(-128, 128, 0);
                    
                    Button launch = launchIcon.gameObject.AddComponent<Button>();
                    launch.onClick.AddListener(delegate () { 
                        // The 'Mech check runs before the stage check, so the message shows even
                        // when stage is not Main.
                        if (Main.lastMechlabVariant == null) {
                            MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
                            return;
                        }
                        if (stage == Stage.Main) {
                            stage = Stage.PrepareLaunch;
                            UISoundPlayback(UIaudio, ui_sfx_button6.clip);
                            // The occluder is destroyed after a 0.5 second delay, not at once.
                            // Clearing the listeners stops further clicks from running this
                            // handler again during that time.
                            Destroy(actionOccluder.gameObject, 0.5f);
                            launch.onClick.RemoveAllListeners();
                        }
                    });

                    Text LaunchLabel = CreateTextRect(MainUI.ZFont.GetByName(fonts, "wepstring_yellow"), launchIcon.rectTransform);
                    LaunchLabel.verticalOverflow = VerticalWrapMode.Overflow;
                    LaunchLabel.text = "LAUNCH";
                    LaunchLabel.rectTransform.localPosition = new Vector3(-15, -16, 0);

                    RawImage cancelIcon = CreateRawImageRect(actionPanelBG.rectTransform);
                    cancelIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_replay_red");
                    SetRectSize(cancelIcon.rectTransform, cancelIcon.texture.width, cancelIcon.texture.height);
                    cancelIcon.rectTransform.pivot = new Vector2(1f, 0);
                    // The cancel icon uses the same pivot (1,0) as LAUNCH. With x =
                    // -actionBGWidth/2 + 128, its right edge, not its left, lines up at that
                    // point.
                    cancelIcon.rectTransform.localPosition = new Vector3(-actionBGWidth / 2, -actionbuttonsWidth / 2, 0) + new Vector3(128, 128, 0);

                    Button cancel = cancelIcon.gameObject.AddComponent<Button>();
                    cancel.onClick.AddListener(delegate () {
                        if (stage == Stage.Main) {
                            UISoundPlayback(UIaudio, mechlab_error.clip);
                            // Cancel removes the panel at once and leaves stage at Main, so the
                            // INSTANT ACTION button can build a fresh panel.
                            Destroy(actionOccluder.gameObject);
                            cancel.onClick.RemoveAllListeners();
                        }
                    });

                    Text cancelLabel = CreateTextRect(MainUI.ZFont.GetByName(fonts, "wepstring_yellow"), cancelIcon.rectTransform);
                    cancelLabel.verticalOverflow = VerticalWrapMode.Overflow;
                    cancelLabel.text = "BACK";
                    cancelLabel.rectTransform.localPosition = new Vector3(-15, -16, 0);
                    
                }
                // This click sound plays on every click, including when stage is not Main and no
                // panel is built.
                UISoundPlayback(UIaudio, ui_sfx_button6.clip);
            });

            ZFont buttonStyle = MainUI.ZFont.GetByName(fonts, "main_red");
            
            Text instantLabel = CreateTextRect(buttonStyle, instantAction.transform);
            instantLabel.rectTransform.pivot = new Vector2(0, 1);
            instantLabel.verticalOverflow = VerticalWrapMode.Overflow;
            instantLabel.text = "I N S T A N T   A C T I O N";
            instantLabel.rectTransform.localPosition = new Vector3(47, -35, 0);

            //MULTIPLAYER

            Button multiplayer = UIButtonCopy();
            multiplayer.transform.SetParent(page_Main.transform, false);
            SetRectSize(multiplayer.transform as RectTransform, 82, 82);
            multiplayer.transform.localPosition = buttonStart + new Vector3(20, -170, 0);
            multiplayer.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            multiplayer.onClick.AddListener(delegate () {
                if (stage == Stage.Main) {
                    // Like the other main-page buttons, MULTIPLAYER only changes stage when it is
                    // Main, which keeps clicks from acting during other stages.
                    stage = Stage.MultiplayerSetup_Goto;
                    UISoundPlayback(UIaudio, ui_sfx_button6.clip);
                }
            });
            Text multiplayerLabel = CreateTextRect(buttonStyle, multiplayer.transform);
            multiplayerLabel.rectTransform.pivot = new Vector2(0, 1);
            multiplayerLabel.verticalOverflow = VerticalWrapMode.Overflow;
            multiplayerLabel.text = "M U L T I P L A Y E R";
            multiplayerLabel.rectTransform.localPosition = new Vector3(47, -35, 0);

            //OPTIONS

            Button options = UIButtonCopy();
            options.transform.SetParent(page_Main.transform, false);
            SetRectSize(options.transform as RectTransform, 82, 82);
            options.transform.localPosition = buttonStart + new Vector3(92, -245, 0);
            options.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            options.onClick.AddListener(delegate () {
                if (stage == Stage.Main) {
                    stage = Stage.Options_Goto;
                    // Options occludables are turned on here and turned off once at the end of
                    // setup, after ControlsOptions builds them.
                    OptionsMenu.SetOccludables(true);
                    UISoundPlayback(UIaudio, ui_sfx_button6.clip);
                }
            });
            Text optionsLabel = CreateTextRect(buttonStyle, options.transform);
            optionsLabel.rectTransform.pivot = new Vector2(0, 1);
            optionsLabel.verticalOverflow = VerticalWrapMode.Overflow;
            optionsLabel.text = "O P T I O N S";
            optionsLabel.rectTransform.localPosition = new Vector3(47, -35, 0);

            //UPDATE

            Button updateButton = UIButtonCopy();
            updateButton.transform.SetParent(page_Main.transform, false);
            SetRectSize(updateButton.transform as RectTransform, 82, 82);
            updateButton.transform.localPosition = buttonStart + new Vector3(20, -320, 0);
            updateButton.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            updateButton.onClick.AddListener(delegate () {
                UISoundPlayback(UIaudio, ui_sfx_button6.clip);
                // Process.Start runs UnMechUpdater2.bat from two folders above
                // Application.dataPath with argument "x". If it throws, Application.Quit is
                // skipped and the message is shown.
                try {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() {
                        WorkingDirectory = Application.dataPath + "/../../",
                        FileName = "UnMechUpdater2.bat",
                        Arguments = "x",

                        CreateNoWindow = false
                    });
                    // The game quits right after starting the updater. It does not wait for the
                    // batch file to finish.
                    Application.Quit();
                } catch {
                    MessageBox.QuickMessageBox("Updater batch file not found!");
                }
            });
            Text updateLabel = CreateTextRect(buttonStyle, updateButton.transform);
            updateLabel.rectTransform.pivot = new Vector2(0, 1);
            updateLabel.verticalOverflow = VerticalWrapMode.Overflow;
            updateLabel.text = "U P D A T E";
            updateLabel.rectTransform.localPosition = new Vector3(47, -35, 0);

            //EXIT

            Button exit = UIButtonCopy();
            exit.transform.SetParent(page_Main.transform, false);
            SetRectSize(exit.transform as RectTransform, 82, 82);
            exit.transform.localPosition = buttonStart + new Vector3(432, -395, 0);
            exit.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            // QUIT has no stage check, so it works in any stage that lets the button be clicked.
            exit.onClick.AddListener(delegate () {
                Application.Quit();
            });
            Text exitLabel = CreateTextRect(buttonStyle, exit.transform);
            exitLabel.rectTransform.pivot = new Vector2(0, 1);
            exitLabel.verticalOverflow = VerticalWrapMode.Overflow;
            exitLabel.text = "Q U I T";
            exitLabel.rectTransform.localPosition = new Vector3(47, -35, 0);

            //Controls

            Transform controlsTF = page_Main.transform;
            ControlsOptions(controlsTF);
            // This turns off the occludables that ControlsOptions built, so the options controls
            // stay hidden until the OPTIONS button turns them on.
            OptionsMenu.SetOccludables(false);

            HUDdock = HDock.Create();

            page_Main.SetAsLastSibling();
            // page_MultiplayerSetup is a child of page_Main, so this orders it after page_Main's
            // other children and draws it over them.
            page_MultiplayerSetup.SetAsLastSibling();
            bannerBG.rectTransform.SetAsFirstSibling();
            // The banner is moved first and commonBG second, which leaves commonBG at index 0 and
            // the banner at index 1. Both draw behind every other canvas element.
            commonBG.rectTransform.SetAsFirstSibling();

            // Application.version is added to the end of whatever text the prefab already holds.
            Instantiate(prefabs[13], gameCanvas.transform).GetComponent<Text>().text += Application.version;

            loadingBar1 = CreateImageRect(gameCanvas.transform);
            loadingBar1.sprite = sprite_progressFilled;
            SetRectSizeToSprite(loadingBar1);
            loadingBar1.raycastTarget = false;
            loadingBar1.type = Image.Type.Filled;
            loadingBar1.fillMethod = Image.FillMethod.Horizontal;
            // The filled bar starts empty. Horizontal fill lets code that sets fillAmount between
            // 0 and 1 reveal the bar from one side.
            loadingBar1.fillAmount = 0;
            loadingBar1.rectTransform.localPosition = Vector3.zero;

            // The frame is a clone of the bar made before the bar is reparented, so it holds no
            // bar child of its own. It then swaps to the unfilled sprite and is set to Simple so
            // it draws whole.
            loadingBar1Parent = Instantiate(loadingBar1.gameObject).GetComponent<Image>();
            loadingBar1Parent.sprite = sprite_progressUnfilled;
            loadingBar1Parent.rectTransform.SetParent(gameCanvas.transform, false);
            SetRectSizeToSprite(loadingBar1Parent);
            loadingBar1Parent.type = Image.Type.Simple;
            loadingBar1Parent.raycastTarget = false;
            loadingBar1Parent.rectTransform.localPosition = Vector3.zero;

            // Putting the bar under the frame lets one SetActive on loadingBar1Parent show or hide
            // both.
            loadingBar1.rectTransform.SetParent(loadingBar1Parent.rectTransform, false);
            loadingBar1Parent.gameObject.SetActive(false);

            swipe = Instantiate(prefabs[12], gameCanvas.transform).GetComponent<Image>();
            swipeMat = new Material(Shader.Find("UnMech3/UI/Swipe"));
            swipe.material = swipeMat;

            // The shader property IDs are stored before SwipeReset is called, so the swipe
            // material can be set by ID rather than by string lookups.
            mat_swipeOpen = Shader.PropertyToID("_SwipeOpen");
            mat_swipeClose = Shader.PropertyToID("_SwipeClose");
            mat_swipeLetterOpen = Shader.PropertyToID("_LetterOpen");
            mat_swipeColor = Shader.PropertyToID("_Color");
            SwipeReset();

            ZFont defaultFontStyle = ZFont.GetByName(fonts, "main_darkgreen");

            // The skin loaded from Resources is changed in place: custom style 0 gets the dropdown
            // texture as background, and style 1 gets the main_darkgreen colour, with that font's
            // typeface for the whole skin.
            default2DSkin = Resources.Load("UIPrefabs/2DSkin") as GUISkin;
            default2DSkin.customStyles[0].normal.background = sprite_dropDownGraphic2.texture;
            default2DSkin.font = defaultFontStyle.typeFace;
            default2DSkin.customStyles[1].normal.textColor = defaultFontStyle.color;

            SatMap.LoadSatmaps();
            
            // When NetWrapper.uriData is set, the menu joins the given server and port at once
            // once setup is done, passing swipeReset: true.
            if(NetWrapper.uriData != null) {
                MultiplayerLobbyJoin(NetWrapper.uriData.server, NetWrapper.uriData.port, swipeReset: true);
            }
        } else {
            // Without a reader, or in minimal mode, no UI is built and this menu object is
            // removed.
            Destroy(gameObject);
        }
    }
}
