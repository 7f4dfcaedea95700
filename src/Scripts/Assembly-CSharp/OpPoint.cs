/*
 * Represents a map point with position, facing angle, current and starting team index, deploy
 * progress and a contested flag, shared between clients through a persistent-data entry.
 * NetOpPointCreate builds a new point owned by this client and sends an allocation request.
 * ForceNetUpdate pushes edits, and ManageAvailableDropnodes claims unowned or orphaned points in
 * this shard channel through the spawner's static TakeOverByID. ReDeploy binds a matching
 * OpPointNode to this instance or spawns a local or remote node. Destroy removes those nodes and
 * drops the point from the shared table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Debug;

[Serializable]
public class OpPoint
{
    public SerVector3 spawnLocation;
    public float angle;
    public int iff;
    public int iffOriginal;
    public float deployProgress = 1;
    public bool contested = true;
    public string name = "Op Point";

    [NonSerialized] public NetBenchPersistentData pdu;

    /// <summary>
    /// Uses the same y/z swap as the spawner, e.g. stored (4, 10, 7) gives (4, 7, 10).
    /// </summary>
    public Vector3 spawnLocationUI
    {
        get
        {
            Vector3 location = (Vector3)spawnLocation;
            return new Vector3(location.x, location.z, location.y);
        }
    }

    /// <summary>
    /// Gives the owner client ID from the entry, or -1 when no entry is attached.
    /// </summary>
    public int deployedBy
    {
        get
        {
            if (pdu != null)
            {
                return pdu.owner;
            }
            else return -1;
        }
    }


    /// <summary>
    /// Delegates to the spawner's static TakeOverByID, so the same donate, claim and release rules
    /// apply to op points.
    /// </summary>
    internal void TakeOverByID(int myClientID)
    {
        CustomAreaMechSpawner.TakeOverByID(pdu, myClientID);
    }

    internal void ForceNetUpdate()
    {
        var main = Main.reader;

        // Refreshes the locally held copy so the entry matches what is broadcast below.
        pdu.data0 = main.network.SerializeData(this).ToArray();

        List<byte[]> dataSegments = new List<byte[]>();
        // Uses the same layout as CustomAreaData.RepackageAndSend: the entry id, a zero int, then
        // the object serialized a second time.
        dataSegments.Add(BitConverter.GetBytes(pdu.id));
        dataSegments.Add(BitConverter.GetBytes(0));
        dataSegments.Add(main.network.SerializeData(this).ToArray());
        var outerObjectData = MainUI.JoinArray(dataSegments);

        var patch = new NetBenchPacket
        {
            msgType = NetBenchPacket.MessageType.PersistentDataPatch,
            data1 = outerObjectData,
            from = main.network.myClientID,
            to = -2
        };
        main.network.SendReliableFile(patch, 1);
    }

    internal static void ManageAvailableDropnodes()
    {
        var main = Main.reader;
        var w = main.netBenchWrapper;
        var nb = main.network;
        // Mirrors ManageAvailableMechs for op points: only points in this shard channel are
        // considered, and only those with no owner or an owner absent from the client map are
        // claimed.
        foreach (var customOpPoint in w.customOpPoints.Values)
        {
            if (customOpPoint.pdu.shardChannel == nb.myShardChannel)
            {
                bool iLeadThisCamek = false;

                if (customOpPoint.deployedBy == -1)
                {
                    iLeadThisCamek = true;
                }
                else
                {
                    //map fetching could be deffered to when it's time to take over

                    if (!nb.clients.ContainsKey(customOpPoint.deployedBy))
                    {
                        iLeadThisCamek = true;
                    }
                }

                if (iLeadThisCamek)
                {
                    customOpPoint.TakeOverByID(nb.myClientID);
                }
            }
        }
    }


    /// <summary>
    /// whileLoading swaps the channel for Main.worldIDUnsafe, as in the spawner's ReDeploy.
    /// </summary>
    internal void ReDeploy(bool whileLoading = false)
    {
        var main = Main.reader;
        var nb = main.network;
        OpPointNode spawningNode = null;
        int shard = nb.myShardChannel;
        if(whileLoading)
        {
            shard = Main.worldIDUnsafe;
        }
        if (pdu.shardChannel == shard)
        {
            //list through all spawning nodes
            foreach (var n in main.opPointNodes)
            {
                // Unlike the spawner, this compares entry objects with == rather than comparing
                // their ids.
                switch (n.controlMode)
                {
                    case Mech.ControlMode.NetAILocal:
                    case Mech.ControlMode.NetAIRemote:
                        if (pdu != null)//NetBenchPersistentData
                        {
                            if (n.localOpPoint.pdu == pdu)
                            {
                                spawningNode = n;
                            }
                        }
                        break;
                }
            }

            //check if active mech already exists
            if (spawningNode == null)
            {
                // Unlike the spawner, a missing node is created for any owner: a local node when
                // this client owns the point, a remote one otherwise. An unowned point gets no
                // node.
                if (deployedBy != -1)
                {
                    if (deployedBy == nb.myClientID)
                    {
                        OpPointNode.SpawnNetAILocal((Vector3)spawnLocation, this);
                    }
                    else
                    {
                        OpPointNode.SpawnNetAIRemote((Vector3)spawnLocation, this);
                    }
                }
            }
            else
            {
                //a node is already spawning the mech

                //ensure the owner is connected
                NetBenchClient owner = null;
                // An existing node is rebound only while its owner is in the client map.
                if (nb.clients.TryGetValue(deployedBy, out owner))
                {
                    spawningNode.localOpPoint = this;
                    if (deployedBy == nb.myClientID)
                    {
                        spawningNode.controlMode = Mech.ControlMode.NetAILocal;
                    }
                    else
                    {
                        spawningNode.controlMode = Mech.ControlMode.NetAIRemote;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A shard of -1 selects this client's current shard channel. Nothing is registered locally;
    /// only an allocation request is sent, carrying the serialized point with this client as owner.
    /// </summary>
    internal static void NetOpPointCreate(Vector3 position, float angle, int chosenTeam, bool contested, int shard = -1)
    {
        OpPoint op = new OpPoint();
        op.iff = chosenTeam;
        op.iffOriginal = chosenTeam;
        op.spawnLocation = (SerVector3)position;
        op.contested = contested;

        NetBenchPersistentData pdu = new NetBenchPersistentData();
        if(shard == -1)
        {
            pdu.shardChannel = Main.reader.network.myShardChannel;
        }
        else
        {
            pdu.shardChannel = shard;
        }

        pdu.data0 = Main.reader.network.SerializeData(op).ToArray();
        pdu.owner = Main.reader.network.myClientID;

        NetBenchPacket p = new NetBenchPacket();
        p.msgType = NetBenchPacket.MessageType.AllocationRequest;
        p.data1 = Main.reader.network.SerializeData(pdu).ToArray();
        p.from = Main.reader.network.myClientID;

        Main.reader.netBenchWrapper.netBench.SendReliableFile(p, 1);
    }
    /// <summary>
    /// Removes every node bound to this instance, then deletes the point's entry from
    /// customOpPoints by id and logs an error when that entry is absent.
    /// </summary>
    internal void Destroy()
    {
        var main = Main.reader;
        // Iterates over a copy because removing from opPointNodes while enumerating it directly
        // would break the enumeration.
        OpPointNode[] searchingNodes = new OpPointNode[main.opPointNodes.Count];
        main.opPointNodes.CopyTo(searchingNodes, 0);
        foreach (var node in searchingNodes)
        {
            //check if op point is being deployed by this node
            if (node.localOpPoint == this)
            {
                //kill node
                UnityEngine.Object.Destroy(node.gameObject);
                // Unity destroys the object only at the end of the frame, so the list entry and
                // the back-reference are cleared now to stop further matches.
                main.opPointNodes.Remove(node);
                node.localOpPoint = null;
            }
        }
        // The node cleanup above runs even without an entry; removing the table entry needs both
        // the entry and the wrapper.
        if (pdu != null && main.netBenchWrapper != null)
        {
            //check and clear op point from the shared op point database
            if (main.netBenchWrapper.customOpPoints.ContainsKey(pdu.id))
            {
                main.netBenchWrapper.customOpPoints.Remove(pdu.id);
            }
            else
            {
                LogError("No entry found for OpPoint index: " + pdu.id);
            }
        }
    }
}
