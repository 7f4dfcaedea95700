/*
 * Drives the main menu, loading screens, in-game HUD and developer console from a single per-frame
 * Update. The stage field is a state machine: most transition stages advance the shared timer
 * toward 1, animate page_Main or the swipe material, and then set the next stage, so each screen
 * change spreads over several frames. HUD widgets are created lazily once a player mech exists and
 * are then updated every frame. F12 toggles a console that is built the first time it opens;
 * submitted text is echoed, passed to ConsoleExecute, and also forwarded to the network wrapper
 * when the session is networked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class MainUI : MonoBehaviour {

    void Update () {
        // update mouse position
        if (stage != Stage.InGame || (stage == Stage.InGame && console == true)) {
            Vector3 mousePos = new Vector3(Main.mousePosition.x, Main.mousePosition.y, 0);
            cursorUI.transform.localPosition = transform.InverseTransformPoint(mousePos);
            cursorUI.transform.SetAsLastSibling();
        } else {
            cursorUI.transform.localPosition = new Vector3(-uiWidth * 10, -uiHeight * 10, 0);
        }
        // Scrolls both backgrounds slowly against page_Main's slide. For example, with page_Main
        // at (uiWidth, 0, 0) the offset is -(1, 0, 0) / 16, so a full page slide moves the texture
        // by one sixteenth.
        commonBG.material.SetVector("_UVOffset", -(page_Main.localPosition / uiWidth) / 16);
        bannerBG.material.SetVector("_UVOffset", -(page_Main.localPosition / uiWidth) / 16);
        // The hardware cursor is visible in the mech lab, in commander mode, and for a networked
        // admin. Otherwise it is hidden.
        bool showCursor = true;
        if (mechLab == null) {
            if (reader.commanderMode == false) showCursor = false;
            else showCursor = true;
            if (reader.networked == true && reader.netBenchWrapper.admin == true) showCursor = true;
        } else {
            showCursor = true;
        }
        Cursor.visible = showCursor;

        switch (stage) {
            case Stage.InGame:
            case Stage.Pause:
                HUD.gameObject.SetActive(true);
                rGUI.gameObject.SetActive(false);
                break;
            default:
                HUD.gameObject.SetActive(false);
                rGUI.gameObject.SetActive(true);
                break;
        }

        // Truncated to an int, so page positions land on whole units. The cases below hold each
        // settled page at its resting offset once its transition has finished.
        int uiW = (int)uiWidth;
        switch (stage) {
            case Stage.Main:
                SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
                break;
            case Stage.Options:
                page_Main.localPosition = new Vector3(uiW, 0, 0);
                break;
            case Stage.MultiplayerSetup:
                page_Main.localPosition = new Vector3(-uiW, 0, 0);
                page_MultiplayerSetup.localPosition = new Vector3(uiW, 0, 0);
                SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
                break;
            case Stage.MultiplayerLobby:
                page_Main.localPosition = new Vector3(-uiW * 2, 0, 0);
                page_MultiplayerSetup.localPosition = new Vector3(uiW, 0, 0);
                SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
                break;
        }

        switch (stage) {
            #region Transition actions
            // Each slide below moves its timer at 4 per second, so the page takes about 0.25 s to
            // travel from 0 to 1.
            case Stage.Options_Goto: {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                Vector3 animatedPos = Vector3.Lerp(Vector3.zero, new Vector3(uiW, 0, 0), timer);
                page_Main.localPosition = animatedPos;
                if (timer >= 1) {
                    stage = Stage.Options;
                    timer = 0;
                }
                break;
            }

            case Stage.Options_BackToMain: {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                // Same path as Options_Goto but driven by 1 - timer, so the page slides from
                // +uiWidth back to zero.
                Vector3 animatedPos = Vector3.Lerp(Vector3.zero, new Vector3(uiW, 0, 0), 1 - timer);
                page_Main.localPosition = animatedPos;
                if (timer >= 1) {
                    stage = Stage.Main;
                }
                break;
            }

            case Stage.MultiplayerSetup_BackToMain: {
                    timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                    Vector3 animatedPos = Vector3.Lerp(Vector3.zero, new Vector3(-uiW, 0, 0), 1 - timer);
                    page_Main.localPosition = animatedPos;
                    if (timer >= 1) {
                        stage = Stage.Main;
                    }
                break;
            }

            case Stage.MultiplayerSetup_Goto: {
                    timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                    Vector3 animatedPos = Vector3.Lerp(Vector3.zero, new Vector3(-uiW, 0, 0), timer);
                    page_Main.localPosition = animatedPos;
                    if (timer >= 1) {
                        stage = Stage.MultiplayerSetup;
                    }
                break;
            }

            case Stage.MultiplayerLobby_Goto: {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                // Starts where the multiplayer setup page rests (-uiWidth) and slides one more
                // page width to -2 * uiWidth.
                Vector3 animatedPos = Vector3.Lerp(new Vector3(-uiW, 0, 0), new Vector3(-uiW * 2, 0, 0), timer);
                page_Main.localPosition = animatedPos;
                if (timer >= 1) {
                    stage = Stage.MultiplayerLobby;
                }
                break;
            }

            case Stage.Splash: {
                // The splash holds for about 0.5 s. It then resets the timer and the swipe before
                // the main menu fade begins.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 2);
                if (timer >= 1) {
                    timer = 0;
                    stage = Stage.Main_GoTo;
                    SwipeReset();
                }
                break;
            }
            case Stage.Main_GoTo: {
                // Takes about 1 s. Meanwhile the swipe's close value eases toward 0 at 2 per
                // second, so it is fully open after 0.5 s. Networked sessions skip the main menu
                // and go straight to the lobby, with its area list refreshed.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime);
                swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0, Time.deltaTime * 2));
                if (timer >= 1) {
                    timer = 0;
                    if (networked == false) {
                        stage = Stage.Main;
                    }
                    else {
                        stage = Stage.MultiplayerLobby_Goto;
                        mainUI.AreaListMP_Refresh();
                    }
                    // The mech last edited in the lab is repaired on every return to the menu.
                    // This is done through the VariantMini cast and stored back as a Variant.
                    if (Main.lastMechlabVariant != null) {
                        VariantMini cv = (VariantMini)Main.lastMechlabVariant;
                        cv.FullRepair();
                        Main.lastMechlabVariant = (Variant)cv;
                    }
                }
                break;
            }

            case Stage.ChangeRes: {
                // Holds the swipe closed and drives its open value with the timer. Nothing here
                // leaves this stage.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, timer);
                break;
            }
            case Stage.PrepareLaunch: {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, timer);
                // Starting the next timer at -0.5 stretches LoadWorld_GoTo to 1.5 / 4, about 0.375
                // s. Its letter value therefore starts at -0.25 instead of 0.
                if (timer >= 1) {
                    stage = Stage.LoadWorld_GoTo;
                    timer = -0.5f;
                    RectTransform pawn = null;
                    // Looks up the satellite-map panel for the chosen world. If none is
                    // registered, the loading screen shows without a map.
                    SatMap.satmapParents.TryGetValue(Main.NametoWorldID(reader.cWorld), out pawn);
                    if (pawn != null) {
                        satMapScreen.gameObject.SetActive(true);
                        pawn.gameObject.SetActive(true);
                        pawn.localScale = Vector3.one * 0.5f;
                        swipe.rectTransform.SetAsLastSibling();
                        if (reader.cCustomArea != null) {
                            Vector3 centralPos = Vector3.zero;
                            // Centers the map on the mean spawn location. Network operation points
                            // on this area's shard channel are used first, and the area's own
                            // spawn points only when none match.
                            if (reader.cCustomArea.spawnPoints != null) {
                                int count = 0;
                                if (reader.netBenchWrapper != null) {
                                    foreach (OpPoint kv in reader.netBenchWrapper.customOpPoints.Values) {
                                        if (kv.pdu.shardChannel == reader.cCustomArea.ID) {
                                            centralPos += kv.spawnLocation;
                                            count++;
                                        }
                                    }
                                }
                                if (count == 0) {
                                    foreach (SerVector3 kv in reader.cCustomArea.spawnPoints) {
                                        centralPos += kv;
                                        count++;
                                    }
                                }
                                // For example, spawns (10,5,20) and (30,7,40) average to
                                // (20,6,30). Y is zeroed and the result is scaled by 0.5 to
                                // (10,0,15), so the panel moves to (-10,-15,0). The world's X/Z
                                // plane maps to the panel's X/Y.
                                if (count > 0) {
                                    centralPos /= count;
                                    centralPos.y = 0;
                                    centralPos *= pawn.localScale.x;
                                    pawn.localPosition = new Vector3(-centralPos.x, -centralPos.z, 0);
                                }
                            }
                        }
                    }
                }
                break;
            }

            case Stage.LoadWorld_GoTo: {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, 1);
                swipeMat.SetFloat(mat_swipeLetterOpen, timer * 0.5f);
                // World loading is started as a coroutine only after the letter animation
                // finishes. The stage stays LoadWorld until other code moves it on.
                if (timer >= 1) {
                    stage = Stage.LoadWorld;
                    StartCoroutine(reader.LoadWorld());
                }
                break;
            }

            case Stage.WorldReady: {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, 1);
                // Closes the letter animation back from 0.5 to 0 while waiting. The game starts
                // only when Main.loadingWorld reports the load is done, and then every
                // satellite-map panel is hidden.
                swipeMat.SetFloat(mat_swipeLetterOpen, (1 - timer) * 0.5f);
                loadingBar1Parent.gameObject.SetActive(false);
                if (Main.loadingWorld == false) {
                    stage = Stage.InGame;
                    timer = 1;
                    foreach (RectTransform r in SatMap.satmapParents.Values) {
                        r.gameObject.SetActive(false);
                    }
                    satMapScreen.gameObject.SetActive(false);
                }
                break;
            }

            case Stage.InGame: {
                // Fades all swipe colour channels toward zero at 2 per second, so the black
                // overlay clears during play.
                Color ca = swipeMat.GetColor(mat_swipeColor);
                ca = Vector4.MoveTowards(ca, new Vector4(0, 0, 0, 0), Time.deltaTime * 2);
                swipeMat.SetColor(mat_swipeColor, ca);
                // pause menu / options
                if (Keyboard.current[Key.Escape].wasPressedThisFrame && mBox == null) {
                    page_Main.localPosition = new Vector3(0, uiHeight * 2, 0);
                    Dictionary<string, UnityAction> gs = new Dictionary<string, UnityAction>();
                    gs.Add("Resume",
                        delegate {
                            // Each action first checks that the game is still paused, so a click
                            // that arrives after the stage has changed does nothing.
                            if (stage == Stage.Pause) stage = Stage.InGame;
                        }
                    );
                    gs.Add("Options",
                        delegate {
                            if (stage == Stage.Pause) {
                                stage = Stage.Options_Goto;
                                OptionsMenu.SetOccludables(true);
                            }
                        }
                    );
                    gs.Add("Exit",
                        delegate {
                            if (stage == Stage.Pause) stage = Stage.BackToMain;
                        }
                    );
                    gs.Add("Quit to desktop",
                        delegate {
                            // A networked player is disconnected before the swipe closes.
                            // AutoSwipeClose then quits the application once the close animation
                            // ends.
                            if (networked) {
                                reader.netBenchWrapper.ProperDisconnect();
                            }
                            SwipeReset();
                            StartCoroutine(AutoSwipeClose(true));
                        }
                    );
                    stage = Stage.Pause;
                    mBox = MessageBox.QuickMiniMenu(gs);
                    // Closing the mini menu any other way behaves like choosing Resume.
                    mBox.miniMenuClose = gs["Resume"];
                }
                break;
            }

            case Stage.BackToMain: {
                // Takes about 0.5 s. The overlay reaches full black at timer 0.75 via Remap; for
                // example, timer 0.375 remaps to 0.5, giving half black.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 2);
                Color ca = swipeMat.GetColor(mat_swipeColor);
                ca = Color.Lerp(Color.clear, Color.black, Mathf.Clamp01(Main.Remap(timer, 0, 0.75f, 0, 1)));
                swipeMat.SetColor(mat_swipeColor, ca);
                if (timer >= 1) {
                    timer = 0;
                    // With URI launch data present, leaving the game quits the application.
                    // Otherwise network dependencies are released, the world is deleted and the
                    // main page is recentred before the fade back in.
                    if (NetWrapper.uriData == null) {
                        stage = Stage.Main_GoTo;
                        SwipeReset();
                        if (networked == true) {
                            reader.netBenchWrapper.ReleaseNetworkedDependencies();
                        }
                        reader.DeleteWorld();
                        page_Main.localPosition = Vector3.zero;
                    }
                    else {
                        Application.Quit();
                    }
                }
                break;
            }
            #endregion
        }

        // Each HUD widget is built on the first frame a player mech exists and is updated on later
        // frames. The null checks on Main.reader guard only the first two.
        if (weaponsRack != null) weaponsRack.Update();
        else if (Main.reader != null && Main.reader.playerMech != null) weaponsRack = new WeaponRackUI(Main.reader.playerMech);
        if (equipmentRack != null) equipmentRack.Update();
        else if (Main.reader != null && Main.reader.playerMech != null) equipmentRack = new EquipmentRackUI(Main.reader.playerMech);
        if (reticle != null) reticle.Update();
        else if (Main.reader.playerMech != null) reticle = new Reticle(Main.reader.playerMech);
        if (radarUI != null) radarUI.Update();
        else if (Main.reader.playerMech != null) {
            radarUI = new RadarUI(Main.reader.playerMech);
            foreach (Mech mech in Main.reader.mechs) {
                // Reads each mech's radarIcon and discards the value, so whatever that getter does
                // runs once for every existing mech when the radar is created.
                _ = mech.radarIcon;
            }
        }
        if (compassUI != null) compassUI.Update();
        else if (Main.reader.playerMech != null) compassUI = new CompassUI(Main.reader.playerMech);
        // The player's panel sits in the bottom-right corner; its pivot beyond the 0 to 1 range
        // offsets it inward from the corner point. It is destroyed when the mech's variant changes
        // or the mech disappears.
        if (htalPlayer == null) {
            if (Main.reader.playerMech != null) {
                htalPlayer = HTALPanel.Create();
                htalPlayer.transform.SetParent(HUD.transform, false);
                htalPlayer.rectTransform.pivot = new Vector2(1.25f, -0.25f);
                htalPlayer.transform.localPosition = new Vector3(uiWidth / 2, -uiHeight / 2, 0);
                htalPlayer.subject = Main.reader.playerMech.variant;
            }
        } else {
            if (Main.reader.playerMech != null) {
                if (htalPlayer.subject != Main.reader.playerMech.variant) {
                    Destroy(htalPlayer.gameObject);
                }
            } else {
                Destroy(htalPlayer.gameObject);
            }
        }
        if (targeting != null) {
            targeting.Update();
            // The target's panel mirrors the player's in the bottom-left corner. It is destroyed
            // when the target changes variant or no mech is targeted.
            if (targeting.targetedMech != null) {
                if (htalOther == null) {
                    htalOther = HTALPanel.Create();
                    htalOther.transform.SetParent(HUD.transform, false);
                    htalOther.rectTransform.pivot = new Vector2(-0.25f, -0.25f);
                    htalOther.transform.localPosition = new Vector3(-uiWidth / 2, -uiHeight / 2, 0);
                    htalOther.subject = targeting.targetedMech.variant;
                } else {
                    if (htalOther.subject != targeting.targetedMech.variant) {
                        Destroy(htalOther.gameObject);
                    }
                }
            } else {
                if (htalOther != null) {
                    Destroy(htalOther.gameObject);
                }
            }
        }
        if (heatBar != null) heatBar.Update();
        if (mechLab != null) mechLab.Update();
        if (speedMeter != null) speedMeter.Update();

        // Console
        if (Keyboard.current[Key.F12].wasPressedThisFrame) {
            // The console is built once, on first open, and reused afterwards. Its panel spans the
            // UI width, with its top pivot placed at the top edge of the canvas.
            if (console == false) {
                console = true;
                if (consoleScreen == null) {
                    consoleScreen = CreateImageRect(gameCanvas.transform);
                    SetRectSize(consoleScreen.rectTransform, uiWidth, consoleHeight);
                    consoleScreen.rectTransform.pivot = new Vector2(0.5f, 1);
                    consoleScreen.rectTransform.localPosition = new Vector3(0, uiHeight / 2, 0);
                    consoleScreen.color = new Color(0.125f, 0.125f, 0.125f, 1);

                    // The layout group stacks the log over the input line. Child heights are not
                    // forced, so the log's flexibleHeight of 1 takes the free space and the input
                    // keeps a fixed 32.
                    VerticalLayoutGroup lg = consoleScreen.gameObject.AddComponent<VerticalLayoutGroup>();
                    lg.childForceExpandHeight = false;
                    // Console log
                    consoleLog = NewInputField();
                    consoleLog.lineType = InputField.LineType.MultiLineNewline;
                    consoleLog.gameObject.transform.SetParent(consoleScreen.transform, false);
                    (consoleLog.transform as RectTransform).pivot = new Vector2(0, 1);
                    consoleLog.gameObject.transform.localPosition = new Vector3(-uiWidth / 2, uiHeight / 2 - 32, 0);
                    consoleLog.readOnly = true;
                    SetRectSize(consoleLog.gameObject.transform as RectTransform, 512, 32);
                    LayoutElement le = consoleLog.gameObject.AddComponent<LayoutElement>();
                    le.flexibleHeight = 1;
                    // The log starts with a header text asset followed by the application version.
                    consoleLog.text = ((TextAsset)Resources.Load("WeldatraHeader")).text + Application.version + "\n\n";
                    // Console input line
                    consoleInput = NewInputField();
                    consoleInput.gameObject.transform.SetParent(consoleScreen.transform, false);
                    (consoleInput.transform as RectTransform).pivot = new Vector2(0, 1);
                    consoleInput.gameObject.transform.localPosition = new Vector3(-uiWidth / 2, uiHeight / 2 - 32, 0);
                    SetRectSize(consoleInput.gameObject.transform as RectTransform, 512, 32);
                    LayoutElement le2 = consoleInput.gameObject.AddComponent<LayoutElement>();
                    le2.flexibleHeight = 0;
                    le2.preferredHeight = 32;
                    // Keeps the UI cursor drawn above the new console.
                    cursorUI.rectTransform.SetAsLastSibling();
                    // Functionality
                    consoleInput.onSubmit.AddListener(
                        delegate (string cm) {
                            // The submitted line is echoed at once, not deferred like
                            // ConsoleAddLine. It is then executed, and the field is cleared and
                            // refocused so typing can continue.
                            ConsoleAddLineHere(consoleInput.text);
                            ConsoleExecute(consoleInput.text);
                            consoleInput.SetTextWithoutNotify("");
                            consoleInput.ActivateInputField();
                        }
                    );
                }
                // Input focus goes to the command line on every open. The slide-down animation is
                // then started.
                EventSystem.current.SetSelectedGameObject(consoleInput.gameObject);
                StopCoroutine(ConsoleUp());
                StopCoroutine(ConsoleDown());
                StartCoroutine(ConsoleDown());
            } else {
                // Both fields lose focus before the panel slides back up.
                consoleLog.DeactivateInputField();
                consoleInput.DeactivateInputField();
                StopCoroutine(ConsoleUp());
                StopCoroutine(ConsoleDown());
                console = false;
                StartCoroutine(ConsoleUp());
            }
        }
    }

    /// <summary>
    /// Eases the swipe's close value toward 0 at 2 per second and ends after 0.5 s, whether or not
    /// the value has reached 0.
    /// </summary>
    IEnumerator AutoSwipeOpen() {
        float localTimer = 0;
        while (true) {
            localTimer = Mathf.MoveTowards(localTimer, 1, Time.deltaTime * 2);
            swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0, Time.deltaTime * 2));
            if (localTimer == 1) break;
            yield return null;
        }
        yield return null;
    }

    IEnumerator AutoSwipeClose(bool quitAfter = false) {
        float localTimer = 0;
        while (true) {
            localTimer = Mathf.MoveTowards(localTimer, 1, Time.deltaTime * 2);
            // The mirror of AutoSwipeOpen, easing toward 1. With quitAfter set, the application
            // quits once the 0.5 s has elapsed.
            swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 1, Time.deltaTime * 2));
            if (localTimer == 1) break;
            yield return null;
        }
        if (quitAfter) Application.Quit();
        yield return null;
    }

    internal static void ConsoleAddLine(string newLine) {
        // Lines are appended at the end of the frame through the UI instance's coroutine. The call
        // does nothing when no MainUI instance exists.
        if (mainUI != null) mainUI.StartCoroutine(mainUI.ConsoleAddLineAfterFrame(newLine));
    }

    internal void ConsoleCls() {
        consoleLog.SetTextWithoutNotify("");
    }

    IEnumerator ConsoleAddLineAfterFrame(string newLine) {
        yield return new WaitForEndOfFrame();
        ConsoleAddLineHere(newLine);
    }

    /// <summary>
    /// After appending, a text with more than 19 lines loses its first line. For example, 20 lines
    /// become 19. Only one line is removed per call, so the log stays near that cap as lines arrive
    /// one at a time.
    /// </summary>
    void ConsoleAddLineHere(string newLine) {
        string builtString = consoleLog.text;
        builtString += "\n" + newLine;
        string[] splittedLines = builtString.Split('\n');
        if (splittedLines.Length > 19) {
            builtString = null;
            for (int i = 1; i < splittedLines.Length; ++i) {
                if (builtString == null) builtString = splittedLines[i];
                else builtString += "\n" + splittedLines[i];
            }
        }
        consoleLog.SetTextWithoutNotify(builtString);
    }

    IEnumerator ConsoleUp() {
        // Slides the panel from shown to hidden in about 0.25 s. The hidden position is one
        // console height above the shown top edge.
        consoleTransition = 1;
        float shownPos = uiHeight / 2;
        float hiddenPos = shownPos + consoleHeight;
        while (true) {
            consoleTransition = Mathf.MoveTowards(consoleTransition, 0, Time.deltaTime * 4);
            consoleScreen.rectTransform.localPosition = new Vector3(0, Mathf.Lerp(hiddenPos, shownPos, consoleTransition), 0);
            if (consoleTransition == 0) break;
            yield return null;
        }
        yield return null;
    }

    IEnumerator ConsoleDown() {
        // The reverse of ConsoleUp: it lowers the panel into view in about 0.25 s, starting from
        // the hidden position.
        consoleTransition = 0;
        float shownPos = uiHeight / 2;
        float hiddenPos = shownPos + consoleHeight;
        while (true) {
            consoleTransition = Mathf.MoveTowards(consoleTransition, 1, Time.deltaTime * 4);
            consoleScreen.rectTransform.localPosition = new Vector3(0, Mathf.Lerp(hiddenPos, shownPos, consoleTransition), 0);
            if (consoleTransition == 1) break;
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Offline play always allows the cheat commands. A networked session allows them only for a
    /// logged-in admin.
    /// </summary>
    internal static bool cheatsAllowed {
        get {
            bool result = true;
            if (Main.reader.networked == true) {
                if (!Main.reader.netBenchWrapper.admin) result = false;
            }
            return result;
        }
    }

    internal static void ConsoleExecute(string command) {
        Main r = Main.reader;
        // Commands do nothing while Main.reader is null. Lines starting with # are skipped
        // entirely, and this includes forwarding to the network.
        if (r != null) {
            string untokenized = command;
            string args = "";
            if (command != null && command != "") {
                if (command.Substring(0, 1) == "#") {
                    // ignore
                    return;
                }
                // Splits on the first space only. For example, "cgamez c1,rtexture.zbd" gives the
                // command "cgamez" and the arguments "c1,rtexture.zbd". A command with no space
                // runs with empty arguments.
                string[] tokens = command.Split(new char[] { ' ' }, 2);
                if (tokens.Length <= 2 && tokens.Length > 0) {
                    untokenized = tokens[0];
                    if (tokens.Length > 1) {
                        args = tokens[1];
                    }
                }
            }
            string errorMessage = "No player mech found for this command.";

            // Matching is exact and case-sensitive. Unknown commands do nothing locally but are
            // still forwarded below when networked.
            switch (untokenized) {
                case "cstart":
                    // Launches only from the main menu, through the PrepareLaunch swipe sequence.
                    if (r.ui.stage != Stage.Main) break;
                    r.ui.stage = Stage.PrepareLaunch;
                    CloseConsole();
                    break;
                case "cgamez":
                    if (args == "" || args == null) {
                        ConsoleAddLine("Incorrect parameters. Provide a zbd folder name (EG c1, c2, t1, etc) and a texture zbd archive name.");
                        ConsoleAddLine("Example: cgamez c1,rtexture.zbd");
                        break;
                    }
                    // Expects "folder,archive". Textures are loaded only if the cached world has
                    // none yet, and materials are rebuilt from them on every call.
                    string[] passargs = args.Split(new char[] { ',' }, 2);
                    if (passargs.Length != 2) break;
                    r.cWorld = passargs[0];
                    r.world = ZRoot.GetCachedOrNew(r.cWorld);
                    if (r.world.manifestTextures == null) {
                        r.world.manifestTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, passargs[0], passargs[1]);
                    }
                    r.world.materials = Main.MaterialsFromDotNet(r.world.materialsDotNet, r.world.manifestTextures);
                    break;
                case "adminlogin":
                    if (r.netBenchWrapper != null) r.netBenchWrapper.NetAdminLogin(args);
                    break;
                case "exit":
                    CloseConsole();
                    break;
                case "cls":
                    if (mainUI != null) mainUI.ConsoleCls();
                    break;
                case "coord":
                    if (r.playerMech != null) {
                        ConsoleAddLine(r.playerMech.mNode.transform.position.ToString());
                    } else {
                        ConsoleAddLine(errorMessage);
                    }
                    break;
                case "kersnap":
                    if (cheatsAllowed == false) break;
                    if (r.playerMech != null) {
                        if (r.playerMech.targetMech != null) {
                            // Marks the player's current target destroyed. With no target
                            // selected, it prints nothing.
                            r.playerMech.targetMech.state = Mech.State.Destroyed;
                            ConsoleAddLine(("Target mech " + r.playerMech.targetMech.chassis.ToString() + " destroyed."));
                        }
                    } else {
                        ConsoleAddLine(errorMessage);
                    }
                    break;
                case "weldatra":
                    if (cheatsAllowed == false) break;
                    if (r.playerMech != null) {
                        // Infinite fuel means jump-jet consumption can never empty it.
                        r.playerMech.jumpjetFuel = Mathf.Infinity;
                        ConsoleAddLine("Unlimited jumpjets granted.");
                    } else {
                        ConsoleAddLine(errorMessage);
                    }
                    break;
                case "tampere":
                    if (cheatsAllowed == false) break;
                    if (r.playerMech != null) {
                        // Heat is zeroed and the mech's iceMode flag is set.
                        r.playerMech.heat = 0;
                        r.playerMech.iceMode = true;
                        ConsoleAddLine("Heat tracking removed.");
                    } else {
                        ConsoleAddLine(errorMessage);
                    }
                    break;
                case "animseq":
                    AnimDef animDef = null;
                    // Starts the named world animation sequence, then hides the console the same
                    // way CloseConsole does. An unknown name does nothing.
                    if (Main.reader.world.worldAnimation.TryGetValue(args, out animDef)) {
                        animDef.Start(AnimDef.SeqActivation.Initial);
                        if (mainUI != null && mainUI.console == true) {
                            mainUI.StartCoroutine(mainUI.ConsoleUp());
                            mainUI.console = false;
                        }
                    }
                    break;
                case "closeapp":
                    Application.Quit();
                    break;
            }
            // Every parsed command, including ones handled above and unknown ones, is also passed
            // to the network wrapper when networked.
            if (r.networked) {
                r.netBenchWrapper.ConsoleCommands(untokenized, args);
            }
            command = null;
        }
    }

    internal static void CloseConsole() {
        // Safe to call when the console is already hidden or no MainUI exists. Only an open
        // console is animated up and marked closed.
        if (mainUI != null) {
            if(mainUI.console == true) {
                mainUI.StartCoroutine(mainUI.ConsoleUp());
                mainUI.console = false;
            }
        }
    }
}
