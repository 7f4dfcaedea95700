/*
 * Turns the packets that the networking layer collects into game state, and sends this client's
 * own state back out. Update runs once per frame while networked and not loading. It first keeps
 * the client's shard in step with the loaded world, then goes through netBench.dataPackets.
 * Session messages (authentication, shard changes, persistent-data allocation, patch and removal,
 * quits, disconnects) are handled directly. Other packets are decoded as a DataType plus sub-ID
 * sub-packet and applied to a remote mech. Server-held objects (custom areas, mech spawners, op
 * points, node states) are mirrored from netBench.persistentData into lazily created dictionaries
 * that other code reads. FixedUpdate periodically asks peers to resend missing mechs, the Release
 * methods hand local deployments to other players before a disconnect, and ConsoleCommands
 * composes areas and submits them.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Security.Cryptography;
using System.Net;
using Random = UnityEngine.Random;
using UnityEngine.UI;

/// <summary>
/// Other code reaches this component as Main.reader.netBenchWrapper, and ConsoleCommands itself
/// looks up areas through that path. Most of its state lives in the lazily created dictionaries
/// below. Their getters never return null, so callers can index them before any packet has arrived.
/// </summary>
public class NetWrapper : MonoBehaviour
{
    public static NetWrapper.WeldatraURI uriData;
    /// <summary>
    /// A forwarded packet's first four bytes are cast straight to this enum, so each member's
    /// numeric position is part of the wire format. Inserting, removing or reordering members
    /// changes which handler runs when peers disagree on the order. Vectors is 0 and NagPlayer is
    /// the last value.
    /// </summary>
    public enum DataType
    {
        Vectors,
        CharProfileFinish,
        ShutDown,
        PowerUp,
        MASCon,
        MASCoff,
        VariantData,
        CompileVariant,
        CompileVariantBot,
        DamageData,
        KnockData,
        FallenF,
        FallenB,
        GetUp,
        Destroyed,
        VariantArmor,
        VariantDamage,
        VariantInternalDamage,
        FireWeapG,
        FireMode,
        WeapSelect,
        IFF,
        CriticalHitInfo,
        ConstantThrottleOn,
        ConstantThrottleOff,
        ConstantThrottleSpeed,
        TargetChange,
        FlushCoolant,
        LeftNeed,
        RightNeed,
        LeftUnNeed,
        RightUnNeed,
        ForwardNeed,
        BackwardNeed,
        ForwardUnNeed,
        BackwardUnNeed,
        ClearMech,
        JumpNeed,
        JumpUnNeed,
        LimbLoss,
        ChatAll,
        ChatTeam,
        Speed,
        InfHeatData,
        ChangedAmmo,
        WeapLock,
        WeapUnlock,
        NagForBot,
        NagPlayer
    }
    /// <summary>
    /// Inside Vectors and VariantData payloads, each field is preceded by one of these tags,
    /// written as an Int32. A tag with no case in the readers (None or Speeds, for example) reads
    /// no value bytes. The next four bytes are then taken as the following tag, so sender and
    /// reader must agree on which tags carry which values.
    /// </summary>
    public enum CompactDataType
    {
        None,
        Speeds,
        Rotation,
        AimPoint,
        VerticalSpeed,
        PositionX,
        PositionY,
        PositionZ,
        Heat,
        TorsoTwist,
        VariantHeader,
        Critical,
        TurnSpeedStick
    }
    /// <summary>
    /// Holds connection and identity settings as strings, except the team. The only instance is
    /// kept in the static uriData.
    /// </summary>
    public class WeldatraURI
    {
        public string server;
        public string port;
        public string areaID;
        public string discordID;
        public string name;
        public IFF team;
    }
    //DATA
    public static CustomAreaData newAreaData;
    public Dictionary<int, CustomAreaData> _customAreas;
    /// <summary>
    /// Areas are keyed by CustomAreaData.ID, not by their persistent-data id. PersistentDataRemove
    /// therefore searches the values by pdu.id, while areadel and the patch handler index directly
    /// by area ID. Add goes through UI_CustomAreaAdd so the area list UI refreshes with it.
    /// </summary>
    public Dictionary<int, CustomAreaData> customAreas
    {
        get
        {
            if (_customAreas == null)
            {
                _customAreas = new Dictionary<int, CustomAreaData>();
            }
            return _customAreas;
        }
    }
    public Dictionary<int, CustomAreaMechSpawner> _customAMekSpawn;
    /// <summary>
    /// Spawners are keyed by their persistent-data id. CompileVariantBot looks a spawner up with
    /// the packet's sub-ID, so a remote bot's sub-ID has to equal its spawner's pdu id for the new
    /// mech to be linked to it.
    /// </summary>
    public Dictionary<int, CustomAreaMechSpawner> customAMekSpawn
    {
        get
        {
            if (_customAMekSpawn == null)
            {
                _customAMekSpawn = new Dictionary<int, CustomAreaMechSpawner>();
            }
            return _customAMekSpawn;
        }
    }
    public Dictionary<int, OpPoint> _customOpPoints;
    /// <summary>
    /// Op points are keyed by their persistent-data id. The ownership-change packets (DonatePDU and
    /// the others) look up the same id in both this dictionary and customAMekSpawn, and redeploy
    /// whichever entry matches.
    /// </summary>
    public Dictionary<int, OpPoint> customOpPoints
    {
        get
        {
            if (_customOpPoints == null)
            {
                _customOpPoints = new Dictionary<int, OpPoint>();
            }
            return _customOpPoints;
        }
    }
    //IFF NODES
    Dictionary<int, Dictionary<string, NetworkedZNodeState>> _netZNodes;
    /// <summary>
    /// Two levels: shard channel, then node name, then the networked state of that node. A node
    /// name can appear once per shard. The registration handler asks the server to remove a second
    /// persistent entry with the same name in the same shard.
    /// </summary>
    public Dictionary<int, Dictionary<string, NetworkedZNodeState>> netZNodes
    {
        get
        {
            if (_netZNodes == null)
            {
                _netZNodes = new Dictionary<int, Dictionary<string, NetworkedZNodeState>>();
            }
            return _netZNodes;
        }
    }    
    /// <summary>
    /// Get-or-create: a shard with no entry gets a new empty dictionary that is stored before it is
    /// returned. The result is never null, and every shard that is asked about stays in netZNodes
    /// until RemoveAllOnlineObjects clears it.
    /// </summary>
    public Dictionary<string, NetworkedZNodeState> NetZNodeList(int shard)
    {
        Dictionary<string, NetworkedZNodeState> list = null;
        if(!netZNodes.TryGetValue(shard, out list))
        {
            list = new Dictionary<string, NetworkedZNodeState>();
            netZNodes.Add(shard, list);
        }
        return list;
    }
    //Prepare IFF Nodes
    private void NetZnodeStateQue_Process()
    {
        // In minimal mode the queue is left as it is rather than drained.
        if (Main.minimal) return;
        NetworkedZNodeState state = null;
        string key = null;
        // Takes whichever key enumeration yields first and stops. Dictionary enumeration order is
        // not specified, so queued nodes are not promised to go out in the order they were queued.
        foreach (KeyValuePair<string, NetworkedZNodeState> pair in netZnodeQue)
        {
            key = pair.Key;
            break;
        }
        if (key != null)
        {
            state = netZnodeQue[key];
            NetworkedZNodeState myFlagData = null;
            // Looks only in the shard this client is currently in. A node stored under another
            // shard counts as unknown here and leads to a new allocation request.
            NetZNodeList(netBench.myShardChannel).TryGetValue(key, out myFlagData);
            if (myFlagData == null)
            {
                // The allocation carries the queued state serialized into data0 under the current
                // shard. When the server confirms it, the AllocationConfirm handler registers it
                // in netZNodes.
                NetBenchPersistentData dat = new NetBenchPersistentData();
                dat.shardChannel = netBench.myShardChannel;
                dat.data0 = netBench.SerializeData(netZnodeQue[key]).ToArray();
                NetBenchPacket nbp = new NetBenchPacket();
                nbp.msgType = NetBenchPacket.MessageType.AllocationRequest;
                nbp.data1 = Main.reader.network.SerializeData(dat).ToArray();
                nbp.from = Main.reader.network.myClientID;
                Main.reader.netBenchWrapper.netBench.SendReliableFile(nbp);
            }else
            {
                // The stored local copy gets the new life before it is serialized. The local view
                // therefore changes at once, and the patch carries the whole stored object, not
                // the queued one.
                myFlagData.life = state.life;
                List<byte[]> l = new List<byte[]>();
                // Patch layout: Int32 persistent-data id, Int32 zero, then the serialized state.
                // The PersistentDataPatch handler in Update reads the id back from offset 0.
                l.Add(BitConverter.GetBytes(myFlagData.pdu.id));
                l.Add(BitConverter.GetBytes(0));
                l.Add(Main.reader.network.SerializeData(myFlagData).ToArray());
                byte[] newData = MainUI.JoinArray(l);
                NetBenchPacket nbp = new NetBenchPacket();
                nbp.msgType = NetBenchPacket.MessageType.PersistentDataPatch;
                nbp.data1 = newData;
                nbp.from = Main.reader.network.myClientID;
                Main.reader.network.SendReliableFile(nbp);
                // The world animation's health is updated locally right away, without waiting for
                // the patch to come back from the server.
                if (Main.reader.world != null && Main.reader.world.worldAnimation != null)
                {
                    AnimDef extAnim = null;
                    Main.reader.world.worldAnimation.TryGetValue(key, out extAnim);
                    if (extAnim != null)
                    {
                        extAnim.SetHealthProcess(state.life, false);
                    }
                }
            }
            netZnodeQue.Remove(key);
        }
    }
    public Dictionary<string, NetworkedZNodeState> _netZnodeQue;
    /// <summary>
    /// IFF Nodes SEde states that await convergence on update thread.
    /// </summary>
    public Dictionary<string, NetworkedZNodeState> netZnodeQue
    {
        get
        {
            if(_netZnodeQue == null)
            {
                _netZnodeQue = new Dictionary<string, NetworkedZNodeState>();
            }
            return _netZnodeQue;
        }
    }
    //INCOMING MECH VARIANTS
    Dictionary<int, Dictionary<int, Variant>> _incomingVariants;
    /// <summary>
    /// Client id, then sub-ID, then a mech variant being assembled from packets. A VariantHeader
    /// creates the entry. VariantArmor, VariantDamage, VariantInternalDamage and Critical packets
    /// fill it in, and CompileVariant turns it into a mech and removes it. A client's entries are
    /// also dropped when it leaves this shard or quits.
    /// </summary>
    public Dictionary<int, Dictionary<int, Variant>> incomingVariants
    {
        get
        {
            if (_incomingVariants == null)
            {
                _incomingVariants = new Dictionary<int, Dictionary<int, Variant>>();
            }
            return _incomingVariants;
        }
    }
    //METHODS
	public static string GetIP(string url)
	{
		try
		{
			var result = Dns.GetHostEntry(url);
			if (result.AddressList.Length > 0)
			{
				return result.AddressList[0].ToString();
			}
		}
		catch
		{
			Debug.LogError("Could not get IP for URL " + url);
		}
		return url;
	}
    /// <summary>
    /// CompileVariant packets that arrive while a world is loading are parked here. Update appends
    /// them to the end of dataPackets on a later frame, so they are handled again.
    /// </summary>
    private List<NetBenchPacket> holdOutPackets = new List<NetBenchPacket>();
    /// <summary>
    /// Seconds of networked, non-loading time. Shard syncing waits until this passes one second. It
    /// is reset to 0 whenever networking stops or a world is loading.
    /// </summary>
    float startTimer;
    /// <summary>
    /// Set when the server answers a login with GRarrayConvert and cleared by ProperDisconnect.
    /// NetAdminLogin sends nothing while this is true.
    /// </summary>
    public bool admin;
    /// <summary>
    /// Cache behind localClient; that getter clears it when the session is not networked.
    /// </summary>
    private NetBenchClient _localClient;
    private void Start()
	{
    }
    /// <summary>
    /// Order matters within a frame. Shard sync runs first, then held packets are re-queued, then
    /// every packet in dataPackets is dispatched, then the list is cleared, and last one queued
    /// node-state change is sent. Nothing happens while Main.loadingWorld is true, so packets stay
    /// in dataPackets until loading ends.
    /// </summary>
    private void Update()
    {
        if (networked && !Main.loadingWorld)
        {
            if (startTimer > 1f)
            {
                if (netBench.fullAuthLocal)
                {
                    // Compares the shard with the loaded world every frame. UpdateSceneShard sets
                    // myShardChannel to Main.worldID, so a world change sends SetShard once rather
                    // than every frame.
                    if (netBench.myShardChannel != Main.worldID)
                    {
                        UpdateSceneShard();
                    }
                }
            }
            else
            {
                startTimer += Time.deltaTime;
            }

            // Held packets are appended before the loop starts. Adding to a LinkedList while it is
            // being enumerated throws, so anything to retry has to go to holdOutPackets, never
            // back into dataPackets during the loop.
            if (holdOutPackets.Count > 0)
            {
                foreach (NetBenchPacket nbP in holdOutPackets)
                {
                    netBench.dataPackets.AddLast(nbP);
                }
                holdOutPackets.Clear();
            }

            foreach (NetBenchPacket package in netBench.dataPackets)
            {
                // Until the server assigns an ID (-1 means none yet), packets are not dispatched.
                // Only ConnTerminated is acted on, further down.
                if (netBench.myClientID != -1)
                {
                    // Only the cases that set this flag (the listed pass-through types and the
                    // default) have their data1 decoded as a DataType sub-packet after the switch.
                    bool forwardIt = false;
                    switch (package.msgType)
                    {
                        case NetBenchPacket.MessageType.IDget:
                            // Replies to the ID assignment with this build's Application.version,
                            // encoded as ASCII.
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.GiveGameVersion, data1 = System.Text.Encoding.ASCII.GetBytes(Application.version), from = netBench.myClientID });
                            break;
                        // A client still on the joining screen is moved to the lobby. The player
                        // name and the three custom stats are then broadcast, using the default
                        // destination -2.
                        case NetBenchPacket.MessageType.FullAuth:
                            if (ui != null)
                            {
                                if (ui.stage == MainUI.Stage.MultiplayerJoining)
                                {
                                    ui.stage = MainUI.Stage.MultiplayerLobby_Goto;
                                    MPScreen.CreateLobbyUI();
                                }
                            }
                            SendPlayerName();
                            UpdateStats();
                            break;
                        // Sends name, stats and current shard only to the new client. The shard
                        // goes as SetShardUnidirectional so that the receiver does not answer with
                        // its own shard.
                        case NetBenchPacket.MessageType.NewClient:
                            SendPlayerName(package.from);
                            UpdateStats(package.from);
                            UpdateSceneShard(-2, true);
                            break;
                        case NetBenchPacket.MessageType.SetShard:
                        case NetBenchPacket.MessageType.SetShardUnidirectional:
                            NetBenchClient incomingClient = null;
                            // Records whether any mech here is already controlled by the sender's
                            // client object. The match is by reference on myClientData.
                            netBench.clients.TryGetValue(package.from, out incomingClient);
                            bool foundPacketMech = false;
                            foreach (Mech m in reader.mechs)
                            {
                                if (m.myNetworkController != null && m.myNetworkController.myClientData == incomingClient) foundPacketMech = true;
                            }
                            if (incomingClient != null)
                            {
                                int shard = incomingClient.shardChannel;
                                // Ignores the echo of this client's own shard change. It also does
                                // nothing while this client is in shard -1 or 0, where no mechs
                                // are exchanged.
                                if (package.from != netBench.myClientID && netBench.myShardChannel != -1 && netBench.myShardChannel != 0) //If we are in the the same sharechannel as another player
                                {
                                    if (netBench.myShardChannel == incomingClient.shardChannel) //Get Mechs to me
                                    {
                                        if (!foundPacketMech)
                                        {
                                            bool foundLocalMech = reader.playerMech != null;
                                            if (!foundPacketMech && shard == netBench.myShardChannel)
                                            {
                                                // Only a plain SetShard is answered with this
                                                // client's shard, sent straight to the sender. The
                                                // reply is unidirectional, so two clients do not
                                                // keep answering each other. Every local networked
                                                // player mech is then respawned on the sender.
                                                if (package.msgType == NetBenchPacket.MessageType.SetShard) UpdateSceneShard(package.from, true);
                                                foreach (Mech m in reader.mechs)
                                                {
                                                    if (m.networkedLocalPlayer)
                                                    {
                                                        m.RespawnOnRemote(package.from);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else //Send Mechs out
                                    {
                                        // The sender moved to another shard, so its mechs here
                                        // (matched by validNetworkID) are destroyed and any
                                        // variant it was still assembling is discarded.
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.validNetworkID == package.from)
                                            {
                                                if(incomingVariants.ContainsKey(package.from))
                                                {
                                                    incomingVariants.Remove(package.from);
                                                }
                                                Destroy(m.mNode.gameObject);
                                            }
                                        }
                                    }
                                }
                                // A known client gets a player list entry whatever its shard,
                                // including this client's own echo.
                                MPScreen.main.PlayerListMP_AddEntry(incomingClient);
                            }
                            break;
                        case NetBenchPacket.MessageType.AllocationConfirm:
                        case NetBenchPacket.MessageType.CompletePersistentData:
                            // Rescans all persistent data, not just the new entry, and registers
                            // whatever is not yet known. Repeated confirms therefore add nothing
                            // twice, at the cost of deserializing every entry each time.
                            foreach(NetBenchPersistentData pdu in netBench.persistentData.Values)
                            {
                                if (pdu.data0 != null)
                                {
                                    object obj = netBench.DeserializeData(pdu.data0);
                                    if(obj != null)
                                    {
                                        if (obj is CustomAreaData == true)
                                        {
                                            CustomAreaData cData = obj as CustomAreaData;
                                            cData.pdu = pdu;
                                            // An area already registered under this ID keeps its
                                            // existing object and pdu. The new deserialized copy
                                            // is discarded.
                                            if (!customAreas.ContainsKey(cData.ID))
                                            {
                                                Debug.Log("Area " + cData.ID.ToString() + " added to list: " + cData.name);
                                                UI_CustomAreaAdd(cData.ID, cData);
                                            }
                                        }else if(obj is OpPoint == true)
                                        {
                                            OpPoint opPoint = obj as OpPoint;
                                            opPoint.pdu = pdu;
                                            if (!customOpPoints.ContainsKey(pdu.id))
                                            {
                                                customOpPoints.Add(pdu.id, opPoint);
                                                opPoint.ReDeploy();
                                            }
                                            // Refreshes the area list for every op point entry,
                                            // including ones already registered.
                                            MainUI.mainUI.AreaListMP_Refresh();
                                        }else if(obj is CustomAreaMechSpawner == true)
                                        {
                                            CustomAreaMechSpawner camec = obj as CustomAreaMechSpawner;
                                            camec.pdu = pdu;
                                            if (!customAMekSpawn.ContainsKey(pdu.id))
                                            {
                                                customAMekSpawn.Add(pdu.id, camec);
                                                camec.ReDeploy(false);
                                            }
                                        }else if(obj is NetworkedZNodeState == true)
                                        {
                                            NetworkedZNodeState state = obj as NetworkedZNodeState;
                                            Dictionary<string, NetworkedZNodeState> shardNodes = NetZNodeList(pdu.shardChannel);
                                            NetworkedZNodeState exState = null;
                                            // The first state registered under a node name in a
                                            // shard wins. Example: node stored with pdu 7, and
                                            // another entry for the same name arrives with pdu 9:
                                            // this client sends PersistentDataRemove for 9. An
                                            // entry with the same pdu id is ignored.
                                            if (!shardNodes.TryGetValue(state.nodeName, out exState))
                                            {
                                                state.pdu = pdu;
                                                shardNodes.Add(state.nodeName, state);
                                                // A newly registered node applies its stored life to
                                                // the matching world animation at once, so the
                                                // loaded scene reflects the server's health.
                                                if (Main.reader.world != null && Main.reader.world.worldAnimation != null)
                                                {
                                                    AnimDef extAnim = null;
                                                    Main.reader.world.worldAnimation.TryGetValue(state.nodeName, out extAnim);
                                                    if (extAnim != null)
                                                    {
                                                        extAnim.SetHealthProcess(state.life, false);
                                                    }
                                                }
                                            }else if(exState.pdu.id != pdu.id)
                                            {
                                                netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = netBench.SerializeData(pdu.id).ToArray(), from = netBench.myClientID });
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case NetBenchPacket.MessageType.PersistentDataPatch:
                            if (Main.minimal) break;
                            // A patch carries only the persistent-data id in its first four bytes.
                            // The updated content is read back from netBench.persistentData under
                            // that id.
                            byte[] array = package.data1 as byte[];
                            if (array == null)
                            {
                                break;
                            }
                            int id = -1;
                            id = BitConverter.ToInt32(array, 0);
                            NetworkedZNodeState flagState = null;
                            CustomAreaData patchedCArea = null;
                            CustomAreaMechSpawner patchedCamec = null;
                            OpPoint patchedOPoint = null;
                            NetBenchPersistentData origPdu = null;
                            netBench.persistentData.TryGetValue(id, out origPdu);
                            // A patch for an id with no stored entry, or with no content, is
                            // ignored.
                            if (origPdu == null || origPdu.data0 == null) break; //Server error on getting patch?
                            object patchPduOrigContent = netBench.DeserializeData(origPdu.data0);
                            if (patchPduOrigContent is CustomAreaData)
                            {
                                patchedCArea = (CustomAreaData)patchPduOrigContent;
                                // The area must already be in customAreas under its ID, because
                                // the indexer throws otherwise. Its launched flag is saved to
                                // detect the launch transition below.
                                bool previousState = customAreas[patchedCArea.ID].launched;
                                object patchPduObjContent = netBench.DeserializeData(origPdu.data0);
                                if (patchPduObjContent != null && patchPduObjContent is CustomAreaData)
                                {
                                    // Remove then add, so the dictionary and the area list hold
                                    // the fresh object with the stored pdu attached.
                                    UI_CustomAreaRemove(patchedCArea.ID);
                                    CustomAreaData patchedCArea2 = patchPduObjContent as CustomAreaData;
                                    patchedCArea2.pdu = origPdu;
                                    UI_CustomAreaAdd(patchedCArea2.ID, patchedCArea2);
                                    patchedCArea = patchedCArea2;
                                }
                                // Continues only when launched goes from false to true. If it was
                                // already true, or is still false, nothing more happens.
                                if (previousState || patchedCArea.launched == false) break; //Not patch to launch or patch failed
                                NetBenchClient myLocalClient = this.localClient;
                                // The launch concerns this client only if its room (customInt3,
                                // set by JoinRoom) is this area's ID and it is still in lobby
                                // shard 0. With the mech lab closed the match starts at once;
                                // otherwise a message box is shown instead.
                                if(myLocalClient != null && myLocalClient.customInt3 == patchedCArea.ID && netBench.myShardChannel == 0)//Game is starting!
                                {
                                    if(MainUI.mainUI.mechLab == null)
                                    {
                                        MainUI.mainUI.LaunchMP(patchedCArea);
                                    }
                                    else
                                    {
                                        IFF iFF = null;
                                        // The message depends on the team type of the local
                                        // quick-settings team. An unknown team, or a type with no
                                        // case, keeps the default text.
                                        IFF.teams.TryGetValue(reader.quickSettings.team, out iFF);
                                        string mwMessageBox = "Host has launched the game!";
                                        if(iFF != null)
                                        {
                                            switch (iFF.teamType)
                                            {
                                                default:
                                                    break;
                                                case IFF.TeamType.Clan:
                                                    mwMessageBox = "Drop procedure initiated.";
                                                    break;
                                                case IFF.TeamType.Pirate:
                                                    mwMessageBox = "We're hitting the road! Get yer bum in that tin can already...";
                                                    break;
                                                case IFF.TeamType.Mercenary:
                                                    mwMessageBox = "Outta the bay and onto the fight, MechWarrior!";
                                                    break;
                                                case IFF.TeamType.InnerSphere:
                                                    mwMessageBox = "All lance units deployed. Mechbay awaiting for insertion.";
                                                    break;

                                            }
                                        }
                                        MessageBox.QuickMessageBox(mwMessageBox);
                                    }
                                }
                            }else if(patchPduOrigContent is OpPoint == true)
                            {
                                patchedOPoint = (OpPoint)patchPduOrigContent;

                                OpPoint oldItem = null;
                                // The op point must already be registered under this pdu id,
                                // because the indexer throws otherwise. Its owner is saved before
                                // it is replaced.
                                int oldDepBy = customOpPoints[origPdu.id].deployedBy;
                                object newPduData = netBench.DeserializeData(origPdu.data0);
                                if (newPduData != null && newPduData is OpPoint)
                                {
                                    //Remove from other stuff
                                    oldItem = customOpPoints[origPdu.id];

                                    customOpPoints.Remove(origPdu.id);
                                    OpPoint patchedCArea2 = newPduData as OpPoint;
                                    patchedCArea2.pdu = origPdu;
                                    customOpPoints.Add(patchedCArea2.pdu.id, patchedCArea2);
                                    patchedOPoint = patchedCArea2;
                                }
                                // Redeploys only when the deploying client changed. Example:
                                // deployedBy 3 before the patch and 5 after, so it redeploys; 3
                                // and 3, so it is left alone.
                                if (oldDepBy != patchedOPoint.deployedBy)
                                {
                                    patchedOPoint.ReDeploy();
                                }
                                MainUI.mainUI.AreaListMP_Refresh();
                            }else if(patchPduOrigContent is CustomAreaMechSpawner == true)
                            {
                                patchedCamec = (CustomAreaMechSpawner)patchPduOrigContent;
                                CustomAreaMechSpawner oldItem = null;
                                // The spawner follows the same rules as the op point above: it
                                // must be registered, it is replaced in place, and it is
                                // redeployed only when deployedBy changed.
                                int oldDepBy = customAMekSpawn[origPdu.id].deployedBy;
                                object newPduData = netBench.DeserializeData(origPdu.data0);
                                if (newPduData != null && newPduData is CustomAreaMechSpawner)
                                {
                                    //Remove from other stuff
                                    oldItem = customAMekSpawn[origPdu.id];
                                    customAMekSpawn.Remove(origPdu.id);
                                    CustomAreaMechSpawner patchedCArea2 = newPduData as CustomAreaMechSpawner;
                                    patchedCArea2.pdu = origPdu;
                                    customAMekSpawn.Add(patchedCArea2.pdu.id, patchedCArea2);
                                    patchedCamec = patchedCArea2;
                                }

                                
                                if (oldDepBy != patchedCamec.deployedBy)
                                {
                                    patchedCamec.ReDeploy(false);
                                }
                            }
                            else if (patchPduOrigContent is NetworkedZNodeState)
                            {
                                flagState = (NetworkedZNodeState)patchPduOrigContent;
                                // Only the world animation's health changes here. The netZNodes
                                // entry for the node is not replaced by the patched state.
                                if (NetZNodeList(flagState.shard) != null && Main.reader.world != null && Main.reader.world.worldAnimation != null)
                                {
                                    AnimDef extAnim = null;
                                    Main.reader.world.worldAnimation.TryGetValue(flagState.nodeName, out extAnim);
                                    if (extAnim != null)
                                    {
                                        extAnim.SetHealthProcess(flagState.life, false);
                                    }
                                }
                            }
                            break;
                        case NetBenchPacket.MessageType.PersistentDataRemove:
                            if (Main.minimal) break;
                            // The payload must deserialize to a boxed int; the cast throws for
                            // anything else.
                            int idRemove = (int)netBench.DeserializeData(package.data1);
                            List<int> idList = null;
                            // A removed area first has removal requests sent for its spawners and
                            // nodes on the server. If the player is in that area during a match,
                            // they are sent back to the main screen and room 0.
                            foreach(KeyValuePair<int, CustomAreaData> cArea in customAreas)
                            {
                                if(cArea.Value.pdu.id == idRemove)
                                {
                                    RemoveAllCustomMekSpawnersFromArea(cArea.Value);
                                    RemoveAllNetZNodesFromArea(cArea.Value);
                                    // Keys are collected and removed after the loop, because
                                    // changing a Dictionary while enumerating it throws. The node,
                                    // spawner and op point sections below follow the same pattern.
                                    if(idList == null) idList = new List<int>();
                                    idList.Add(cArea.Key);
                                    if(reader.cCustomArea == cArea.Value && MainUI.mainUI.stage == MainUI.Stage.InGame)
                                    {
                                        MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                                        JoinRoom(0);
                                    }
                                }
                            }
                            if(idList != null)
                            {
                                foreach(int rm in idList)
                                {
                                    UI_CustomAreaRemove(rm);
                                }
                            }
                            // Node states with this pdu id are removed from every shard, not only
                            // the current one.
                            foreach(Dictionary<string, NetworkedZNodeState> dIffNode in netZNodes.Values)
                            {
                                List<string> keysToRemove = null;
                                foreach (KeyValuePair<string, NetworkedZNodeState> kvp in dIffNode)
                                {
                                    if(kvp.Value.pdu.id == idRemove)
                                    {
                                        if(keysToRemove == null)
                                        {
                                            keysToRemove = new List<string>();
                                        }
                                        keysToRemove.Add(kvp.Key);
                                    }
                                }
                                if(keysToRemove != null)
                                {
                                    foreach(string st in keysToRemove)
                                    {
                                        dIffNode.Remove(st);
                                    }
                                }
                            }
                            List<int> spawnerIdsToRemove = null;
                            foreach(CustomAreaMechSpawner kvp in customAMekSpawn.Values)
                            {
                                if (kvp.pdu.id == idRemove)
                                {
                                    if (spawnerIdsToRemove == null)
                                    {
                                        spawnerIdsToRemove = new List<int>();
                                    }
                                    // Spawners are keyed by pdu id, so the collected pdu id is
                                    // also the dictionary key to remove.
                                    spawnerIdsToRemove.Add(kvp.pdu.id);
                                }
                            }
                            if(spawnerIdsToRemove != null)
                            {
                                foreach(int i in spawnerIdsToRemove)
                                {
                                    customAMekSpawn.Remove(i);
                                }
                            }
                            List<int> opPointIdsToRemove = null;
                            foreach (OpPoint kvp in customOpPoints.Values)
                            {
                                if (kvp.pdu.id == idRemove)
                                {
                                    if (opPointIdsToRemove == null)
                                    {
                                        opPointIdsToRemove = new List<int>();
                                    }
                                    opPointIdsToRemove.Add(kvp.pdu.id);
                                }
                            }
                            if(opPointIdsToRemove != null)
                            {
                                foreach (int kvp in opPointIdsToRemove)
                                {
                                    // Matching op points are handed to Destroy rather than removed
                                    // from customOpPoints here.
                                    customOpPoints[kvp].Destroy();
                                }
                            }
                            break;
                        case NetBenchPacket.MessageType.PersistentDataNuke:
                            if (Main.minimal) break;
                            // Clears every mirrored online object locally. A player in a match is
                            // returned to the main screen and room 0.
                            RemoveAllOnlineObjects();
                            if (ui.stage == MainUI.Stage.InGame)
                            {
                                ui.stage = MainUI.Stage.BackToMain;
                                JoinRoom(0);
                            }
                            break;
                        case NetBenchPacket.MessageType.ConnTerminated:
                            // Hands off deployments, shuts the connection and clears local state.
                            // The main screen is requested unless the mech lab is open, or the
                            // client runs in minimal mode.
                            ProperDisconnect();
                            if (!Main.minimal && ui.mechLab == null)
                            {
                                ui.stage = MainUI.Stage.BackToMain;
                            }
                            break;
                        case NetBenchPacket.MessageType.ClientQuit:
                            if (Main.minimal) break;
                            // Every remote mech controlled by the quitting client is destroyed,
                            // its pending variants are dropped, and it leaves the player list.
                            foreach (Mech m in reader.mechs)
                            {
                                if (m.remoteAIorOnlinePlayer && m.myNetworkController != null && m.myNetworkController.myClientData != null && m.myNetworkController.myClientData.id == package.from)
                                {
                                    if (incomingVariants.ContainsKey(package.from))
                                    {
                                        incomingVariants.Remove(package.from);
                                    }
                                    Destroy(m.mNode.gameObject);
                                }
                            }
                            MPScreen.main.PlayerListMP_RemEntry(package.from);
                            break;
                        case NetBenchPacket.MessageType.GRarrayConvert:
                            admin = true;
                            MessageBox.QuickMessageBox("Logged in as admin.");
                            break;
                        case NetBenchPacket.MessageType.FlagSet:
                        case NetBenchPacket.MessageType.FlagUnSet:
                        case NetBenchPacket.MessageType.FlagRemove:
                            // In a match, a flag change sends the player back to the main screen
                            // with a notice. Elsewhere it has no effect.
                            if (!Main.minimal && ui.stage == MainUI.Stage.InGame)
                            {
                                ui.stage = MainUI.Stage.BackToMain;
                                MessageBox.QuickMessageBox("Mission control has just stablished\nnew global parameters.");
                            }
                            break;
                        case NetBenchPacket.MessageType.DonatePDU:
                        case NetBenchPacket.MessageType.ClaimPDU:
                        case NetBenchPacket.MessageType.StealPDU:
                        case NetBenchPacket.MessageType.ReleasePDU:
                            if (Main.minimal) break;
                            // The payload is a persistent-data id. It is looked up in both
                            // spawners and op points, and whatever matches is redeployed so that
                            // the change of owner takes effect.
                            int camecID = (int)netBench.DeserializeData(package.data1);
                            CustomAreaMechSpawner cMek = null;
                            customAMekSpawn.TryGetValue(camecID, out cMek);
                            if(cMek != null)
                            {
                                cMek.ReDeploy(false);
                            }

                            OpPoint opPo = null;
                            customOpPoints.TryGetValue(camecID, out opPo);
                            if(opPo != null)
                            {
                                opPo.ReDeploy();
                            }
                            break;
                        // These types, and any type not listed above, fall through to sub-packet
                        // decoding. Data, used by SendChatAll, is one of them.
                        case NetBenchPacket.MessageType.GiveServerVersion:
                        case NetBenchPacket.MessageType.GiveGameVersion:
                        case NetBenchPacket.MessageType.AllocationRequest:
                        case NetBenchPacket.MessageType.RQusConvArray:
                        case NetBenchPacket.MessageType.SetClientName:
                            forwardIt = true;
                            break;
                        default:
                            forwardIt = true;
                            break;
                    }
                    // Sub-packet layout: Int32 DataType, Int32 sub-ID, then the payload. Example:
                    // a 12-byte data1 gives dType from bytes 0–3, subID from bytes 4–7 and a
                    // 4-byte payload. A data1 shorter than 8 bytes throws in ToInt32 and is
                    // skipped; exactly 8 bytes gives an empty payload.
                    if (!Main.minimal && package.data1 != null && forwardIt)
                    {
                        NBPCustomData subPackage = null;
                        try
                        {
                            subPackage = new NBPCustomData();
                            int rOffset = 0;
                            subPackage.dType = (NetWrapper.DataType)BitConverter.ToInt32(package.data1, rOffset);
                            rOffset += 4;
                            subPackage.subID = BitConverter.ToInt32(package.data1, rOffset);
                            rOffset += 4;
                            subPackage.data = new byte[package.data1.Length - rOffset];
                            Array.Copy(package.data1, rOffset, subPackage.data, 0, package.data1.Length - rOffset);
                        }
                        catch
                        {
                            subPackage = null;
                        }
                        if (subPackage != null)
                        {
                            Mech asMech = null;
                            // Sub-ID -1 means the sender's own player mech. Any other value means
                            // a NetAIRemote bot that the sender runs under that sub-ID. asMech
                            // stays null when nothing matches, and the handlers below check it
                            // before use.
                            if(subPackage.subID == -1)
                            {
                                foreach (Mech m in reader.mechs)
                                {
                                    if (m.myNetworkController != null && m.remoteAIorOnlinePlayer && m.myNetworkController.myClientData != null && m.myNetworkController.myClientData.id == package.from && m.myNetSubID == subPackage.subID)
                                    {
                                        asMech = m;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (Mech m in reader.mechs)
                                {
                                    if (m.myNetworkController != null && m.controlMode == Mech.ControlMode.NetAIRemote && m.myNetworkController.myClientData != null && m.myNetSubID == subPackage.subID && m.myNetworkController.myClientData.id == package.from && m.myNetworkController.myClientData.id == package.from)
                                    {
                                        asMech = m;
                                        break;
                                    }
                                }                    
                            }

                            switch (subPackage.dType)
                            {
                                // Chat from an unknown client is dropped. The ASCII text goes to
                                // the HUD dock when one exists, and is always appended to the
                                // multiplayer chat log.
                                case DataType.ChatAll:
                                    {
                                        NetBenchClient incomingClient = null;
                                        netBench.clients.TryGetValue(package.from, out incomingClient);
                                        if(incomingClient != null)
                                        {
                                            string incomingText = System.Text.Encoding.ASCII.GetString(subPackage.data);
                                            string mText = incomingClient.clientName + " to all > " + incomingText;
                                            if (ui.HUDdock != null)
                                            {
                                                HDock.AddEntry(mText, 0f);
                                            }
                                            MPScreen.main.chatLog.text += "\n" + "< " + incomingClient.clientName + " to all > " + "\n" + incomingText;
                                        }
                                    }
                                    break;
                                case NetWrapper.DataType.Vectors:
                                    // The payload is a run of tag-and-value pairs read until the
                                    // stream ends. Example: Int32 2 (Rotation) followed by float
                                    // 90 is 8 bytes and sets the yaw to 90. Position, vertical
                                    // speed and turn stick apply only in Motion state. Each
                                    // position axis teleports separately, so X, Y and Z in one
                                    // packet make three teleports.
                                    if (asMech != null)
                                    {
                                        using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(subPackage.data)))
                                        {
                                            do
                                            {
                                                CompactDataType dType = (CompactDataType)binaryReader.ReadInt32();
                                                switch (dType)
                                                {
                                                    case CompactDataType.Rotation:
                                                        float yrotation = binaryReader.ReadSingle();
                                                        try
                                                        {
                                                            // The slope direction and the node root are both set
                                                            // to the same yaw, so they stay aligned. Failures
                                                            // are logged per client rather than stopping the
                                                            // rest of the stream.
                                                            asMech.mNode.slopeDir.localEulerAngles = new Vector3(0, yrotation, 0);
                                                            asMech.mNode.transform.localEulerAngles = new Vector3(0, yrotation, 0);
                                                        }
                                                        catch
                                                        {
                                                            Debug.LogError("Can't set node rotation for client " + package.from.ToString());
                                                        }
                                                        break;
                                                    case CompactDataType.TorsoTwist:
                                                        asMech.torsoTwist.x = binaryReader.ReadSingle();
                                                        asMech.torsoTwist.y = binaryReader.ReadSingle();
                                                        break;
                                                    case CompactDataType.AimPoint:
                                                        asMech.aimPoint.position = new Vector3(binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle());
                                                        break;
                                                    case CompactDataType.VerticalSpeed:
                                                        float incomingSpeedV = binaryReader.ReadSingle();
                                                        if (asMech.state == Mech.State.Motion) asMech.mNode.speedVertical = incomingSpeedV;
                                                        break;
                                                    case CompactDataType.Heat:
                                                        asMech.heat = binaryReader.ReadSingle();
                                                        break;
                                                    case CompactDataType.TurnSpeedStick:
                                                        float incomingSpeedStk = binaryReader.ReadSingle();
                                                        if (asMech.state == Mech.State.Motion) asMech.mNode.turningSpeedStick = incomingSpeedStk;
                                                        break;
                                                    case CompactDataType.PositionX:
                                                        float incX = binaryReader.ReadSingle();
                                                        if (asMech.state == Mech.State.Motion)
                                                        {
                                                            Vector3 position = asMech.mNode.transform.position;
                                                            position.x = incX;
                                                            asMech.mNode.TeleportToPosition(position);
                                                        }
                                                        break;
                                                    case CompactDataType.PositionY:
                                                        float incY = binaryReader.ReadSingle();
                                                        if (asMech.state == Mech.State.Motion)
                                                        {
                                                            Vector3 position = asMech.mNode.transform.position;
                                                            position.y = incY;
                                                            asMech.mNode.TeleportToPosition(position);
                                                        }
                                                        break;
                                                    case CompactDataType.PositionZ:
                                                        float incZ = binaryReader.ReadSingle();
                                                        if (asMech.state == Mech.State.Motion)
                                                        {
                                                            Vector3 position = asMech.mNode.transform.position;
                                                            position.z = incZ;
                                                            asMech.mNode.TeleportToPosition(position);
                                                        }
                                                        break;
                                                }
                                            } while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length);
                                        }
                                    }
                                    break;
                                case DataType.VariantData:
                                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        // Only one tag is read per VariantData packet.
                                        // VariantHeader starts a variant; Critical adds one part
                                        // to a variant that already exists.
                                        CompactDataType dType = (CompactDataType)binaryReader.ReadInt32();
                                        switch (dType)
                                        {
                                            case CompactDataType.VariantHeader:
                                                NetBenchClient incomingClient = null;
                                                netBench.clients.TryGetValue(package.from, out incomingClient);
                                                Mech.Chassis chassis = (Mech.Chassis)binaryReader.ReadInt32();
                                                if(incomingClient != null)
                                                {
                                                    Dictionary<int, Variant> cVariants = null;
                                                    // Get-or-create the sender's pending-variant map,
                                                    // then replace any variant under this sub-ID with an
                                                    // empty one of the given chassis. A repeated header
                                                    // therefore discards everything sent for the
                                                    // previous one.
                                                    incomingVariants.TryGetValue(incomingClient.id, out cVariants);
                                                    if(cVariants == null)
                                                    {
                                                        cVariants = new Dictionary<int, Variant>();
                                                        incomingVariants.Add(incomingClient.id, cVariants);
                                                    }
                                                    if(cVariants != null)
                                                    {
                                                        Variant variant2 = null;
                                                        cVariants.TryGetValue(subPackage.subID, out variant2);
                                                        if (variant2 != null)
                                                        {
                                                            cVariants.Remove(subPackage.subID);
                                                        }
                                                        variant2 = new Variant(chassis, false);
                                                        cVariants.Add(subPackage.subID, variant2);
                                                    }
                                                }
                                                break;
                                            case CompactDataType.Critical:
                                                NetBenchClient incomingClient2 = null;
                                                netBench.clients.TryGetValue(package.from, out incomingClient2);
                                                if (incomingClient2 != null)
                                                {
                                                    Dictionary<int, Variant> cVariants = null;
                                                    incomingVariants.TryGetValue(incomingClient2.id, out cVariants);
                                                    if (cVariants != null)
                                                    {
                                                        Variant variant2 = null;
                                                        cVariants.TryGetValue(subPackage.subID, out variant2);
                                                        if (variant2 != null)
                                                        {
                                                            // Critical layout after the tag: four Int32
                                                            // (blueprint id, mech part, customInt1, group),
                                                            // three booleans and two floats, 27 bytes in all.
                                                            // The blueprint is taken from Main.vault.stockpile
                                                            // by id.
                                                            int critBlueprintID = binaryReader.ReadInt32();
                                                            Critical.MechPart mechPart = (Critical.MechPart)binaryReader.ReadInt32();
                                                            int customInt1 = binaryReader.ReadInt32();
                                                            Critical.Group group = (Critical.Group)binaryReader.ReadInt32();
                                                            bool customFlag1 = binaryReader.ReadBoolean();
                                                            bool customFlag2 = binaryReader.ReadBoolean();
                                                            bool customFlag3 = binaryReader.ReadBoolean();
                                                            float customFloat1 = binaryReader.ReadSingle();
                                                            float customFloat2 = binaryReader.ReadSingle();
                                                            CriticalBlueprint cBlueprint = Main.vault.stockpile[critBlueprintID];
                                                            Critical c = new Critical
                                                            {
                                                                blueprint = cBlueprint,
                                                                mechPart = mechPart,
                                                                customInt1 = customInt1,
                                                                group = group,
                                                                customFlag1 = customFlag1,
                                                                customFlag2 = customFlag2,
                                                                customFlag3 = customFlag3,
                                                                customFloat1 = customFloat1,
                                                                customFloat2 = customFloat2,
                                                                ownerForced = variant2
                                                            };
                                                            // The part is attached through its own setup call,
                                                            // with ownerForced naming the variant. A Critical
                                                            // for a sub-ID that has no header yet is dropped.
                                                            c.SpecificItemSetup_OnAddToVariant(variant2);
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    break;
                                case NetWrapper.DataType.DamageData:
                                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        // Layout: target network id, target sub-ID, damage float,
                                        // armor location. Armor damage goes to the first matching
                                        // mech, and the sending mech, when known, is added as a
                                        // threat by the same amount.
                                        int validNetID = binaryReader.ReadInt32();
                                        int netSubID = binaryReader.ReadInt32();
                                        float dhit = binaryReader.ReadSingle();
                                        Critical.ArmorPointLocation hitLocation = (Critical.ArmorPointLocation)binaryReader.ReadInt32();
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.validNetworkID == validNetID && m.myNetSubID == netSubID)
                                            {
                                                m.variant.AddArmor_Damage(hitLocation, dhit, true);
                                                if (asMech != null) m.Threat(asMech, dhit);
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                case NetWrapper.DataType.InfHeatData:
                                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        int validNetID = binaryReader.ReadInt32();
                                        int netSubID = binaryReader.ReadInt32();
                                        float inHeat = binaryReader.ReadSingle();
                                        bool foundMech = false;
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.validNetworkID == validNetID && m.myNetSubID == netSubID)
                                            {
                                                // Incoming heat is scaled by the global multiplier.
                                                // Example: 5 heat with Main.heatMultiplier 2 adds
                                                // 10.
                                                m.heat += Main.heatMultiplier * inHeat;
                                                foundMech = true;
                                                break;
                                            }
                                            if (foundMech) break;
                                        }
                                        break;
                                    }
                                case NetWrapper.DataType.KnockData:
                                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        int validNetID = binaryReader.ReadInt32();
                                        int netSubID = binaryReader.ReadInt32();
                                        Vector3 knockPosition = new Vector3(binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle());
                                        // The hit location is read so that the stream reaches the
                                        // force vector that follows. Layout: two Int32 ids,
                                        // position (3 floats), location Int32, force (3 floats),
                                        // 36 bytes.
                                        Variant.ArmorPointToMechpart((Critical.ArmorPointLocation)binaryReader.ReadInt32());
                                        Vector3 knockForce = new Vector3(binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle());
                                        bool knockedMech = false;
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.validNetworkID == validNetID && m.myNetSubID == netSubID)
                                            {
                                                m.ImpactForceApply(knockForce, knockPosition);
                                                knockedMech = true;
                                            }
                                            if (knockedMech) break;
                                        }
                                        break;
                                    }
                                case NetWrapper.DataType.CriticalHitInfo:
                                    using (BinaryReader br = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        // Sets the hit count of the sender's critical with this
                                        // key in orderedCriticals. Unknown keys are ignored.
                                        int critSubID = br.ReadInt32();
                                        float cHits = br.ReadSingle();
                                        if (asMech != null)
                                        {
                                            Critical netCrit = null;
                                            asMech.variant.orderedCriticals.TryGetValue(critSubID, out netCrit);
                                            if (netCrit != null)
                                            {
                                                netCrit.hits = cHits;
                                            }
                                        }
                                    }
                                    break;
                                case NetWrapper.DataType.VariantArmor:
                                    using (BinaryReader br = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        Dictionary<int, Variant> cVariants = null;
                                        // Pending variants are looked up by package.from, which is
                                        // the client id the header used. The payload is 12 floats:
                                        // armor tonnage, then the eleven locations in exactly this
                                        // order, which the sender must match.
                                        incomingVariants.TryGetValue(package.from, out cVariants);
                                        if (cVariants != null)
                                        {
                                            Variant inVariant = null;
                                            cVariants.TryGetValue(subPackage.subID, out inVariant);
                                            if (inVariant != null)
                                            {
                                                inVariant.armorTons = br.ReadSingle();
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.Head, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.TorsoC, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.TorsoL, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.TorsoR, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.ArmL, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.LegL, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.ArmR, br.ReadSingle());
                                                inVariant.SetArmor_Total(Critical.ArmorPointLocation.LegR, br.ReadSingle());
                                            }
                                        }
                                    }
                                    break;
                                case NetWrapper.DataType.VariantDamage:
                                    using (BinaryReader br = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        Dictionary<int, Variant> cVariants = null;
                                        incomingVariants.TryGetValue(package.from, out cVariants);
                                        if (cVariants != null)
                                        {
                                            Variant inVariant = null;
                                            cVariants.TryGetValue(subPackage.subID, out inVariant);
                                            if (inVariant != null)
                                            {
                                                // Same layout as VariantArmor, but the eleven floats
                                                // set damage rather than totals.
                                                inVariant.armorTons = br.ReadSingle();
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.Head, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC_B, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL_B, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR_B, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.ArmL, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.LegL, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.ArmR, br.ReadSingle());
                                                inVariant.SetArmor_Damage(Critical.ArmorPointLocation.LegR, br.ReadSingle());
                                            }
                                        }
                                    }
                                    break;
                                case NetWrapper.DataType.VariantInternalDamage:
                                    using (BinaryReader br = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        Dictionary<int, Variant> cVariants = null;
                                        incomingVariants.TryGetValue(package.from, out cVariants);
                                        if (cVariants != null)
                                        {
                                            Variant inVariant = null;
                                            cVariants.TryGetValue(subPackage.subID, out inVariant);
                                            if (inVariant != null)
                                            {
                                                // Eight Int32 values of internal damage, one per
                                                // mech part, in this fixed order.
                                                inVariant.SetInternals_Damage(Critical.MechPart.Head, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.TorsoC, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.TorsoL, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.TorsoR, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.ArmL, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.LegL, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.ArmR, br.ReadInt32());
                                                inVariant.SetInternals_Damage(Critical.MechPart.LegR, br.ReadInt32());
                                            }
                                        }
                                    }
                                    break;
                                case NetWrapper.DataType.CompileVariant:
                                case NetWrapper.DataType.CompileVariantBot:
                                    // During a world load the packet is parked in holdOutPackets
                                    // and handled again on a later frame.
                                    if (!Main.loadingWorld)
                                    {
                                        NetBenchClient incomingClient = null;
                                        netBench.clients.TryGetValue(package.from, out incomingClient);
                                        if (incomingClient != null)
                                        {
                                            Dictionary<int, Variant> cVariants = null;
                                            incomingVariants.TryGetValue(incomingClient.id, out cVariants);

                                            if (cVariants != null)
                                            {
                                                Variant rVariant = null;
                                                cVariants.TryGetValue(subPackage.subID, out rVariant);
                                                if (rVariant != null)
                                                {
                                                    GameObject netmekGO = new GameObject("Online Mech " + incomingClient.id.ToString());

                                                    Mech newMech = netmekGO.AddComponent<Mech>();
                                                    newMech.variant = rVariant;
                                                    // A player mech replaces this client's existing
                                                    // Networked mech. A bot replaces this client's
                                                    // NetAIRemote mech tied to the same spawner. The
                                                    // spawner is found with the sub-ID as its pdu id; if
                                                    // none exists an error is logged and the bot gets no
                                                    // spawner.
                                                    if (subPackage.dType == DataType.CompileVariant)
                                                    {
                                                        newMech.controlMode = Mech.ControlMode.Networked;
                                                        Mech otherAIItem = null;
                                                        foreach (Mech m in reader.mechs)
                                                        {
                                                            if (m.controlMode == Mech.ControlMode.Networked && m.myNetworkController.myClientData == incomingClient)
                                                            {
                                                                otherAIItem = m;
                                                                break;
                                                            }
                                                        }
                                                        if (otherAIItem != null)
                                                        {
                                                            otherAIItem.Del();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        newMech.controlMode = Mech.ControlMode.NetAIRemote;
                                                        CustomAreaMechSpawner outSpawner = null;
                                                        if(customAMekSpawn.TryGetValue(subPackage.subID, out outSpawner) == true)
                                                        {
                                                            newMech.localCamek = outSpawner;
                                                        }else
                                                        {
                                                            Debug.LogError("No camek exists for this AI node!!");
                                                        }
                                                        Mech otherAIItem = null;
                                                        foreach (Mech m in reader.mechs)
                                                        {
                                                            if (m.controlMode == Mech.ControlMode.NetAIRemote && m.myNetworkController.myClientData == incomingClient && m.localCamek == outSpawner)
                                                            {
                                                                otherAIItem = m;
                                                                break;
                                                            }
                                                        }
                                                        if (otherAIItem != null)
                                                        {
                                                            otherAIItem.Del();
                                                        }
                                                    }
                                                    newMech.myNetworkController.myClientData = incomingClient;
                                                    newMech.myNetSubID = subPackage.subID;
                                                    // New remote mechs start on team 1. A later IFF
                                                    // sub-packet can change that.
                                                    newMech.iff = IFF.teams[1];
                                                    newMech.SetUp();
                                                    // The variant is consumed. A second CompileVariant
                                                    // for this sub-ID without a new header reaches the
                                                    // error branch below.
                                                    cVariants.Remove(subPackage.subID);
                                                }
                                                else
                                                {
                                                    Debug.LogError("Local AI mech already exists!");
                                                }
                                            }
                                        }
                                    }else
                                    {
                                        holdOutPackets.Add(package);
                                    }
                                    break;
                                case DataType.NagPlayer:
                                    // A peer that cannot see this client's mech asks for it. The
                                    // first Player-controlled mech here is respawned on that peer.
                                    foreach (Mech m in reader.mechs)
                                    {
                                        if (m.controlMode == Mech.ControlMode.Player)
                                        {
                                            m.RespawnOnRemote(package.from);
                                            break;
                                        }
                                    }
                                    break;
                                case DataType.NagForBot:
                                    using (BinaryReader br = new BinaryReader(new MemoryStream(subPackage.data)))
                                    {
                                        // Payload: spawner pdu id and the requester's id. The
                                        // first mech tied to that spawner is respawned on the
                                        // sender of the packet.
                                        int camecID2 = br.ReadInt32();
                                        int nothing2 = br.ReadInt32();
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.localCamek != null && m.localCamek.pdu.id == camecID2)
                                            {
                                                m.RespawnOnRemote(package.from);
                                                break;
                                            }
                                        }
                                        break;
                                    }
                            }

                            // Per-mech control changes need the sending mech. The single-value
                            // payloads are read with BitConverter at offset 0.
                            if (asMech != null)
                            {
                                switch (subPackage.dType)
                                {
                                    //Damage is checked at hit
                                    case DataType.JumpNeed:
                                        asMech.net_jumpNeed = true;
                                        break;
                                    case DataType.JumpUnNeed:
                                        asMech.net_jumpNeed = false;
                                        break;
                                    case DataType.ConstantThrottleSpeed:
                                        if (asMech.state == Mech.State.Motion)
                                        {
                                            // Only in Motion state; the constant-throttle target
                                            // speed is taken from the first four bytes.
                                            float incSpeed = BitConverter.ToSingle(subPackage.data, 0);
                                            asMech.mNode.speedTarget = incSpeed;
                                        }
                                        break;
                                    case DataType.Speed:
                                        if (asMech.state == Mech.State.Motion)
                                        {
                                            float incSpeed = BitConverter.ToSingle(subPackage.data, 0);
                                            // One signed speed is split by sign. Example: −3 gives
                                            // forward 0 and backward −3; +5 gives forward 5 and
                                            // backward 0.
                                            asMech.mNode.speedForward = Mathf.Clamp(incSpeed, 0, float.PositiveInfinity);
                                            asMech.mNode.speedBackward = Mathf.Clamp(incSpeed, float.NegativeInfinity, 0);
                                        }
                                        break;
                                    case DataType.LeftNeed:
                                        asMech.mNode.leftNeed = true;
                                        break;
                                    case DataType.RightNeed:
                                        asMech.mNode.rightNeed = true;
                                        break;
                                    case DataType.LeftUnNeed:
                                        asMech.mNode.leftNeed = false;
                                        break;
                                    case DataType.RightUnNeed:
                                        asMech.mNode.rightNeed = false;
                                        break;
                                    case DataType.ForwardNeed:
                                        asMech.mNode.net_fwdTarget = true;
                                        break;
                                    case DataType.BackwardNeed:
                                        asMech.mNode.net_bwdTarget = true;
                                        break;
                                    case DataType.ForwardUnNeed:
                                        asMech.mNode.net_fwdTarget = false;
                                        break;
                                    case DataType.BackwardUnNeed:
                                        asMech.mNode.net_bwdTarget = false;
                                        break;
                                    case DataType.ConstantThrottleOn:
                                        asMech.mNode.constantThrottle = true;
                                        break;
                                    case DataType.ConstantThrottleOff:
                                        asMech.mNode.constantThrottle = false;
                                        break;
                                    case DataType.FireWeapG:
                                        // The payload is the weapon group to fire, as an Int32.
                                        asMech.fireNeed = (Critical.Group)BitConverter.ToInt32(subPackage.data, 0);
                                        break;
                                    case DataType.FireMode:
                                        asMech.fireMode = (Mech.FireMode)BitConverter.ToInt32(subPackage.data, 0);
                                        break;
                                    case DataType.ChangedAmmo:
                                        asMech.NextAmmo();
                                        break;
                                    case DataType.ShutDown:
                                        asMech.power = false;
                                        break;
                                    case DataType.PowerUp:
                                        asMech.power = true;
                                        break;
                                    case DataType.FallenB:
                                        asMech.myAnimator.state = CustomAnimator.State.FallenBackward;
                                        break;
                                    case DataType.FallenF:
                                        asMech.myAnimator.state = CustomAnimator.State.FallenForward;
                                        break;
                                    case DataType.GetUp:
                                        // Only a fallen mech moves to GetUp; in any other state
                                        // the packet is ignored.
                                        if (asMech.state == Mech.State.Fallen)
                                            asMech.state = Mech.State.GetUp;
                                        break;
                                    case DataType.Destroyed:
                                        asMech.state = Mech.State.Destroyed;
                                        float topThreat = 0f;
                                        Mech topThreatMech = null;
                                        // Finds the largest threat value. On a tie the first one
                                        // enumerated is kept. Example: {A: 30, B: 50, C: 50} gives
                                        // B.
                                        foreach (KeyValuePair<Mech, float> keyV in asMech.threats)
                                        {
                                            if (topThreatMech == null)
                                            {
                                                topThreatMech = keyV.Key;
                                                topThreat = keyV.Value;
                                            }
                                            else
                                            {
                                                if (keyV.Value > topThreat)
                                                {
                                                    topThreatMech = keyV.Key;
                                                    topThreat = keyV.Value;
                                                }
                                            }
                                        }
                                        if (topThreatMech != null)
                                        {
                                            // The defeat announcement reads names through the
                                            // network controllers. If they are not set up, the
                                            // resulting exception is logged instead of breaking
                                            // the packet loop.
                                            try
                                            {
                                                if (topThreatMech != reader.playerMech)
                                                {
                                                    HDock.AddEntry(asMech.myNetworkController.myClientData.clientName + " has been defeated mostly by " + topThreatMech.myNetworkController.myClientData.clientName, 2f);
                                                }
                                                else
                                                {
                                                    HDock.AddEntry(asMech.myNetworkController.myClientData.clientName + " has been defeated mostly by you.", 2f);
                                                }
                                            }
                                            catch
                                            {
                                                Debug.LogError("Network Controllers not set up for online mechs.");
                                            }
                                        }
                                        break;
                                    case DataType.WeapSelect:
                                        try
                                        {
                                            // The weapon key comes from the payload. A missing key
                                            // throws and is logged.
                                            asMech.currentWeapon = asMech.weapons[BitConverter.ToInt32(subPackage.data, 0)];
                                        }
                                        catch
                                        {
                                            Debug.LogError("Wrong weapon select packet?");
                                        }
                                        break;
                                    case DataType.WeapLock:
                                        Weapon lweap = null;
                                        asMech.weapons.TryGetValue(BitConverter.ToInt32(subPackage.data, 0), out lweap);
                                        // Lock-on is set only for missile launchers, to
                                        // customFloat9 × 4. Example: customFloat9 0.5 gives 2.
                                        // ShareLockOn then passes the new value on.
                                        if (lweap != null && lweap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                        {
                                            lweap.lockOn = lweap.crit.blueprint.customFloat9 * 4f; //Decided that 4 second locks are cool enough.
                                            lweap.ShareLockOn();
                                        }
                                        break;
                                    case DataType.WeapUnlock:
                                        Weapon ulweap = null;
                                        asMech.weapons.TryGetValue(BitConverter.ToInt32(subPackage.data, 0), out ulweap);
                                        if (ulweap != null && ulweap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                        {
                                            ulweap.lockOn = 0f;
                                            ulweap.ShareLockOn();
                                        }
                                        break;
                                    case DataType.LimbLoss:
                                        Critical.MechPart mp = (Critical.MechPart)BitConverter.ToInt32(subPackage.data, 0);
                                        asMech.variant.PartBlowOff(mp);
                                        break;
                                    case DataType.TargetChange:
                                        if (asMech != null)
                                        {
                                            using (BinaryReader br = new BinaryReader(new MemoryStream(subPackage.data)))
                                            {
                                                // Payload: target network id and sub-ID. −1 clears
                                                // the target. This client's id with sub-ID −1 means
                                                // the local player mech, and with any other sub-ID
                                                // means the local bot with that sub-ID. Anything
                                                // else is matched against every mech's network id
                                                // and sub-ID.
                                                int targetVID = br.ReadInt32();
                                                int targetSID = br.ReadInt32();
                                                if (targetVID == -1)
                                                {
                                                    asMech.target = null;
                                                }
                                                else if (targetVID == netBench.myClientID)
                                                {
                                                    if (targetSID == -1)
                                                    {
                                                        if (reader.playerMech != null)
                                                        {
                                                            asMech.target = reader.playerMech;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        foreach (Mech m in reader.mechs)
                                                        {
                                                            if (m.controlMode == Mech.ControlMode.NetAILocal && m.myNetSubID == targetSID)
                                                            {
                                                                asMech.target = m;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    bool foundItem = false;
                                                    foreach (Mech m in reader.mechs)
                                                    {
                                                        if (m.validNetworkID == targetVID && m.myNetSubID == targetSID)
                                                        {
                                                            asMech.target = m;
                                                        }
                                                        if (foundItem) break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case DataType.IFF:
                                        // The payload is a key into IFF.teams.
                                        asMech.iff = IFF.teams[BitConverter.ToInt32(subPackage.data, 0)];
                                        break;
                                    case DataType.FlushCoolant:
                                        // Flushing is counted in the coolant pod's customInt1,
                                        // with a sound, and only if the mech has a pod.
                                        if (asMech.coolantPod != null)
                                        {
                                            asMech.Sound_Flush();
                                            asMech.coolantPod.customInt1++;
                                        }
                                        break;
                                    case DataType.MASCon:
                                        asMech.mascEngaged = true;
                                        break;
                                    case DataType.MASCoff:
                                        asMech.mascEngaged = false;
                                        break;
                                    case DataType.ClearMech:
                                        // The mech is deleted by the remote owner's request.
                                        asMech.Del(false);
                                        break;
                                }
                            }
                        }
                    }
                    // Authenticated packets end here. The block below is for packets that arrive
                    // before an ID is assigned.
                    continue;
                }
                if (package.msgType == NetBenchPacket.MessageType.ConnTerminated)
                {
                    // Termination before authentication sends a joining client back to the main
                    // screen before disconnecting.
                    if (ui.stage == MainUI.Stage.MultiplayerJoining)
                    {
                        ui.stage = MainUI.Stage.BackToMain;
                    }
                    ProperDisconnect();
                }
            }
            // Every packet has been handled once. Anything that needs another pass is already in
            // holdOutPackets.
            netBench.dataPackets.Clear();
            NetZnodeStateQue_Process();
        }
        else
        {
            startTimer = 0;
        }
    }
    void UI_CustomAreaRemove(int k)
    {
        customAreas.Remove(k);
        // The refresh is skipped in minimal mode, where there is no area list.
        if(!Main.minimal) MainUI.mainUI.AreaListMP_Refresh();
    }
    void UI_CustomAreaAdd(int iD, CustomAreaData area)
    {
        // The key is area.ID; the iD argument is not used. Add throws on a duplicate, so callers
        // check ContainsKey first or remove the old entry first.
        customAreas.Add(area.ID, area);
        if (!Main.minimal) MainUI.mainUI.AreaListMP_Refresh();
    }
    /// <summary>
    /// Clears only local mirrors; no removal is requested from the server. Op points go through
    /// Destroy, while the other collections are simply emptied.
    /// </summary>
    void RemoveAllOnlineObjects()
    {
        customAreas.Clear();
        customAMekSpawn.Clear();
        ClearOpPoints();
        netZNodes.Clear();
        netZnodeQue.Clear();
    }
    void ClearOpPoints()
    {
        // The values are copied to an array first, so the loop is unaffected if Destroy changes
        // customOpPoints.
        OpPoint[] points = new OpPoint[customOpPoints.Count];
        customOpPoints.Values.CopyTo(points, 0);
        foreach(OpPoint p in points)
        {
            p.Destroy();
        }
    }
    /// <summary>
    /// Deployments are handed off while the connection still exists, then the connection is shut.
    /// Local objects are cleared and admin rights dropped afterwards.
    /// </summary>
    internal void ProperDisconnect()
    {
        ReleaseNetworkedDependencies();
        netBench.ShutDown();
        RemoveAllOnlineObjects();
        admin = false;
    }
    /// <summary>
    /// Local bots deployed by this client are dealt round-robin to the other players' Networked
    /// mechs. Example: 3 bots and players A and B: A gets bot 1, B gets bot 2, then A gets bot 3.
    /// With no other players, each bot's spawner is released to owner −1.
    /// </summary>
    internal void ReleaseBotDeployment()
    {
        List<Mech> localCamekObject = new List<Mech>();
        List<Mech> networkedClients = new List<Mech>();
        foreach(Mech m in reader.mechs)
        {
            switch (m.controlMode)
            {
                case Mech.ControlMode.Networked:
                    networkedClients.Add(m);
                    break;
                case Mech.ControlMode.NetAILocal:
                    if (m.localCamek != null && m.localCamek.deployedBy == netBench.myClientID)
                    {
                        localCamekObject.Add(m);
                    }
                    break;
            }
        }
        if(networkedClients.Count > 0)
        {
            do
            {
                foreach(Mech m in networkedClients)
                {
                    if(localCamekObject.Count > 0)
                    {
                        Mech m2 = localCamekObject.First();
                        if(m2 != null)
                        {
                            m2.localCamek.TakeOverByID(m.myNetworkController.myClientData.id);
                            localCamekObject.Remove(m2);
                        }
                    }
                }
            } while (localCamekObject.Count > 0);
        }
        // Leftovers remain here only when no networked player was found.
        if (localCamekObject.Count > 0)
        {
            foreach(Mech m in localCamekObject)
            {
                CustomAreaMechSpawner camek = m.localCamek;
                if(camek != null && camek.deployedBy == netBench.myClientID)
                {
                    camek.TakeOverByID(-1);
                }
            }
        }
    }
    /// <summary>
    /// Op point nodes deployed by this client go round-robin to other players, like
    /// ReleaseBotDeployment. With nobody to take them, each op point is reset to its original team
    /// with full deploy progress, forced to update, then released to owner −1.
    /// </summary>
    internal void ReleaseOpPointDeployment()
    {
        List<OpPointNode> localClientObject = new List<OpPointNode>();
        List<Mech> networkedClients = new List<Mech>();
        foreach (OpPointNode opNode in reader.opPointNodes)
        {
            if (opNode.controlMode == Mech.ControlMode.NetAILocal && opNode.localOpPoint != null && opNode.localOpPoint.deployedBy == netBench.myClientID)
            {
                localClientObject.Add(opNode);
            }
        }
        foreach (Mech m in reader.mechs)
        {
            if(m.controlMode == Mech.ControlMode.Networked)
            {
                networkedClients.Add(m);
            }
        }
        if(networkedClients.Count > 0)
        {
            do
            {
                foreach(Mech m in networkedClients)
                {
                    if (localClientObject.Count > 0)
                    {
                        OpPointNode opNode = localClientObject.First();
                        if (opNode != null)
                        {
                            CustomAreaMechSpawner.TakeOverByID(opNode.localOpPoint.pdu, m.myNetworkController.myClientData.id);
                            localClientObject.Remove(opNode);
                        }
                    }
                }
            } while (localClientObject.Count > 0);
        }
        if(localClientObject.Count > 0)
        {
            foreach(OpPointNode opNode in localClientObject)
            {
                if (opNode.localOpPoint.deployedBy == netBench.myClientID)
                {
                    opNode.localOpPoint.iff = opNode.localOpPoint.iffOriginal;
                    opNode.localOpPoint.deployProgress = 1f;
                    opNode.localOpPoint.ForceNetUpdate();
                    opNode.localOpPoint.TakeOverByID(-1);
                }
            }
        }
    }
	/// <summary>
	/// Requires a client connection with an assigned ID and full authentication. The shard is set
	/// to the loaded world and sent to destiny, where −2 is the destination every broadcast here
	/// uses. Moving into a non-zero shard schedules a spawner and drop node rebalance.
	/// </summary>
	private void UpdateSceneShard(int destiny = -2, bool unidirectional = false)
	{
		if (netBench != null && netBench.mode == NetBench.Mode.Client && netBench.myClientID != -1 && netBench.fullAuthLocal)
		{
			int sceneShard = Main.worldID;
            bool shardChange = netBench.myShardChannel != sceneShard && sceneShard != 0;
			netBench.myShardChannel = sceneShard;
            NetBenchPacket.MessageType mType = NetBenchPacket.MessageType.SetShard; //Set local
			if (unidirectional)
            {
                mType = NetBenchPacket.MessageType.SetShardUnidirectional;
			}
            netBench.SendReliableFile(new NetBenchPacket()
            {
                msgType = mType,
                data1 = netBench.SerializeData(netBench.myShardChannel).ToArray(),
                from = netBench.myClientID,
                to = destiny
            });
            if (shardChange) StartCoroutine(AfterShardChange());
        }
	}

    /// <summary>
    /// Waits until the end of the frame and then one more second before rebalancing the available
    /// mechs and drop nodes.
    /// </summary>
    System.Collections.IEnumerator AfterShardChange()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(1f);
        CustomAreaMechSpawner.ManageAvailableMechs();
        OpPoint.ManageAvailableDropnodes();
    }
    /// <summary>
    /// Sends the three custom ints one packet each, to destiny. SetMyScore, SetMyDefeats and
    /// JoinRoom write customInt1, customInt2 and customInt3 respectively.
    /// </summary>
    void UpdateStats(int destiny = -2, bool unidirectional = false)
    {
        if (netBench != null && netBench.mode == NetBench.Mode.Client && netBench.myClientID != -1 && netBench.fullAuthLocal)
        {
            NetBenchClient locC = this.localClient;
            if(locC != null)
            {
                NetBenchPacket.MessageType mType = NetBenchPacket.MessageType.Client_SetCustomInt1;
                netBench.SendReliableFile(new NetBenchPacket()
                {
                    msgType = mType,
                    data1 = netBench.SerializeData(locC.customInt1).ToArray(),
                    from = netBench.myClientID,
                    to = destiny
                });

                 mType = NetBenchPacket.MessageType.Client_SetCustomInt2;
                netBench.SendReliableFile(new NetBenchPacket()
                {
                    msgType = mType,
                    data1 = netBench.SerializeData(locC.customInt2).ToArray(),
                    from = netBench.myClientID,
                    to = destiny
                });

                mType = NetBenchPacket.MessageType.Client_SetCustomInt3;
                netBench.SendReliableFile(new NetBenchPacket()
                {
                    msgType = mType,
                    data1 = netBench.SerializeData(locC.customInt3).ToArray(),
                    from = netBench.myClientID,
                    to = destiny
                });
            }
        }
    }

    /// <summary>
    /// The name is sent as ASCII, so characters outside ASCII arrive as '?'.
    /// </summary>
    void SendPlayerName(int destiny = -2)
    {
        if (netBench != null && netBench.mode == NetBench.Mode.Client && netBench.myClientID != -1 && netBench.fullAuthLocal)
        {
            netBench.SendReliableFile(new NetBenchPacket()
            {
                msgType = NetBenchPacket.MessageType.SetClientName,
                data1 = System.Text.Encoding.ASCII.GetBytes(Main.playerName),
                from = netBench.myClientID,
                to = destiny
            });
        }
    }

    /// <summary>
    /// Each read goes to the static instance, so the value follows whatever MainUI.mainUI points to
    /// at the time.
    /// </summary>
    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }
    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }
    public NetBench netBench
    {
        get
        {
            return reader.network;
        }
    }
    /// <summary>
    /// False while no Main exists, so callers can check it before touching netBench.
    /// </summary>
    public bool networked
    {
        get
        {
            return reader != null && reader.networked;
        }
    }
    /// <summary>
    /// Found in netBench.clients on first use, or created from myClientID and the player name and
    /// added there. When not networked the cache is dropped, so the next session looks it up again.
    /// </summary>
    public NetBenchClient localClient
    {
        get
        {
            if(networked)
            {
                if(_localClient == null)
                {
                    netBench.clients.TryGetValue(netBench.myClientID, out _localClient);
                    if (_localClient == null)
                    {
                        _localClient = new NetBenchClient();
                        _localClient.id = netBench.myClientID;
                        _localClient.clientName = Main.playerName;
                        netBench.clients.Add(netBench.myClientID, _localClient);
                    }
                }
            }
            else
            {
                if (_localClient != null) _localClient = null;
            }
            return _localClient;
        }
    }
    /// <summary>
    /// Room 0 is the one used when leaving an area. The patch handler compares customInt3 with an
    /// area ID to decide whether a launch concerns this client.
    /// </summary>
    public void JoinRoom(int iD)
    {
        NetBenchClient locC = this.localClient;
        if (locC != null)
        {
            locC.customInt3 = iD;
            NetBenchPacket.MessageType mType = NetBenchPacket.MessageType.Client_SetCustomInt3;
            netBench.SendReliableFile(new NetBenchPacket()
            {
                msgType = mType,
                data1 = netBench.SerializeData(iD).ToArray(),
                from = netBench.myClientID,
                to = -2
            });
        }
    }
    public void SetMyScore(int iD)
    {
        NetBenchClient locC = this.localClient;
        if (locC != null)
        {
            locC.customInt1 = iD;
            NetBenchPacket.MessageType mType = NetBenchPacket.MessageType.Client_SetCustomInt1;
            netBench.SendReliableFile(new NetBenchPacket()
            {
                msgType = mType,
                data1 = netBench.SerializeData(iD).ToArray(),
                from = netBench.myClientID,
                to = -2
            });
        }
    }
    public void SetMyDefeats(int iD)
    {
        NetBenchClient locC = this.localClient;
        if (locC != null)
        {
            locC.customInt2 = iD;
            NetBenchPacket.MessageType mType = NetBenchPacket.MessageType.Client_SetCustomInt2;
            netBench.SendReliableFile(new NetBenchPacket()
            {
                msgType = mType,
                data1 = netBench.SerializeData(iD).ToArray(),
                from = netBench.myClientID,
                to = -2
            });
        }
    }
    /// <summary>
    /// Counts FixedUpdate steps. The ghost check runs when it reaches 120 — 2.4 s at Unity's
    /// default 0.02 s fixed step — and counting restarts from 0 while loading or in minimal mode.
    /// </summary>
    int ghostedMechsTimer;
    public void FixedUpdate()
    {
        if (!Main.loadingWorld && !Main.minimal)
        {
            ghostedMechsTimer += 1;
            if (ghostedMechsTimer == 120)
            {
                //Check for ghosted mechs.
                List<NetBenchClient> clientsToSendNags = null;
                foreach(NetBenchClient cl in netBench.clients.Values)
                {
                    // Nags every other client in this non-lobby shard that has no Networked mech
                    // here. That client answers NagPlayer by respawning its player mech on this
                    // client.
                    if(cl.shardChannel == netBench.myShardChannel && cl.id != netBench.myClientID && cl.shardChannel != 0)
                    {
                        bool foundMechForClient = false;
                        foreach(Mech m in reader.mechs)
                        {
                            if(m.controlMode == Mech.ControlMode.Networked && m.myNetworkController.myClientData == cl)
                            {
                                foundMechForClient = true;
                            }
                        }
                        if (!foundMechForClient)
                        {
                            if (clientsToSendNags == null) clientsToSendNags = new List<NetBenchClient>();
                            clientsToSendNags.Add(cl);
                        }
                    }
                }
                if(clientsToSendNags != null)
                {
                    foreach(NetBenchClient cl in clientsToSendNags)
                    {
                        NBPCustomData nagPacket = new NBPCustomData();
                        nagPacket.dType = DataType.NagPlayer;
                        NetBenchPacket packet = new NetBenchPacket();
                        packet.data1 = nagPacket.sequenced;
                        packet.from = netBench.myClientID;
                        packet.to = cl.id;
                        netBench.SendReliableFile(packet);
                    }
                }
                //Check for AI nags
                List<CustomAreaMechSpawner> unservedSpawners = null;
                foreach(CustomAreaMechSpawner cmek in customAMekSpawn.Values)
                {
                    // Spawners in this shard owned by another client but with no bot mech here get
                    // a NagForBot to their owner, carrying the spawner pdu id and this client's
                    // id.
                    if (cmek.pdu.shardChannel == netBench.myShardChannel && cmek.deployedBy != -1 && cmek.deployedBy != netBench.myClientID)
                    {
                        bool foundMechForClient = false;
                        foreach (Mech m in reader.mechs)
                        {
                            if ((m.controlMode == Mech.ControlMode.NetAIRemote || m.controlMode == Mech.ControlMode.NetAILocal) && m.localCamek == cmek)
                            {
                                foundMechForClient = true;
                            }
                        }
                        if (!foundMechForClient)
                        {
                            if (unservedSpawners == null) unservedSpawners = new List<CustomAreaMechSpawner>();
                            unservedSpawners.Add(cmek);
                        }
                    }
                }
                if(unservedSpawners != null)
                {
                    foreach(CustomAreaMechSpawner camec in unservedSpawners)
                    {
                        NBPCustomData nagPacket = new NBPCustomData();
                        nagPacket.dType = DataType.NagForBot;
                        MemoryStream stream = new MemoryStream();
                        using (BinaryWriter binaryWriter = new BinaryWriter(stream))
                        {
                            binaryWriter.Write(camec.pdu.id);
                            binaryWriter.Write(netBench.myClientID);
                        }
                        nagPacket.data = stream.ToArray();
                        NetBenchPacket packet = new NetBenchPacket();
                        packet.data1 = nagPacket.sequenced;
                        packet.from = netBench.myClientID;
                        packet.to = camec.deployedBy;
                        netBench.SendReliableFile(packet);
                    }
                }

                ghostedMechsTimer = 0;
            }
        }else
        {
            ghostedMechsTimer = 0;
        }

    }
    /// <summary>
    /// Asks the server to remove the area's spawners and nodes, then the area itself. The local
    /// dictionaries are changed by the PersistentDataRemove handler in Update, not here.
    /// </summary>
    internal void RemoveCustomArea(CustomAreaData area)
    {
        RemoveAllCustomMekSpawnersFromArea(area);
        RemoveAllNetZNodesFromArea(area);
        netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = netBench.SerializeData(area.pdu.id).ToArray(), from = netBench.myClientID });
    }

    internal void RemoveAllCustomMekSpawnersFromArea(CustomAreaData area)
    {
        foreach(CustomAreaMechSpawner camec in customAMekSpawn.Values)
        {
            // A spawner belongs to an area when its shard channel equals the area ID.
            if(camec.pdu.shardChannel == area.ID)
            {
                netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = netBench.SerializeData(camec.pdu.id).ToArray(), from = netBench.myClientID });
            }
        }
    }
    internal void RemoveAllNetZNodesFromArea(CustomAreaData area)
    {
        int removed = 0;
        // Deserializes every persistent entry to find node states in this area's shard, and
        // requests removal of each one.
        foreach(NetBenchPersistentData data in netBench.persistentData.Values)
        {
            if(netBench.DeserializeData(data.data0) is NetworkedZNodeState && data.shardChannel == area.ID)
            {
                removed++;
                netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = netBench.SerializeData(data.id).ToArray(), from = netBench.myClientID });
            }
        }
    }

    internal void ReleaseNetworkedDependencies()
    {
        ReleaseBotDeployment();
        ReleaseOpPointDeployment();
    }

    internal void NetAdminLogin(string rest)
    {
        // Sends the given text as a login request unless already admin. A GRarrayConvert reply
        // sets admin.
        if(!admin && networked)
        {
            NetBenchPacket nbP = new NetBenchPacket();
            nbP.msgType = NetBenchPacket.MessageType.RQusConvArray;
            nbP.data1 = reader.network.SerializeData(rest).ToArray();
            reader.network.SendReliableFile(nbP);
        }
    }
    internal void ConsoleCommands(string mainCommand, string rest)
    {
        string areaErr = "Area was not created!";
        string formErroMssg = "Invalid format!";
        NetBench network = reader.network;
        // Commands match case-sensitively. Most area* commands change newAreaData and report
        // areaErr when no composition has been started.
        switch (mainCommand)
        {
            case "ressrv":
                {
                    NetBenchPacket nbP = new NetBenchPacket();
                    nbP.msgType = NetBenchPacket.MessageType.RestartSession;
                    nbP.from = network.myClientID;
                    network.SendReliableFile(nbP);
                    break;
                }                
            case "killsrv":
                {
                    NetBenchPacket nbP = new NetBenchPacket();
                    nbP.msgType = NetBenchPacket.MessageType.ExpireSession;
                    nbP.from = network.myClientID;
                    network.SendReliableFile(nbP);
                    break;
                }
            case "readbatch":
                MainUI.ConsoleAddLine("Attempting to read batch file: " + rest);
                if (rest == null || rest == "") break;
                // The file name is relative to Application.persistentDataPath. Each line runs
                // through the console in order, so one batch file can call another.
                string path = Application.persistentDataPath + "/" + rest;
                if (File.Exists(path))
                {
                    string[] batchLines = File.ReadAllLines(path);
                    foreach (string line in batchLines)
                    {
                        MainUI.ConsoleExecute(line);
                    }
                }
                else MainUI.ConsoleAddLine("File does not exist!");
                break;
            case "newareadata":
                // Starts a fresh composition, replacing any that has not been submitted.
                newAreaData = new CustomAreaData();
                newAreaData.name = rest;
                MainUI.ConsoleAddLine("Area data write began.");
                break;
            case "areaton":
                if (newAreaData != null)
                {
                    // float.TryParse assigns 0 to the field when parsing fails. A bad value
                    // therefore still overwrites the previous setting with 0 while the error is
                    // printed. Parsing uses the current culture's decimal separator.
                    if (float.TryParse(rest, out newAreaData.tonnage))
                    {
                        MainUI.ConsoleAddLine("Max area tonnage set to " + newAreaData.tonnage.ToString());
                    }
                    else MainUI.ConsoleAddLine(formErroMssg);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "arealowton":                
                if (newAreaData != null)
                {
                    if (float.TryParse(rest, out newAreaData.lowTonnageLimit))
                    {
                        MainUI.ConsoleAddLine("Min area tonnage set to " + newAreaData.lowTonnageLimit.ToString());
                    }
                    else MainUI.ConsoleAddLine(formErroMssg);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areafogstart":
                if (newAreaData != null)
                {
                    if (float.TryParse(rest, out newAreaData.fogStart))
                    {
                        MainUI.ConsoleAddLine("Area fog start set to " + newAreaData.fogStart.ToString());
                    }
                    else MainUI.ConsoleAddLine(formErroMssg);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areafogend":
                if (newAreaData != null)
                {
                    if (float.TryParse(rest, out newAreaData.fogEnd))
                    {
                        MainUI.ConsoleAddLine("Area fog end set to " + newAreaData.fogEnd.ToString());
                    }
                    else MainUI.ConsoleAddLine(formErroMssg);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areafoghstart":
                if (newAreaData != null)
                {
                    if (float.TryParse(rest, out newAreaData.fogHeightStart))
                    {
                        MainUI.ConsoleAddLine("Area fog height start set to " + newAreaData.fogHeightStart.ToString());
                    }
                    else MainUI.ConsoleAddLine(formErroMssg);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areafoghend":
                if (newAreaData != null)
                {
                    if (float.TryParse(rest, out newAreaData.fogHeightEnd))
                    {
                        MainUI.ConsoleAddLine("Area fog height end set to " + newAreaData.fogHeightEnd.ToString());
                    }
                    else MainUI.ConsoleAddLine(formErroMssg);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areaspawnpointteam":
                {
                    // Format: x,y,z,radius,team,group, with an optional face flag as a seventh
                    // field. The team is matched case-insensitively against IFF short names. This
                    // creates a networked op point directly and does not need a composed area.
                    // Fewer than six fields does nothing.
                    string[] parsings = rest.Split(',');

                    if (parsings.Length >= 6)
                    {
                        Vector3 pos = new Vector3();
                        float.TryParse(parsings[0], out pos.x);
                        float.TryParse(parsings[1], out pos.y);
                        float.TryParse(parsings[2], out pos.z);

                        float radius;
                        float.TryParse(parsings[3], out radius);

                        int teamID = -1;
                        string team = parsings[4].ToLowerInvariant();
                        foreach (KeyValuePair<int, IFF> pair in IFF.teams)
                        {
                            if (pair.Value.shortName.ToLowerInvariant() == team)
                            {
                                teamID = pair.Key;
                                break;
                            }
                        }

                        int group = -1;
                        int.TryParse(parsings[5], out group);

                        bool face = false;
                        if(parsings.Length >= 7)
                        bool.TryParse(parsings[6], out face);
                        if (teamID != -1)
                        {
                            OpPoint.NetOpPointCreate(pos, radius, teamID, face, group);
                        }else
                        {
                            MainUI.ConsoleAddLine("Team not defined " + team);
                        }
                    }
                    break;
                }
            case "areaspawnpoint":
                if (newAreaData != null)
                {
                    string[] parsings = rest.Split(',');
                    // Three or four fields; only the first three are read. The spawn point array
                    // grows by one per call. Example: 2 existing points become a new array of 3
                    // with this point last.
                    if (parsings.Length == 3 || parsings.Length == 4)
                    {
                        SerVector3 sVector = new SerVector3();
                        float.TryParse(parsings[0], out sVector.x);
                        float.TryParse(parsings[1], out sVector.y);
                        float.TryParse(parsings[2], out sVector.z);

                        if (newAreaData.spawnPoints == null)
                        {
                            SerVector3[] nyL = new SerVector3[1];
                            nyL[nyL.Length - 1] = sVector;
                            newAreaData.spawnPoints = nyL;
                        }
                        else
                        {
                            SerVector3[] nyL = new SerVector3[newAreaData.spawnPoints.Length + 1];
                            newAreaData.spawnPoints.CopyTo(nyL, 0);
                            nyL[nyL.Length - 1] = sVector;
                            newAreaData.spawnPoints = nyL;
                        }
                    }
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areavisible":
                // One field sets the composed area's visibility; hidden is the inverse of the
                // value given. Two fields, id,bool, change an already registered area and resend
                // it. Example: "5,false" hides area 5. That form is refused while an area is being
                // composed.
                string[] parsing = rest.Split(',');
                if (parsing.Length == 1)
                {
                    CustomAreaData areaLocal = newAreaData;
                    bool visLocal = false;
                    bool.TryParse(parsing[0], out visLocal);
                    if (areaLocal != null)
                    {
                        areaLocal.hidden = !visLocal;
                    }
                }else if (parsing.Length == 2)
                {
                    if (newAreaData == null)
                    {
                        int viableID = -1;
                        int.TryParse(parsing[0], out viableID);
                        if (viableID != -1)
                        {
                            CustomAreaData desiredArea = null;
                            foreach (CustomAreaData cArea in reader.netBenchWrapper.customAreas.Values)
                            {
                                if (cArea.ID == viableID)
                                {
                                    desiredArea = cArea;
                                    break;
                                }
                            }
                            if (desiredArea == null)
                            {
                                MainUI.ConsoleAddLine("Incorrect area ID: " + viableID.ToString());
                            }else
                            {
                                bool areaVisible = false;
                                if (bool.TryParse(parsing[1], out areaVisible))
                                {
                                    desiredArea.hidden = !areaVisible;
                                    desiredArea.RepackageAndSend();
                                }else
                                {
                                    MainUI.ConsoleAddLine("Incorrect boolean specified. Use True or False.");
                                }
                            }

                        }else
                        {
                            MainUI.ConsoleAddLine("Incorrect ID format specified. Use an integer number.");
                        }

                    }else
                    {
                        MainUI.ConsoleAddLine("You can't use this command while composing an area.");
                    }
                }
                break;
            case "areageo":
                if (newAreaData != null)
                {
                    int geoID = 1;
                    // Accepted range is 1 to 6; anything else is ignored. A value that fails to
                    // parse becomes 0 and is ignored too.
                    int.TryParse(rest, out geoID);
                    if(geoID >= 1 && geoID <= 6)
                    {
                        newAreaData.basedOnWorldID = geoID;
                    }
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areadel":
                {
                    int areaID = -1;
                    // Looks up by area ID but removes by the area's pdu id. An unknown ID does
                    // nothing, and a value that fails to parse is treated as ID 0.
                    int.TryParse(rest, out areaID);
                    CustomAreaData area = null;
                    reader.netBenchWrapper.customAreas.TryGetValue(areaID, out area);
                    if(area != null)
                    {
                        network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = network.SerializeData(area.pdu.id).ToArray(), from = network.myClientID });
                        MessageBox.QuickMessageBox("Attempted to delete " + area.name);
                    }
                    break;
                }
            case "areatemp":
                if (newAreaData != null)
                {
                    float.TryParse(rest, out newAreaData.temperature);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areaforceid":
                if (newAreaData != null)
                {
                    int.TryParse(rest, out newAreaData.ID);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areafog":
                if (newAreaData != null)
                {
                    string[] parsings = rest.Split(',');
                    // Three components on a 0–255 scale are stored as 0–1. Example: "255,128,0"
                    // becomes (1, about 0.502, 0). The sun angle, sun and ambient commands below
                    // parse the same way.
                    if (parsings.Length == 3)
                    {
                        SerVector3 sVector = new SerVector3();
                        float.TryParse(parsings[0], out sVector.x);
                        float.TryParse(parsings[1], out sVector.y);
                        float.TryParse(parsings[2], out sVector.z);
                        sVector.x /= 255;
                        sVector.y /= 255;
                        sVector.z /= 255;

                        newAreaData.customFog = true;
                        newAreaData.cFog = sVector;
                    }
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areasunangle":
                if (newAreaData != null)
                {
                    string[] parsings = rest.Split(',');
                    // Writes the same customSun and cSun fields as areasun, including the division
                    // by 255.
                    if (parsings.Length == 3)
                    {
                        SerVector3 sVector = new SerVector3();
                        float.TryParse(parsings[0], out sVector.x);
                        float.TryParse(parsings[1], out sVector.y);
                        float.TryParse(parsings[2], out sVector.z);
                        sVector.x /= 255;
                        sVector.y /= 255;
                        sVector.z /= 255;

                        newAreaData.customSun = true;
                        newAreaData.cSun = sVector;
                    }
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areasun":
                if (newAreaData != null)
                {
                    string[] parsings = rest.Split(',');
                    if (parsings.Length == 3)
                    {
                        SerVector3 sVector = new SerVector3();
                        float.TryParse(parsings[0], out sVector.x);
                        float.TryParse(parsings[1], out sVector.y);
                        float.TryParse(parsings[2], out sVector.z);
                        sVector.x /= 255;
                        sVector.y /= 255;
                        sVector.z /= 255;

                        newAreaData.customSun = true;
                        newAreaData.cSun = sVector;
                    }
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areaamb":
                if (newAreaData != null)
                {
                    string[] parsings = rest.Split(',');
                    if (parsings.Length == 3)
                    {
                        SerVector3 sVector = new SerVector3();
                        float.TryParse(parsings[0], out sVector.x);
                        float.TryParse(parsings[1], out sVector.y);
                        float.TryParse(parsings[2], out sVector.z);
                        sVector.x /= 255;
                        sVector.y /= 255;
                        sVector.z /= 255;

                        newAreaData.customAmbient = true;
                        newAreaData.cAmb = sVector;
                    }
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areatimelimit":
                if (newAreaData != null)
                {
                    float.TryParse(rest, out newAreaData.timeLimit);
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areahotdrop":
                if (newAreaData != null)
                {
                    bool.TryParse(rest, out newAreaData.hotDrop);
                    // Turning hot drop off also clears launched.
                    if(!newAreaData.hotDrop) newAreaData.launched = false;
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "areasubmit":
                if (newAreaData != null)
                {
                    // Areas are allocated in lobby shard 0, owned by this client, with the time
                    // limit as the entry's life. The composition is cleared right after sending.
                    // The area appears in customAreas only when the server's confirmation is
                    // handled in Update.
                    NetBenchPersistentData dat = new NetBenchPersistentData();
                    dat.shardChannel = 0;
                    dat.data0 = network.SerializeData(newAreaData).ToArray();
                    dat.life = newAreaData.timeLimit;
                    dat.owner = network.myClientID;
                    NetBenchPacket nbp = new NetBenchPacket();
                    nbp.msgType = NetBenchPacket.MessageType.AllocationRequest;
                    nbp.data1 = network.SerializeData(dat).ToArray();
                    network.SendReliableFile(nbp);
                    newAreaData = null;
                    MainUI.ConsoleAddLine("Area data write ended and submit to server.");
                }
                else MainUI.ConsoleAddLine(areaErr);
                break;
            case "strdatadel":
                // Marks the pdu of every known node state in every shard and starts the throttled
                // removal. Nothing happens while a flush is already running.
                if (!flushingPDUS)
                {
                    foreach (Dictionary<string, NetworkedZNodeState> nStates in reader.netBenchWrapper.netZNodes.Values)
                    {
                        foreach (NetworkedZNodeState nState in nStates.Values)
                        {
                            MarkForDeletion(nState.pdu);
                        }
                    }
                    CleanupRutine_Process();
                }
                break;
        }
    }
    internal void MarkForDeletion(NetBenchPersistentData pdu)
    {
        // Null entries and duplicates are ignored. Marks made during a flush are ignored rather
        // than queued.
        if (!flushingPDUS && pdu != null && !cleanupList.Contains(pdu))
        {
            cleanupList.Add(pdu);
        }
    }
    private List<NetBenchPersistentData> cleanupList = new List<NetBenchPersistentData>();
    /// <summary>
    /// The flag keeps more than one flush from running at a time.
    /// </summary>
    internal void CleanupRutine_Process()
    {
        if (!flushingPDUS)
        {
            StartCoroutine(CleanupRutine());
        }
    }
    internal bool flushingPDUS;
    /// <summary>
    /// Sends one removal request every 1/16 s, 16 per second. Example: 32 marked entries take about
    /// 2 s. A disconnect stops the sends early, but the list is still cleared and the flag reset.
    /// </summary>
    System.Collections.IEnumerator CleanupRutine()
    {
        flushingPDUS = true;
        foreach(NetBenchPersistentData pdu in cleanupList)
        {
            if(networked == false)
            {
                break;
            }
            reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = reader.network.SerializeData(pdu.id).ToArray(), from = reader.network.myClientID });
            yield return new WaitForSeconds(1f / 16f);
        }
        cleanupList.Clear();
        flushingPDUS = false;
        yield return null;
    }
    internal OpPoint selectedStartOpPoint;
    /// <summary>
    /// Broadcasts to −2 as a Data packet. Receivers reach the ChatAll handler through the
    /// forwarding path, since Data has no case of its own. The text is sent as ASCII.
    /// </summary>
    internal void SendChatAll(string text)
    {
        NetBenchPacket nbp = new NetBenchPacket();
        nbp.to = -2;
        nbp.from = reader.network.myClientID;
        nbp.msgType = NetBenchPacket.MessageType.Data;

        NBPCustomData pDat = new NBPCustomData();
        pDat.data = System.Text.Encoding.ASCII.GetBytes(text);
        pDat.dType = DataType.ChatAll;
        nbp.data1 = pDat.sequenced;

        reader.network.SendReliableFile(nbp);
    }
}
