/*
 * Draws the legacy IMGUI multiplayer lobby panel and provides static helpers that build and size
 * uGUI elements. OnGUI draws only while the stage is MultiplayerLobby, no mechlab is open and the
 * wrapper reports admin rights. It reads the network client table and the wrapper's custom areas,
 * op points, mech spawners, networked z-nodes and persistent data. Its buttons join rooms, launch,
 * hide areas or send PersistentDataRemove packets. LaunchMP checks the Mechlab variant selection
 * against the server flags. On success it stores the chosen world and area on the reader and moves
 * the stage to PrepareLaunch, which the area Launch button checks straight after the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mech3DotNet;

//responsible for all the legacy gui
public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Default stage held for leaving the options screen.
    /// </summary>
    internal MainUI.Stage stage_returnFromOptions = MainUI.Stage.Options_BackToMain;

    int consoleHeight = 320;

    /// <summary>
    /// True while typing into chat, while the console is open, or while any Mechlab stage is
    /// active. Returns false when no MainUI singleton exists.
    /// </summary>
    public static bool interfaceBusy
    {
        get
        {
            bool b = false;
            if (MainUI.mainUI != null)
            {
                if (MainUI.mainUI.HUDdock != null)
                {
                    // The HUD dock may be absent, so chat focus and the console are only checked
                    // when it exists.
                    if (MainUI.mainUI.HUDdock.chatInputField.isFocused || MainUI.mainUI.console)
                    {
                        b = true;
                    }
                }

                // The stage switch runs only when the chat and console checks found nothing.
                if (!b)
                {
                    switch (MainUI.mainUI.stage)
                    {
                        case MainUI.Stage.Mechlab_Equipping:
                        case MainUI.Stage.Mechlab_HeadSelect:
                        case MainUI.Stage.Mechlab_CockpitSelect:
                        case MainUI.Stage.Mechlab_ChassisSelect:
                            //all mechlab cases here
                            b = true;
                            break;
                    }
                }
            }

            return b;
        }
    }

    /// <summary>
    /// Length of the UI diagonal in UI units; for example, 1920 by 1080 gives sqrt(1920² + 1080²),
    /// about 2202.9.
    /// </summary>
    public static float meanDiagScreenSize
    {
        get
        {
            return new Vector2(uiWidth, uiHeight).magnitude;
        }
    }

    /// <summary>
    /// Rebuilt by IMGUI on every GUI event, so buttons act on the frame they are clicked. All list
    /// contents are re-read from the wrapper on each call.
    /// </summary>
    private void OnGUI()
    {
        if (this.stage == MainUI.Stage.MultiplayerLobby)
        {
            if (this.mechLab == null)
            {
                // The whole panel is drawn only for admins. The admin checks further down
                // therefore always see true in this method.
                if (reader.netBenchWrapper.admin)
                {
                    // Minimum width of the centred panel column.
                    int w = 576;

                    //everything in 2D UI
                    GUI.skin = default2DSkin;

                    GUI.backgroundColor = Color.white;

                    // Every Begin call below needs a matching End call on every path, or IMGUI
                    // raises layout errors. The flexible spaces on both sides centre the column
                    // horizontally.
                    GUILayout.BeginArea(new Rect(0, 0, MainUI.uiWidth, MainUI.uiHeight));
                    GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                    GUILayout.FlexibleSpace();
                    GUILayout.BeginVertical(GUI.skin.box, new GUILayoutOption[] { GUILayout.MinWidth(w) });

                    bool commander = this.reader.commanderMode;
                    // The previous value is kept so the setting is written back only on the frame
                    // the toggle actually changes.
                    bool old = commander;
                    commander = GUILayout.Toggle(commander, "Commander mode", new GUILayoutOption[0]);
                    if (old != commander)
                    {
                        if (this.reader.netBenchWrapper.admin)
                        {
                            this.reader.commanderMode = commander;
                        }
                        else
                        {
                            MessageBox.QuickMessageBox("Administrator privileges required.");
                        }
                    }

                    GUILayout.Label("Area status:", GUI.skin.customStyles[1]);


                    // GUIscrollPos carries the scroll offset between frames. It has to be assigned
                    // back from BeginScrollView or scrolling resets.
                    GUIscrollPos = GUILayout.BeginScrollView(GUIscrollPos);
                    //player list
                    for (int pl = 0; pl < 1; pl++)
                    {

                        GUILayout.Space(8);
                        GUILayout.BeginVertical(GUI.skin.customStyles[0]);
                        GUILayout.BeginHorizontal();
                        GUILayout.Label("Enlisted 'MechWarriors:", GUI.skin.customStyles[1]);
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                        GUILayout.Space(48);

                        GUILayout.Label("Warrior");
                        GUILayout.FlexibleSpace();

                        GUILayout.Label("Frags", GUILayout.Width(64));
                        GUILayout.Label("Defeats", GUILayout.Width(64));

                        GUILayout.EndHorizontal();



                        // Lists every connected client with customInt1 and customInt2 in the Frags
                        // and Defeats columns.
                        foreach (NetBenchClient c in this.reader.network.clients.Values)
                        {
                            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                            GUILayout.Space(48);

                            // For the local client, the name from quick settings is shown rather
                            // than the network name.
                            if (c.id == this.reader.network.myClientID)
                            {
                                GUILayout.Label(this.reader.quickSettings.playerName);
                            }
                            else
                            {
                                GUILayout.Label(c.clientName);
                            }
                            GUILayout.FlexibleSpace();
                            GUILayout.Label(c.customInt1.ToString(), GUILayout.Width(64));
                            GUILayout.Label(c.customInt2.ToString(), GUILayout.Width(64));

                            GUILayout.EndHorizontal();
                        }

                        GUILayout.EndVertical();
                    }
                    //custom Areas
                    Dictionary<int, List<OpPoint>> pointShardPair = new Dictionary<int, List<OpPoint>>();
                    // Groups op points by shard channel, keeping only points on the local team. A
                    // list is still created for shards with no own-team points, so later lookups
                    // can find an empty list.
                    foreach (OpPoint point in this.reader.netBenchWrapper.customOpPoints.Values)
                    {
                        List<OpPoint> opt = null;
                        pointShardPair.TryGetValue(point.pdu.shardChannel, out opt);

                        if (opt == null)
                        {
                            opt = new List<OpPoint>();
                            pointShardPair.Add(point.pdu.shardChannel, opt);
                        }

                        if (point.iff == this.reader.quickSettings.team)
                        {
                            opt.Add(point);
                        }
                    }
                    ;
                    // Draws one block per custom area. Each area's ID is matched against shard
                    // channels to find its op points, clients and spawners.
                    foreach (CustomAreaData area in this.reader.netBenchWrapper.customAreas.Values)
                    {
                        bool canDisplay = true;
                        // Hidden areas are skipped for non-admins.
                        if ((!this.reader.netBenchWrapper.admin) && area.hidden)
                        {
                            canDisplay = false;
                        }

                        if (canDisplay)
                        {
                            List<OpPoint> opt = null;
                            pointShardPair.TryGetValue(area.ID, out opt);

                            // An empty list is turned into null so that both "no entry" and "no
                            // own-team points" hide the OP Points section and allow the hot-drop
                            // Launch button.
                            if (opt != null)
                            {
                                if (opt.Count == 0)
                                {
                                    opt = null;
                                }
                            }

                            GUILayout.Space(8);

                            GUILayout.BeginVertical(GUI.skin.customStyles[0]);

                            GUILayout.BeginHorizontal();
                            // Hot-drop areas show a single Launch button, and only when the local
                            // team has no op points there. Otherwise launching goes through the
                            // per-point buttons below.
                            if (area.hotDrop)
                            {
                                GUILayout.Label(area.ID + " " + area.name, GUI.skin.customStyles[1]);
                                GUILayout.FlexibleSpace();
                                if (opt == null)
                                {
                                    if (GUILayout.Button("Launch"))
                                    {
                                        // Joins the area's room before LaunchMP. LaunchMP can
                                        // still refuse, leaving the client in the room without
                                        // launching.
                                        this.reader.netBenchWrapper.JoinRoom(area.ID);
                                        this.LaunchMP(area);
                                    }
                                }

                            }
                            else
                            {
                                GUILayout.Label(area.ID + " " + area.name, GUI.skin.customStyles[1]);
                                GUILayout.FlexibleSpace();
                                string timer = "00:00";
                                // pdu.life is truncated to whole seconds and split into minutes
                                // and seconds. For example, a life of 125.7 gives 125 seconds, so
                                // 2 minutes and 5 seconds, shown as "2:05".
                                int seconds = (int)(area.pdu.life);
                                int mins;
                                mins = (int)(area.pdu.life) / 60;
                                int secs2 = seconds - (mins * 60);
                                timer = mins + ":" + secs2.ToString("00");

                                if (!area.launched)
                                {
                                    GUILayout.Label("Deploying (" + timer + ")", GUI.skin.customStyles[1]);
                                }
                                else
                                {
                                    GUILayout.Label("Launched (" + timer + ")", GUI.skin.customStyles[1]);
                                }

                                // Without a local client the Join and Launch buttons are not
                                // drawn, but the timer and owner controls still are.
                                NetBenchClient lcon = this.reader.netBenchWrapper.localClient;
                                if (lcon != null)
                                {
                                    if (!area.launched)
                                    {
                                        // While the area is deploying, a client whose customInt3
                                        // differs from the area ID is offered Join. A client whose
                                        // customInt3 matches may launch only if it owns the area.
                                        if (lcon.customInt3 != area.ID)
                                        {
                                            if (GUILayout.Button("Join"))
                                            {
                                                this.reader.netBenchWrapper.JoinRoom(area.ID);
                                            }
                                        }
                                        else
                                        {
                                            if (area.pdu.owner == this.reader.network.myClientID)
                                            {
                                                if (GUILayout.Button("Launch"))
                                                {
                                                    this.LaunchMP(area);
                                                    // LaunchMP only sets PrepareLaunch when the variant
                                                    // check passes. The area is therefore marked
                                                    // launched and rebroadcast only for a launch that
                                                    // went ahead.
                                                    if (this.stage == MainUI.Stage.PrepareLaunch)
                                                    {
                                                        area.launched = true;
                                                        area.RepackageAndSend();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // After the area is launched, clients whose customInt3
                                        // matches the area ID can still launch into it.
                                        if (lcon.customInt3 == area.ID)
                                        {
                                            if (GUILayout.Button("Launch"))
                                            {
                                                this.LaunchMP(area);
                                            }
                                        }
                                    }
                                }
                                // The owner of a non-hot-drop area gets an X button that removes
                                // the area through the wrapper.
                                if (area.pdu.owner == this.reader.network.myClientID)
                                {
                                    if (GUILayout.Button("X"))
                                    {
                                        this.reader.netBenchWrapper.RemoveCustomArea(area);
                                    }
                                }
                            }
                            // Admin visibility toggle: "oo" hides a visible area and "--" shows a
                            // hidden one. Either way the change is rebroadcast with
                            // RepackageAndSend.
                            if (this.reader.netBenchWrapper.admin)
                            {
                                if (!area.hidden)
                                {
                                    if (GUILayout.Button("oo"))
                                    {
                                        area.hidden = true;
                                        area.RepackageAndSend();
                                    }
                                }
                                else
                                {
                                    if (GUILayout.Button("--"))
                                    {
                                        area.hidden = false;
                                        area.RepackageAndSend();
                                    }
                                }
                            }
                            GUILayout.EndHorizontal();
                            if (opt != null)
                            {
                                GUILayout.Space(8);
                                GUILayout.Label("OP Points:");

                                // Only own-team points are in the list, so each row uses the local
                                // team's IFF entry.
                                foreach (OpPoint point in opt)
                                {
                                    IFF iff = IFF.teams[point.iff];

                                    GUILayout.BeginHorizontal();

                                    if (point.iff == this.reader.quickSettings.team)
                                    {
                                        GUILayout.Space(48);
                                        GUILayout.Label(iff.demonym + " " + point.name, GUI.skin.customStyles[1]);
                                        GUILayout.FlexibleSpace();
                                        if (GUILayout.Button("Launch"))
                                        {
                                            // The chosen point is stored on the wrapper before
                                            // joining and launching, so the launch can start from
                                            // that point.
                                            this.reader.netBenchWrapper.selectedStartOpPoint = point;
                                            this.reader.netBenchWrapper.JoinRoom(area.ID);
                                            this.LaunchMP(area);
                                        }
                                    }
                                    GUILayout.EndHorizontal();
                                }
                                GUILayout.Space(18);
                            }
                            foreach (NetBenchClient c in this.reader.network.clients.Values)
                            {
                                // A client is listed under an area if it is on the area's shard. A
                                // client on shard 0 is also listed if its customInt3 equals the
                                // area ID.
                                if (c.shardChannel == area.ID || ((c.shardChannel == 0) && (c.customInt3 == area.ID)))
                                {
                                    GUILayout.BeginHorizontal();
                                    GUILayout.Space(48);

                                    if (c.id == this.reader.network.myClientID)
                                    {
                                        GUILayout.Label(this.reader.quickSettings.playerName);
                                    }
                                    else
                                    {
                                        GUILayout.Label(c.clientName);
                                    }

                                    GUILayout.EndHorizontal();
                                }
                            }


                            // Lists each mech spawner on this area's shard with its team demonym
                            // and chassis.
                            foreach (CustomAreaMechSpawner sp in this.reader.netBenchWrapper.customAMekSpawn.Values)
                            {
                                if (sp.pdu.shardChannel == area.ID)
                                {

                                    IFF iff = IFF.teams[sp.iff];

                                    GUILayout.BeginHorizontal();
                                    GUILayout.Space(48);
                                    GUILayout.Label(iff.demonym + " " + sp.chassis.ToString(), GUI.skin.customStyles[1]);
                                    GUILayout.EndHorizontal();
                                }
                            }



                            GUILayout.EndVertical();
                        }
                    }

                    if (this.reader.netBenchWrapper.admin)
                    {
                        // Admin section that lists every persistent data unit by kind, each with a
                        // removal button.
                        int pdus = this.reader.network.persistentData.Count;
                        GUILayout.Label(pdus.ToString() + " PDUs in server", GUI.skin.customStyles[1]);
                        GUILayout.BeginVertical(GUI.skin.customStyles[0]);


                        // Starts with every persistent data unit. Each known category below
                        // removes its own entries, so whatever is left at the end is shown as
                        // unclassified.
                        List<NetBenchPersistentData> pdu_left = new List<NetBenchPersistentData>();

                        foreach (NetBenchPersistentData pdu in this.reader.netBenchWrapper.netBench.persistentData.Values)
                        {
                            pdu_left.Add(pdu);
                        }

                        foreach (CustomAreaMechSpawner spawn in this.reader.netBenchWrapper.customAMekSpawn.Values)
                        {
                            GUILayout.BeginHorizontal();
                            pdu_left.Remove(spawn.pdu);
                            // A deployedBy of -1 is shown as plain text. Any other value becomes a
                            // button that calls TakeOverByID(-1).
                            if (spawn.deployedBy == -1)
                            {
                                GUILayout.Label(" " + spawn.pdu.id.ToString() + " " + spawn.variantName, GUI.skin.customStyles[1]);
                            }
                            else
                            {
                                if (GUILayout.Button(spawn.deployedBy.ToString()))
                                {
                                    spawn.TakeOverByID(-1);
                                }
                                GUILayout.Label(" " + spawn.pdu.id.ToString() + " " + spawn.variantName, GUI.skin.customStyles[1]);
                            }
                            GUILayout.FlexibleSpace();
                            if (GUILayout.Button("X"))
                            {
                                // Removal serialises the PDU id into a PersistentDataRemove packet
                                // from the local client and sends it reliably. The same packet
                                // shape is used for every X button in this section.
                                byte[] data = this.reader.network.SerializeData(spawn.pdu.id).ToArray();
                                NetBenchPacket removePDU = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = data, from = this.reader.network.myClientID };
                                this.reader.network.SendReliableFile(removePDU, 1);
                            }

                            GUILayout.EndHorizontal();
                        }

                        if (this.reader.netBenchWrapper.customOpPoints.Count > 0)
                        {
                            GUILayout.Space(10);
                        }

                        foreach (OpPoint ot in this.reader.netBenchWrapper.customOpPoints.Values)
                        {
                            GUILayout.BeginHorizontal();
                            pdu_left.Remove(ot.pdu);

                            // An op point with iff -1 or lower is labelled Neutral. Otherwise the
                            // team title is looked up, and any exception from the lookup, such as
                            // an index outside the teams table, gives "NULL".
                            string opttxt = "Neutral";

                            if (ot.iff > -1)
                            {
                                try
                                {
                                    opttxt = IFF.teams[ot.iff].title;
                                }
                                catch
                                {
                                    opttxt = "NULL";
                                }
                            }
                            opttxt = opttxt + " " + ot.pdu.shardChannel;

                            // When the point has a deployer, this first X resets the team to its
                            // original value and deployProgress to 1, then calls TakeOverByID(-1).
                            // The second X at the row end deletes the PDU.
                            if (ot.deployedBy > -1)
                            {
                                if (GUILayout.Button("X"))
                                {
                                    ot.iff = ot.iffOriginal;
                                    ot.deployProgress = 1;
                                    ot.TakeOverByID(-1);
                                }
                            }

                            // A point still on its original team gets a plain label. A captured
                            // point instead gets a button showing deployedBy that restores the
                            // original team and forces a network update.
                            if (ot.iff == ot.iffOriginal)
                            {
                                GUILayout.Label(ot.pdu.id.ToString() + " (" + ot.deployedBy + ") " + opttxt + " " + ot.name, GUI.skin.customStyles[1]);


                            }
                            else
                            {
                                if (GUILayout.Button(ot.deployedBy.ToString()))
                                {
                                    ot.iff = ot.iffOriginal;
                                    ot.deployProgress = 1;
                                    ot.ForceNetUpdate();
                                }
                                GUILayout.Label(" " + ot.pdu.id.ToString() + " " + opttxt + " " + ot.name, GUI.skin.customStyles[1]);

                            }


                            GUILayout.FlexibleSpace();

                            if (GUILayout.Button("X"))
                            {
                                byte[] data = this.reader.network.SerializeData(ot.pdu.id).ToArray();
                                NetBenchPacket removePDU = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = data, from = this.reader.network.myClientID };
                                this.reader.network.SendReliableFile(removePDU, 1);
                            }

                            GUILayout.EndHorizontal();
                        }

                        if (this.reader.netBenchWrapper.netZNodes.Count > 0)
                        {
                            GUILayout.Space(10);
                        }

                        // netZNodes maps a shard number to z-node states keyed by string. Each
                        // state's PDU is listed under its shard, with a per-shard Clear all
                        // button.
                        foreach (KeyValuePair<int, Dictionary<string, NetworkedZNodeState>> shardreg in this.reader.netBenchWrapper.netZNodes)
                        {
                            foreach (KeyValuePair<string, NetworkedZNodeState> pdu in shardreg.Value)
                            {
                                GUILayout.BeginHorizontal();
                                pdu_left.Remove(pdu.Value.pdu);
                                GUILayout.Label(pdu.Value.pdu.id.ToString() + " (shard " + shardreg.Key + "/" + pdu.Key + ") " + pdu.Value.pdu.id.ToString(), GUI.skin.customStyles[1]);

                                GUILayout.FlexibleSpace();

                                // Per-node removal and Clear all are hidden while flushingPDUS is
                                // set. During that time a "Restoring..." button with no action is
                                // drawn instead.
                                if (!this.reader.netBenchWrapper.flushingPDUS)
                                {
                                    if (GUILayout.Button("X"))
                                    {
                                        byte[] data = this.reader.network.SerializeData(pdu.Value.pdu.id).ToArray();
                                        NetBenchPacket removePDU = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = data, from = this.reader.network.myClientID };
                                        this.reader.network.SendReliableFile(removePDU, 1);
                                    }
                                }

                                GUILayout.EndHorizontal();
                            }

                            if (shardreg.Value.Count > 0)
                            {
                                GUILayout.BeginHorizontal();
                                GUILayout.FlexibleSpace();

                                if (!this.reader.netBenchWrapper.flushingPDUS)
                                {
                                    if (GUILayout.Button("Clear all"))
                                    {
                                        // Every node PDU of the shard is marked first, then one
                                        // CleanupRutine_Process call handles the whole batch.
                                        foreach (KeyValuePair<string, NetworkedZNodeState> pdu in shardreg.Value)
                                        {
                                            this.reader.netBenchWrapper.MarkForDeletion(pdu.Value.pdu);
                                        }
                                        this.reader.netBenchWrapper.CleanupRutine_Process();
                                    }
                                }
                                else
                                {
                                    GUILayout.Button("Restoring...");
                                }

                                GUILayout.EndHorizontal();
                                GUILayout.Space(12);
                            }
                        }

                        if (this.reader.netBenchWrapper.customAreas.Count > 0)
                        {
                            GUILayout.Space(10);
                        }

                        // Custom area PDUs are labelled with shard channel, area ID and name. X
                        // removes them through RemoveCustomArea rather than a raw packet.
                        foreach (KeyValuePair<int, CustomAreaData> pdu in this.reader.netBenchWrapper.customAreas)
                        {
                            GUILayout.BeginHorizontal();
                            pdu_left.Remove(pdu.Value.pdu);
                            GUILayout.Label(pdu.Value.pdu.id.ToString() + " (" + pdu.Value.pdu.shardChannel.ToString() + "/" + pdu.Value.ID.ToString() + "/" + pdu.Value.name + ")", GUI.skin.customStyles[1]);

                            GUILayout.FlexibleSpace();

                            if (GUILayout.Button("X"))
                            {
                                this.reader.netBenchWrapper.RemoveCustomArea(pdu.Value);
                            }

                            GUILayout.EndHorizontal();
                        }

                        if (pdu_left.Count > 0)
                        {
                            GUILayout.Space(10);
                        }

                        foreach (NetBenchPersistentData pdu in pdu_left)
                        {
                            GUILayout.BeginHorizontal();
                            // For unclassified PDUs, data0 is deserialised only to show the
                            // runtime type of its header object.
                            object header = this.reader.netBenchWrapper.netBench.DeserializeData(pdu.data0);
                            GUILayout.Label(pdu.shardChannel.ToString() + "/pdu? " + header.GetType().ToString() + " " + pdu.id.ToString(), GUI.skin.customStyles[1]);
                            GUILayout.FlexibleSpace();

                            if (GUILayout.Button("X"))
                            {
                                byte[] data = this.reader.network.SerializeData(pdu.id).ToArray();
                                NetBenchPacket removePDU = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = data, from = this.reader.network.myClientID };
                                this.reader.network.SendReliableFile(removePDU, 1);
                            }

                            GUILayout.EndHorizontal();
                        }




                        GUILayout.EndVertical();
                    }
                    GUILayout.EndScrollView();

                    GUILayout.FlexibleSpace();
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                    GUILayout.EndArea();
                }
            }
        }
    }

    /// <summary>
    /// Concatenates the byte arrays in list order; for example, {1,2} and {3} give {1,2,3}. A null
    /// list returns null, and an empty list returns an empty array. Bytes are boxed into an
    /// ArrayList and then copied into a byte array of the final count.
    /// </summary>
    public static byte[] JoinArray(List<byte[]> arrays)
    {
        if (arrays != null)
        {
            ArrayList b = new ArrayList();
            foreach (byte[] ac in arrays)
            {
                foreach (byte by in ac)
                {
                    b.Add(by);
                }
            }
            byte[] c = new byte[b.Count];
            b.CopyTo(c, 0);
            return c;
        }
        return null;
    }

    /// <summary>
    /// Checks every Mechlab variant against the server's freetonnage and freecriticals flags. If
    /// all pass, it stores the area's world codename, the area and the map setting on the reader,
    /// saves settings and sets the stage to PrepareLaunch. Otherwise it shows an error box.
    /// </summary>
    public void LaunchMP(CustomAreaData area)
    {
        if (Main.lastMechlabVariant != null)
        {
            bool freeTonnage;
            bool freeCriticals;
            // A flag missing from serverFlags leaves its out value false, so both checks stay in
            // force.
            this.reader.network.serverFlags.TryGetValue("freetonnage", out freeTonnage);
            this.reader.network.serverFlags.TryGetValue("freecriticals", out freeCriticals);
            bool criticalsOk = true;
            bool weightOk = true;
            var variantSelection = Main.variantSelection;
            // The break test runs before each variant's check, so the flags hold the result of the
            // first failing variant, or true if none fail. Each check reduces to flag set or
            // variant valid; for example, availWeight -2 without freetonnage fails the weight
            // check.
            foreach (Variant variant in variantSelection)
            {
                if (!weightOk || !criticalsOk)
                {
                    break;
                }
                criticalsOk = ((!variant.irregularCriticals && !freeCriticals) || freeCriticals);
                weightOk = ((variant.availWeight >= 0f && !freeTonnage) || freeTonnage);
            }
            if (weightOk && criticalsOk)
            {
                // area.basedOnWorldID is mapped to a world codename, and cMap is cleared.
                this.reader.cWorld = MainUI.AreaIDtoCodename(area.basedOnWorldID);
                this.reader.cMap = null;
                this.reader.quickSettings.map = this.reader.cWorld;
                this.reader.cCustomArea = area;
                this.reader.SaveSettings();
                this.stage = MainUI.Stage.PrepareLaunch;
                return;
            }
            else
            {
                // The error box is built on a new Image rect under this object. Its text gets one
                // line for each failed check.
                MessageBox messageBox = MainUI.CreateImageRect(base.transform).gameObject.AddComponent<MessageBox>();
                messageBox.messageText = "Selected 'Mech errors:";
                if (!weightOk)
                {
                    messageBox.messageText += "\nSome of your 'Mechs are overweight.";
                }
                if (!criticalsOk)
                {
                    messageBox.messageText += "\nSome of your 'Mechs have irregular item placement.";
                    return;
                }
            }
        }
        else
        {
            // Launching needs a variant last shown in the Mechlab.
            MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
        }
    }

    /// <summary>
    /// Display name for an area ID from 0 to 6. Any other ID returns "Unknown".
    /// </summary>
    public static string AreaName(int id)
    {
        switch (id)
        {
            case 0:
                return "Aboard dropship";
            case 1:
                return "Desert Bay";
            case 2:
                return "Western Peninsula";
            case 3:
                return "Durgan Plains";
            case 4:
                return "Highlands";
            case 5:
                return "Jaguar HQ";
            case 6:
                return "Damocles training area";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// World codename for area IDs 1 to 6; for example, 5 gives "c4b". ID 0 and any unlisted ID
    /// return an empty string.
    /// </summary>
    public static string AreaIDtoCodename(int id)
    {
        switch (id)
        {
            case 1:
                return "c1";
            case 2:
                return "c2";
            case 3:
                return "c3";
            case 4:
                return "c4";
            case 5:
                return "c4b";
            case 6:
                return "t1";
            default:
                return "";
        }
    }


    /// <summary>
    /// Sizes the image's rect to the pixel size of its sprite's rect. A null image is ignored.
    /// </summary>
    public static void SetRectSizeToSprite(Image i)
    {
        if (i != null)
        {
            SetRectSize(i.rectTransform, i.sprite.rect.width, i.sprite.rect.height);
        }
    }

    /// <summary>
    /// Sets both axes with SetSizeWithCurrentAnchors, so the size is applied relative to the
    /// current anchors and pivot. A null transform is ignored.
    /// </summary>
    public static void SetRectSize(RectTransform t, float x, float y)
    {
        if (t != null)
        {
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
        }
    }

    /// <summary>
    /// Sizes a rect to its texture times mult. An Image's mainTexture is tried first, then a
    /// RawImage's texture, and otherwise the rect's current size is kept. For example, a 256 by 128
    /// texture with mult 0.5 gives 128 by 64.
    /// </summary>
    public static void SetRectSizeFull(RectTransform t, float mult = 1f)
    {
        if (t != null)
        {
            float texWid = t.rect.width;
            float texHei = t.rect.height;

            Image img = t.gameObject.GetComponent<Image>();
            
            if (img != null)
            {
                texWid = img.mainTexture.width;
                texHei = img.mainTexture.height;
            }
            else
            {
                RawImage iimg = t.gameObject.GetComponent<RawImage>();
                if (iimg != null)
                {
                    texWid = iimg.texture.width;
                    texHei = iimg.texture.height;
                }
            }

            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, texWid * mult);
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texHei * mult);
        }
    }


    /// <summary>
    /// Creates an empty RectTransform object. SetParent keeps world position here, so the local
    /// position, rotation and scale are reset afterwards to sit at the parent's origin.
    /// </summary>
    public static RectTransform CreateEmptyRect(Transform parent = null)
    {
        GameObject g = new GameObject("Rect", new System.Type[] { typeof(RectTransform) });
        if (parent != null)
        {
            g.transform.SetParent(parent);
            g.transform.localPosition = Vector3.zero;
            g.transform.localRotation = Quaternion.identity;
            g.transform.localScale = Vector3.one;
        }

        return g.transform as RectTransform;
    }

    /// <summary>
    /// Creates a rect object with an Image component. Parenting passes false so the local transform
    /// values are kept as created.
    /// </summary>
    public static Image CreateImageRect(Transform parent = null)
    {
        GameObject g = new GameObject("Rect", new System.Type[] { typeof(RectTransform) });
        Image i = g.AddComponent<Image>();
        if (parent != null)
        {
            g.transform.SetParent(parent, false);
        }

        return i;
    }

    /// <summary>
    /// Same as CreateImageRect but with a RawImage component.
    /// </summary>
    public static RawImage CreateRawImageRect(Transform parent = null)
    {
        GameObject g = new GameObject("Rect", new System.Type[] { typeof(RectTransform) });
        RawImage i = g.AddComponent<RawImage>();
        if (parent != null)
        {
            g.transform.SetParent(parent, false);
        }

        return i;
    }

    /// <summary>
    /// Builds a Text from the font's typeface, height and colour, adding a black Shadow when the
    /// font asks for one. The placeholder "Test" is set before sizing, so the rect gets the
    /// preferred size of that text until the caller changes it and resizes.
    /// </summary>
    public static Text CreateTextRect(ZFont font, Transform parent = null)
    {
        Text t = null;
        GameObject g = new GameObject("Text", new System.Type[] { typeof(RectTransform) });

        t = g.AddComponent<Text>();
        t.font = font.typeFace;
        t.text = "Test";
        t.fontSize = font.height;
        t.color = font.color;

        if (font.shadow)
        {
            Shadow s = g.AddComponent<Shadow>();
            s.effectColor = Color.black;
        }

        // Overflow keeps the text on one line instead of wrapping at the rect width.
        t.horizontalOverflow = HorizontalWrapMode.Overflow;

        if (parent != null)
        {
            g.transform.SetParent(parent, false);
        }

        SetRectSize(g.transform as RectTransform, t.preferredWidth, t.preferredHeight);

        return t;
    }

    /// <summary>
    /// Builds an InputField whose text component is a child made by CreateTextRect. That child is
    /// stretched to fill the field with zero offsets and left-middle alignment.
    /// </summary>
    public static InputField CreateInputField(ZFont font, Transform parent = null)
    {
        InputField f = null;
        GameObject g = new GameObject("InputField", new System.Type[] { typeof(RectTransform) });

        f = g.AddComponent<InputField>();

        f.textComponent = CreateTextRect(font, g.transform);
        // Rich text is turned off on the text component so typed tags are shown as plain
        // characters.
        f.textComponent.supportRichText = false;
        f.text = "";

        f.textComponent.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
        f.textComponent.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
        f.textComponent.alignment = TextAnchor.MiddleLeft;
        f.textComponent.rectTransform.offsetMin = new Vector2();
        f.textComponent.rectTransform.offsetMax = new Vector2();



        // This Shadow goes on the input field object itself. CreateTextRect has already given the
        // text child its own Shadow for the same font setting.
        if (font.shadow)
        {
            Shadow s = g.AddComponent<Shadow>();
            s.effectColor = Color.black;
        }

        f.textComponent.horizontalOverflow = HorizontalWrapMode.Overflow;

        if (parent != null)
        {
            g.transform.SetParent(parent, false);
        }

        // The field is sized from the InputField's preferred width and height after its text has
        // been set to empty.
        float wid = f.preferredWidth;
        float hei = f.preferredHeight;

        SetRectSize(g.transform as RectTransform, wid, hei);

        return f;
    }

    public partial class Reticle
    {
        public Image main;
        public Mech owner;
        
        private Mode _mode;
        /// <summary>
        /// Setting the mode swaps the reticle image to the matching sprite from the MainUI
        /// singleton, which must exist when a new mode is set. Setting the current mode again does
        /// nothing to the sprite. A mode with no case keeps the old sprite, although _mode is still
        /// updated.
        /// </summary>
        public Mode mode
        {
            get
            {
                return this._mode;
            }
            set
            {
                if (value != this._mode)
                {
                    Sprite spriteToSet = null;

                    switch (value)
                    {
                        case Mode.Blue:
                            spriteToSet = MainUI.mainUI.sprite_HUD_reticleBlue;
                            break;
                        case Mode.Green:
                            spriteToSet = MainUI.mainUI.sprite_HUD_reticleGreen;
                            break;
                        case Mode.Yellow:
                            spriteToSet = MainUI.mainUI.sprite_HUD_reticleYellow;
                            break;
                        case Mode.Red:
                            spriteToSet = MainUI.mainUI.sprite_HUD_reticleRed;
                            break;
                        default:
                            break;
                    }

                    if (spriteToSet != null)
                    {
                        this.main.sprite = spriteToSet;
                    }
                }
                
                this._mode = value;
            }
        }

        internal Vector2 savedMousePosition;
    }


}
