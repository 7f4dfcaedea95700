/*
 * Builds and runs the multiplayer lobby screen as a single shared instance, placed under the
 * multiplayer setup page. When the session is networked, Start wires up the lobby: chat, either a
 * team dropdown or a fixed allegiance label, four mech slots, the back button and the first fill
 * of the player list. Each mech slot opens the mech lab, and closing the lab refreshes the slots
 * and saves the selection to usermechs.json. Assigning `area` rebuilds the map: a satellite image,
 * op-point nodes or plain spawn markers, mech spawner markers and the launch button's action.
 * Player rows live in a static dictionary keyed by client, and Update keeps each row's name
 * current and the screen sized to the UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MPScreen : MonoBehaviour
{
	/// <summary>
	/// The single live lobby instance. CreateLobbyUI sets it, and OnDestroy clears it only when the
	/// instance being destroyed is this one.
	/// </summary>
	public static MPScreen main;

    public Text chatLog;

    public Text selTeam;

    public Text mpPlayerListName;

    public InputField chatInput;

    public ScrollRect mpChatContainer;

    public ScrollRect mpPlayerListUI;

    public ScrollRect mpPlayerMechList;

    public ScrollRect mpMapArea;

    public Dropdown teams;

    public Dropdown worlds;

    public Button backButton;

    public Button launchButton;

    /// <summary>
    /// Cleared every time a new area is assigned and set by clicking an allied op-point node. The
    /// launch button refuses to start without it whenever the area has op points.
    /// </summary>
    internal OpPoint selectedOpPoint;

    /// <summary>
    /// Image under the map scroll content that holds the satellite image and every marker. Each new
    /// area destroys it and creates a new one.
    /// </summary>
    private Image map;

    public static void CreateLobbyUI()
	{
		// Creates the lobby only once; calls made while an instance exists do nothing.
		if (!main)
        {
            GameObject lobbyGO = UnityEngine.Object.Instantiate(MainUI.mainUI.prefabs[8]);
            lobbyGO.transform.SetParent(MainUI.mainUI.page_MultiplayerSetup, false);
            // Starts one UI width to the right. Update reapplies the same offset, using the rect's
            // own width, on every frame.
            lobbyGO.transform.localPosition = new Vector3(MainUI.uiWidth, 0, 0);

            main = lobbyGO.GetComponent<MPScreen>();
            MainUI.SetRectSize(lobbyGO.transform as RectTransform, MainUI.uiWidth, MainUI.uiHeight);
        }
	}

    private void Start()
    {
        // Without networking none of the listeners below are attached, so chat, team choice, mech
        // slots and the back button stay inert.
        if (networked)
        {
            chatInput.onSubmit.AddListener(delegate (string a)
            {
                // Empty submissions are ignored. A sent message is echoed into the local log under
                // a "< name to all >" header, and the field is cleared and refocused for the next
                // line.
                if (chatInput.text.Length > 0)
                {
                    reader.netBenchWrapper.SendChatAll(chatInput.text);
                    this.chatLog.text += "\n< " + reader.quickSettings.playerName + " to all > \n" + this.chatInput.text;
                    this.chatInput.SetTextWithoutNotify("");
                    this.chatInput.ActivateInputField();
                    // After 0.25 s, ScrollAfter snaps the chat view to the bottom.
                    Invoke("ScrollAfter", 0.25f);
                }
            });

            // With no URI data the player chooses a team. Otherwise the team comes from the URI
            // data and is only displayed.
            if (NetWrapper.uriData == null)
            {
                this.teams.ClearOptions();
                List<Dropdown.OptionData> teamOptions = new List<Dropdown.OptionData>();
                Dropdown.OptionData teamOption = null;
                foreach (IFF iff in IFF.teams.Values)
                {
                    teamOption = new Dropdown.OptionData(iff.demonym);
                    teamOptions.Add(teamOption);
                }
                this.teams.AddOptions(teamOptions);
                // The dropdown index serves as the team number in quickSettings.team, so options
                // follow the enumeration order of IFF.teams. SetValueWithoutNotify keeps the
                // change listener from firing during setup.
                this.teams.SetValueWithoutNotify(reader.quickSettings.team);
                this.teams.onValueChanged.AddListener(delegate (int a)
                {
                    reader.quickSettings.team = this.teams.value;
                    // A team change asks the UI to rebuild its multiplayer area list.
                    ui.AreaListMP_Refresh();
                });
            }
            else
			{
                this.selTeam.text = "Allegiance: " + NetWrapper.uriData.team.title;
            }

            {
                MainUI.ZFont font = MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen");
                // Slot height comes from the content height minus three 32-pixel gaps, divided by
                // four, with a floor of 54. For uiHeight 1080: content 540, (540-96)/4 = 111. For
                // uiHeight 400: content 290, (290-96)/4 = 48.5, raised to 54.
                float contentHeight = Mathf.Max(290f, MainUI.uiHeight / 2f);
                int iconSpacing = 32;
                int iconCount = 4;
                float iconBoxHeight = Mathf.Max((contentHeight - (iconSpacing * (iconCount - 1))) / iconCount, 54);

                List<Image> tempIconList = new List<Image>();
                List<Text> tempTextList = new List<Text>();
                // Four slots, one per entry of Main.variantSelection that the lab edits.
                for (int m = 0; m < 4; m++)
                {
                    RectTransform icoBoxTrans = MainUI.CreateImageRect(this.mpPlayerMechList.content).rectTransform;
                    MainUI.SetRectSize(icoBoxTrans, 128, iconBoxHeight);
                    icoBoxTrans.GetComponent<Image>().color = Color.clear;

                    HorizontalLayoutGroup layout = icoBoxTrans.gameObject.AddComponent<HorizontalLayoutGroup>();
                    layout.childForceExpandHeight = false;
                    layout.childForceExpandWidth = false;
                    layout.childControlWidth = false;
                    layout.childControlHeight = false;
                    layout.padding.left = 16;
                    layout.padding.right = 16;
                    layout.spacing = 16;
                    layout.childAlignment = TextAnchor.MiddleLeft;

                    Image iconImage = MainUI.CreateImageRect(icoBoxTrans);
                    string chasIconName = "icon_notmech_green";
                    bool populated = false;
                    // If reading slot m from variantSelection throws, the slot keeps the
                    // "icon_notmech_green" sprite and shows "None".
                    try
                    {
                        chasIconName = MainUI.MechIcon_Yellow(Main.variantSelection[m].chassis);
                        populated = true;
                    }
                    catch { }
                    iconImage.sprite = ui.cachedSprites.GetByName(chasIconName);
                    iconImage.raycastTarget = false;
                    MainUI.SetRectSizeToSprite(iconImage);
                    tempIconList.Add(iconImage);

                    Text nameText = MainUI.CreateTextRect(font, icoBoxTrans);
                    nameText.raycastTarget = false;
                    if (populated)
                    {
                        string textS = FullVariantName(Main.variantSelection[m]);
                        nameText.text = textS;
                    }
                    else
                    {
                        nameText.text = "None";
                    }
                    nameText.alignment = TextAnchor.MiddleLeft;
                    tempTextList.Add(nameText);

                    // The loop variable m is shared by every closure of this for loop and ends at
                    // 4. Copying it gives each button its own slot index.
                    int thisIndex = m;
                    Button button = icoBoxTrans.gameObject.AddComponent<Button>();
                    button.onClick.AddListener(delegate
                    {
                        // Opens a lab only when none is open, since mechLab proxies ui.mechLab,
                        // and only while the UI is in the multiplayer lobby stage.
                        if (mechLab == null && ui.stage == MainUI.Stage.MultiplayerLobby)
                        {
                            Main.lastMechlabVariant = Main.variantSelection[thisIndex];
                            mechLab = new MainUI.MechLab(Main.lastMechlabVariant, thisIndex);
                            // On close, all four slots are redrawn from variantSelection and the
                            // full list is written as JSON to usermechs.json. An exception, such
                            // as a slot with no variant, abandons the remaining slots and the file
                            // write without any message.
                            mechLab.CloseDelegate += delegate ()
                            {
                                {
                                    try
                                    {
                                        int x = 0;
                                        foreach (Image image in tempIconList)
                                        {
                                            chasIconName = MainUI.MechIcon_Yellow(Main.variantSelection[x].chassis);
                                            image.sprite = ui.cachedSprites.GetByName(chasIconName);
                                            MainUI.SetRectSizeToSprite(image);
                                            tempTextList[x].text = FullVariantName(Main.variantSelection[x]);
                                            x++;
                                        }


                                        List<UserMechListEntry> list = new List<UserMechListEntry>();
                                        foreach (Variant variant in Main.variantSelection)
                                        {
                                            list.Add(new UserMechListEntry(variant.chassis, variant.name));
                                        }
                                        var umechs = new UserMechList();
                                        umechs.variants = list.ToArray();
                                        File.WriteAllText(Application.persistentDataPath + "/usermechs.json", JsonUtility.ToJson(umechs));
                                    }
                                    catch { }
                                }
                            };
                        }
                    });
                }
            }

            this.backButton.onClick.AddListener(delegate ()
            {
                ui.BackFromLobby();
                // Hands navigation back to the UI, then removes this object after 2 seconds.
                Destroy(this.gameObject, 2);
            });

            // Adds a row for every client already known. Later arrivals and departures go through
            // PlayerListMP_AddEntry and PlayerListMP_RemEntry.
            PlayerListMP_Refill();
        }
    }

    private void OnDestroy()
	{
        // The dictionary is static and outlives the instance, so only the active lobby clears it.
        // Its Text rows belong to this object's hierarchy.
        if (main == this)
        {
            main = null;
            playerListEntries.Clear();
        }
    }

	private void Update()
    {
        if (networked)
		{
			// Rows start as "Player id" and are replaced with the client's name as soon as it
			// differs.
			foreach (KeyValuePair<NetBenchClient, Text> entry in playerListEntries)
			{
				if (entry.Key.clientName != entry.Value.text)
				{
					entry.Value.text = entry.Key.clientName;

				}
			}
		}

        // Runs every frame, networked or not, so the lobby follows changes to the UI size.
        MainUI.SetRectSize(this.transform as RectTransform, MainUI.uiWidth, MainUI.uiHeight);
        this.transform.localPosition = new Vector3((this.transform as RectTransform).rect.width, 0, 0);
    }

    /// <summary>
    /// Maps each listed client to its row, which is cloned from mpPlayerListName. It prevents
    /// duplicate rows and lets removal find the row to destroy.
    /// </summary>
    public static Dictionary<NetBenchClient, Text> playerListEntries = new Dictionary<NetBenchClient, Text>();

    public MainUI ui => MainUI.mainUI;

    /// <summary>
    /// Reads and writes the UI's shared mech lab slot, so a lab opened anywhere blocks the slot
    /// buttons.
    /// </summary>
    public MainUI.MechLab mechLab { get => ui.mechLab; set => ui.mechLab = value; }

    public Main reader => Main.reader;

    public bool networked => reader.networked;

	public static string FullVariantName(Variant variant)
	{
		string varname = variant.name;
		// A null or empty name falls back to the chassis enum name. Tonnage is rounded and put in
		// front: tonnage 54.6 with name "X" gives "55ton X".
		if (varname == "" || varname == null)
		{
			varname = variant.chassis.ToString();
		}
		else
		{
			varname = variant.name;
		}
		varname = Mathf.RoundToInt((float)variant.tonnage).ToString() + "ton " + varname;

		return varname;
	}

	private void ScrollAfter()
    {
        // In a ScrollRect, 0 is the bottom of the content.
        this.mpChatContainer.verticalNormalizedPosition = 0;
    }

    CustomAreaData _area;

    internal CustomAreaData area
    {
        get
        {
            return _area;
        }

        set
        {
            
            // Assigning the same reference does nothing. Assigning null stores null but leaves the
            // current map, markers and launch action in place.
            if (value != this._area)
            {
                if (value != null)
                {
                    // Places the launch button at half the map area's width and minus half its
                    // height.
                    this.launchButton.transform.localPosition = new Vector3((this.mpMapArea.transform as RectTransform).rect.width / 2, -(this.mpMapArea.transform as RectTransform).rect.height / 2, 0f);

                    if (this.map != null)
                        Destroy(this.map.gameObject);
                    // Resets any pan or zoom the player applied to the previous area.
                    this.mpMapArea.content.localPosition = Vector3.zero;
                    this.mpMapArea.content.localScale = Vector3.one;
                    this.map = MainUI.CreateImageRect(this.mpMapArea.content);
                    // The map is drawn at quarter scale, and each marker is scaled by 4 so it
                    // appears at its sprite size (0.25 × 4 = 1).
                    this.map.rectTransform.localScale = Vector3.one * 0.25f;

                    // The satellite image is found by the world the area is based on. If none is
                    // registered, the map holds only markers.
                    SatMap.LoadSatmaps();
                    if (SatMap.satmapParents.TryGetValue(value.basedOnWorldID, out RectTransform satmap))
                    {
                        GameObject sat = Instantiate(satmap.gameObject);
                        sat.transform.SetParent(this.map.transform, false);
                        sat.transform.localScale = Vector3.one;

                        sat.transform.localPosition = Vector3.zero;
                        sat.SetActive(true);
                    }

                    bool any = false;
                    bool ours = false;
                    Vector3 avgPos = Vector3.zero;
                    Vector3 selectedPos = Vector3.zero;

                    var n = 0;
                    // Stops a selection from the previous area carrying over to this one.
                    this.selectedOpPoint = null;
                    // Collects every node created for this area. Click handlers read it later,
                    // when it is already complete.
                    Dictionary<Image, OpPoint> nodes = new Dictionary<Image, OpPoint>();
                    foreach (OpPoint opn in reader.netBenchWrapper.customOpPoints.Values)
                    {
                        // Only op points whose shard channel equals the area's ID belong to this
                        // map.
                        if (opn.pdu.shardChannel == value.ID)
                        {
                            Image node = UnityEngine.Object.Instantiate(ui.prefabs[9], this.map.rectTransform).GetComponent<Image>();
                            node.rectTransform.localPosition = opn.spawnLocationUI;
                            RectTransform iRT = node.rectTransform;
                            iRT.localScale = iRT.localScale * 4;

                            any = true;
                            avgPos += node.rectTransform.localPosition;
                            // intN is this node's position in creation order, used for its label.
                            // n also counts markers for the averaged map center.
                            int intN = n++;

                            IFF team = IFF.teams[opn.iff];

                            Text opName = node.transform.GetChild(0).GetChild(0).GetComponent<Text>();
                            // For an InnerSphere team and index 0, this gives the demonym followed
                            // by "Op Point Able".
                            opName.text = team.demonym + " " + OpPointGenericType(intN, team.teamType) + " " + OpPointGenericName(intN, team.teamType);

                            // The view centers on an op point of the player's own team. If there
                            // are several, the last one wins.
                            if (opn.iff == ui.reader.quickSettings.team)
                            {
                                selectedPos = node.rectTransform.localPosition;
                                ours = true;
                            }

                            Button button = node.gameObject.AddComponent<Button>();
                            button.onClick.AddListener(delegate ()
                            {

                                // Clicking the selected node again does nothing. Only nodes of a
                                // team allied with the player's team can be chosen.
                                if (this.selectedOpPoint != opn)
                                {
                                    IFF tobj;
                                    if (IFF.teams[opn.iff].IsAllied(IFF.teams[ui.reader.quickSettings.team]))
                                    {

                                        // Every other node is relabeled, which removes any "You
                                        // will drop here" line, and its third child is hidden.
                                        // goodN counts every entry, including the clicked one, so
                                        // it matches each node's position in the dictionary.
                                        int goodN = 0;
                                        foreach (KeyValuePair<Image, OpPoint> nod in nodes)
                                        {
                                            if (node != nod.Key)
                                            {
                                                tobj = IFF.teams[nod.Value.iff];
                                                Text opNamegood = nod.Key.transform.GetChild(0).GetChild(0).GetComponent<Text>();
                                                opNamegood.text = tobj.demonym + " " + OpPointGenericType(intN, tobj.teamType) + " " + OpPointGenericName(goodN, tobj.teamType);
                                                nod.Key.transform.GetChild(2).gameObject.SetActive(false);
                                            }
                                            goodN++;
                                        }


                                        this.selectedOpPoint = opn;
                                        // Shows the clicked node's label and third child, and adds
                                        // the drop notice to its label.
                                        node.transform.GetChild(0).gameObject.SetActive(true);
                                        opName.text += "\n" + "You will drop here.";
                                        node.transform.GetChild(2).gameObject.SetActive(true);
                                    }
                                    else
                                        MessageBox.QuickMessageBox("This node belongs to a different team!");
                                }
                            });

                            nodes.Add(node, opn);
                        }
                    }

                    // With no op points, the area's own spawn points are drawn as waypoints.
                    // Launch then joins the room with no drop choice.
                    if (!any)
                    {
                        foreach (SerVector3 sv in value.spawnPoints)
                        {
                            Image node = MainUI.CreateImageRect(this.map.rectTransform);
                            // y and z are swapped, so a point (x, y, z) becomes (x, z, y) on the
                            // UI plane.
                            node.rectTransform.localPosition = new Vector3(sv.x, sv.z, sv.y);
                            node.sprite = ui.cachedSprites.GetByName("hud_waypoint_center");
                            MainUI.SetRectSizeToSprite(node);
                            RectTransform iRT = node.rectTransform;
                            iRT.localScale = iRT.localScale * 4;

                            avgPos += node.rectTransform.localPosition;
                            n++;
                        }

                        // Earlier listeners are removed so only the current area's launch action
                        // runs.
                        this.launchButton.onClick.RemoveAllListeners();
                        this.launchButton.onClick.AddListener(delegate ()
                        {
                            if (ui.stage == MainUI.Stage.MultiplayerLobby)
                            {
                                ui.reader.netBenchWrapper.JoinRoom(value.ID);
                                ui.LaunchMP(value);
                            }
                        });
                    }
                    else
                    {
                        // With op points present, launch requires a selected drop point and hands
                        // it to the network wrapper before the match starts.
                        this.launchButton.onClick.RemoveAllListeners();
                        this.launchButton.onClick.AddListener(delegate ()
                        {
                            if (ui.stage == MainUI.Stage.MultiplayerLobby)
                            {
                                if (this.selectedOpPoint != null)
                                {
                                    ui.reader.netBenchWrapper.JoinRoom(value.ID);
                                    ui.reader.netBenchWrapper.selectedStartOpPoint = this.selectedOpPoint;

                                    ui.LaunchMP(value);
                                }
                                else
                                    MessageBox.QuickMessageBox("Select a drop point before launching");
                            }
                        });
                    }
                    // Centers the map on the team's op point, or on the average of all markers,
                    // then shifts by half the area size. Example: target (400,-200) at scale 0.25
                    // gives (-100,50); a 800×600 area adds (400,-300), giving (300,-250). With no
                    // markers the map stays at zero.
                    if (n > 0)
                    {
                        if (!ours)
                            this.map.rectTransform.localPosition = ((Vector3.zero - (avgPos / n)) * this.map.rectTransform.localScale.x);
                        else
                            this.map.rectTransform.localPosition = ((Vector3.zero - (selectedPos)) * this.map.rectTransform.localScale.x);
                        this.map.rectTransform.localPosition += new Vector3((this.mpMapArea.transform as RectTransform).rect.size.x / 2, -((this.mpMapArea.transform as RectTransform).rect.size.y / 2));
                    }
                    // Mech spawners on this area's channel get small markers. The enemy sprite is
                    // used when the player's team reports the spawner's team as an enemy, and the
                    // ally sprite otherwise.
                    foreach (CustomAreaMechSpawner mechSpawn in reader.netBenchWrapper.customAMekSpawn.Values)
                    {
                        if (mechSpawn.pdu.shardChannel == value.ID)
                        {
                            IFF tobj = IFF.teams[mechSpawn.iff];


                            Image node = MainUI.CreateImageRect(this.map.rectTransform);
                            node.rectTransform.localPosition = mechSpawn.spawnLocationUI;

                            if (IFF.teams[ui.reader.quickSettings.team].IsEnemy(tobj))
                            {
                                node.sprite = ui.cachedSprites.GetByName("hud_mech_enemy_sm");
                            }
                            else
                            {
                                node.sprite = ui.cachedSprites.GetByName("hud_mech_ally_sm");
                            }
                            MainUI.SetRectSizeToSprite(node);
                            RectTransform iRT = node.rectTransform;
                            iRT.localScale = iRT.localScale * 4;
                        }
                    }
                }

                // The new area is stored only after its map has been rebuilt.
                _area = value;
            }
        }
    }

    internal void PlayerListMP_Refill()
    {
        // The player list is kept only when the session is not minimal, is networked and has local
        // full authority. The add and remove methods use the same check.
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {
            foreach (NetBenchClient client in reader.network.clients.Values)
            {
                PlayerListMP_AddEntry(client);
            }
        }

    }

    internal void PlayerListMP_AddEntry(NetBenchClient client)
    {
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {

            // Null clients and clients that already have a row are skipped. The row is a clone of
            // the mpPlayerListName template placed under the same parent.
            if (client != null && !playerListEntries.ContainsKey(client))
            {
                Text li = UnityEngine.Object.Instantiate(this.mpPlayerListName.gameObject).GetComponent<Text>();
                li.gameObject.SetActive(true);
                li.rectTransform.SetParent(this.mpPlayerListName.rectTransform.parent);
                li.text = "Player " + client.id.ToString();
                playerListEntries.Add(client, li);
            }
        }
    }

    internal void PlayerListMP_RemEntry(NetBenchClient client)
    {
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {
            if (client != null && playerListEntries.ContainsKey(client))
            {
                // Destroys the row's object before dropping the dictionary entry.
                Destroy(playerListEntries[client].gameObject);
                playerListEntries.Remove(client);
            }
        }

    }

    /// <summary>
    /// Looks up the listed client with this ID. If none matches, null is passed on and the other
    /// overload ignores it.
    /// </summary>
    internal void PlayerListMP_RemEntry(int clientID)
    {
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {
            NetBenchClient client = null;
            foreach (KeyValuePair<NetBenchClient, Text> kvp in playerListEntries)
            {
                if (kvp.Key.id == clientID)
                {
                    client = kvp.Key;
                    break;
                }
            }
            PlayerListMP_RemEntry(client);
        }
    }

    /// <summary>
    /// Returns the name for position n in a per-team-type list of 25 names, 0 through 24. A
    /// negative n, n above 24, or a team type with no list returns n as digits.
    /// </summary>
    public static string OpPointGenericName(int n, IFF.TeamType tType = IFF.TeamType.InnerSphere)
	{
        switch (tType)
        {
            case IFF.TeamType.InnerSphere:
            case IFF.TeamType.Mercenary:
                switch (n)
                {
                    case 0:
                        return "Able";
                    case 1:
                        return "Baker";
                    case 2:
                        return "Charlie";
                    case 3:
                        return "Dog";
                    case 4:
                        return "Echo";
                    case 5:
                        return "Foxrot";
                    case 6:
                        return "Golf";
                    case 7:
                        return "Hotel";
                    case 8:
                        return "India";
                    case 9:
                        return "Juliet";
                    case 10:
                        return "Kilo";
                    case 11:
                        return "Lima";
                    case 12:
                        return "Mike";
                    case 13:
                        return "November";
                    case 14:
                        return "Oscar";
                    case 15:
                        return "Papa";
                    case 16:
                        return "Quebec";
                    case 17:
                        return "Romeo";
                    case 18:
                        return "Sierra";
                    case 19:
                        return "Tango";
                    case 20:
                        return "Uniform";
                    case 21:
                        return "Victor";
                    case 22:
                        return "Whiskey";
                    case 23:
                        return "Xray";
                    case 24:
                        return "Zulu";
                    default:
                        return n.ToString();
                }
            case IFF.TeamType.Clan:
                switch (n)
                {
                    case 0:
                        return "Alpha";
                    case 1:
                        return "Beta";
                    case 2:
                        return "Gamma";
                    case 3:
                        return "Delta";
                    case 4:
                        return "Epsilon";
                    case 5:
                        return "Zeta";
                    case 6:
                        return "Eta";
                    case 7:
                        return "Theta";
                    case 8:
                        return "Iota";
                    case 9:
                        return "Kappa";
                    case 10:
                        return "Lambda";
                    case 11:
                        return "Mu";
                    case 12:
                        return "Nu";
                    case 13:
                        return "Xi";
                    case 14:
                        return "Omicron";
                    case 15:
                        return "Pi";
                    case 16:
                        return "Rho";
                    case 17:
                        return "Tau";
                    case 18:
                        return "Sigma";
                    case 19:
                        return "Varsigma";
                    case 20:
                        return "Ypsilon";
                    case 21:
                        return "Ji";
                    case 22:
                        return "Psi";
                    case 23:
                        return "Phi";
                    case 24:
                        return "Omega";
                    default:
                        return n.ToString();
                }
            case IFF.TeamType.Pirate:
                switch (n)
                {
                    case 0:
                        return "Arr";
                    case 1:
                        return "Beer";
                    case 2:
                        return "Golly";
                    case 3:
                        return "Dupe";
                    case 4:
                        return "Easy";
                    case 5:
                        return "Fox";
                    case 6:
                        return "George";
                    case 7:
                        return "Howdy";
                    case 8:
                        return "Item";
                    case 9:
                        return "Jiggy";
                    case 10:
                        return "King";
                    case 11:
                        return "Love";
                    case 12:
                        return "Mikey";
                    case 13:
                        return "Nancy";
                    case 14:
                        return "Oboe";
                    case 15:
                        return "Peter";
                    case 16:
                        return "Queen";
                    case 17:
                        return "Roger";
                    case 18:
                        return "Sugar";
                    case 19:
                        return "Tare";
                    case 20:
                        return "Uncle";
                    case 21:
                        return "Victoria";
                    case 22:
                        return "Billy";
                    case 23:
                        return "Yoke";
                    case 24:
                        return "Zebra";
                    default:
                        return n.ToString();
                }
                default:
                    return n.ToString();

        }
	}

    /// <summary>
    /// Returns the word used for an op point: "Op Point" for InnerSphere, Mercenary and Pirate
    /// teams, "Nav" for Clan teams and "Node" for any other type.
    /// </summary>
    public static string OpPointGenericType(int n, IFF.TeamType tType = IFF.TeamType.InnerSphere)
    {
        switch (tType)
        {
            case IFF.TeamType.InnerSphere:
            case IFF.TeamType.Mercenary:
            case IFF.TeamType.Pirate:
                return "Op Point";

            case IFF.TeamType.Clan:

                return "Nav";
            default:
                return "Node";
        }
    }
}
