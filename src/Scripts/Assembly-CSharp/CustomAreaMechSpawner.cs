/*
 * Describes one networked AI mech spawn by chassis, variant, position and team index, tied to a
 * persistent-data entry whose owner is the client that runs it. ManageAvailableMechs walks the
 * spawners in this client's shard channel and asks to take over those with no owner or an owner
 * missing from the client map. TakeOverByID turns that into a donate, claim or release packet.
 * ReDeploy then rebinds a net AI mech already carrying the same entry id, or spawns a fresh local
 * one when this client is the owner.
 */
using Mech3DotNet;
using System;
using UnityEngine;

[Serializable]
public class CustomAreaMechSpawner
{
    public Mech.Chassis chassis;
    public string variantName;
    public SerVector3 spawnLocation;
    public int iff;

    /// <summary>
    /// Not serialized; TakeOverByID and ReDeploy dereference it, so it must be attached after
    /// deserialization.
    /// </summary>
    [NonSerialized] public NetBenchPersistentData pdu;

    /// <summary>
    /// Swaps the y and z axes of the stored position, e.g. stored (4, 10, 7) gives (4, 7, 10).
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
    /// Gives the owner client ID from the entry, or -1 when no entry is attached. An attached entry
    /// can also report -1 itself, and ManageAvailableMechs treats both cases as free.
    /// </summary>
    public int deployedBy
    {
        get
        {
            if(pdu != null)
            {
                return pdu.owner;
            }
            else return -1;
        }
    }
    internal void TakeOverByID(int newOwnerID)
    {
        TakeOverByID(pdu, newOwnerID);
    }
    /// <summary>
    /// Only sends a request and never edits pdu.owner here, so deployedBy still reports the old
    /// owner right after this call.
    /// </summary>
    internal static void TakeOverByID(NetBenchPersistentData pdu, int newOwnerID)
    {
        var main = Main.reader;
        if (newOwnerID != -1)
        {
            // When this client already owns the entry it can hand it straight over, so the
            // donation is addressed to newOwnerID. Otherwise it broadcasts a claim, which carries
            // only the entry id and the sender.
            if (pdu.owner == main.network.myClientID)
            {
                NetBenchPacket p = new NetBenchPacket
                {
                    msgType = NetBenchPacket.MessageType.DonatePDU,
                    data1 = main.network.SerializeData(pdu.id).ToArray(),
                    from = main.network.myClientID,
                    to = newOwnerID
                };
                main.network.SendReliableFile(p, 1);

            }
            else
            {
                NetBenchPacket p = new NetBenchPacket
                {
                    msgType = NetBenchPacket.MessageType.ClaimPDU,
                    data1 = main.network.SerializeData(pdu.id).ToArray(),
                    from = main.network.myClientID,
                    to = -2
                };
                main.network.SendReliableFile(p, 1);
            }
        }
        else
        {
            //force release pdu
            if (pdu.owner != -1)
            {
                NetBenchPacket p = new NetBenchPacket
                {
                    msgType = NetBenchPacket.MessageType.ReleasePDU,
                    data1 = main.network.SerializeData(pdu.id).ToArray(),
                    from = main.network.myClientID,
                    to = -2
                };
                main.network.SendReliableFile(p, 1);
            }
        }
    }

    internal static void ManageAvailableMechs()
    {
        var main = Main.reader;
        var w = main.netBenchWrapper;
        var nb = main.network;
        // Entries in other shard channels are skipped, so a client only takes over spawners of the
        // channel it is in.
        foreach (var camek in w.customAMekSpawn.Values)
        {
            if(camek.pdu.shardChannel == nb.myShardChannel)
            {
                bool iLeadThisCamek = false;

                // A spawner is free to take when it has no owner or its owner is absent from the
                // client map, e.g. owner 5 when client 5 is not listed.
                if (camek.deployedBy == -1)
                {
                    iLeadThisCamek = true;
                }
                else
                {
                    //map fetching could be deffered to when it's time to take over

                    if (!nb.clients.ContainsKey(camek.deployedBy))
                    {
                        iLeadThisCamek = true;
                    }
                }

                if (iLeadThisCamek)
                {
                    // Because ownership isn't changed locally, the same spawner is claimed again
                    // on each call until its entry reports a listed owner.
                    camek.TakeOverByID(nb.myClientID);
                }
            }
        }
    }

    /// <summary>
    /// With whileLoading set, the entry's channel is compared against Main.worldIDUnsafe instead of
    /// myShardChannel.
    /// </summary>
    internal void ReDeploy(bool whileLoading = false)
    {
        var main = Main.reader;
        var nb = main.network;
        int channel = nb.myShardChannel;
        if(whileLoading)
        {
            channel = Main.worldIDUnsafe;
        }
        Mech spawningMech = null;
        // pdu is dereferenced here, so it must be attached before ReDeploy runs.
        if(pdu.shardChannel == channel)
        {
            //list through all mechs
            foreach (var m in main.mechs)
            {
                // Only net AI mechs are matched, by entry id rather than object reference, so a
                // mech holding another deserialized copy of this spawner is found. When several
                // mechs match, the last one wins.
                switch (m.controlMode)
                {
                    case Mech.ControlMode.NetAILocal:
                    case Mech.ControlMode.NetAIRemote:
                        if(pdu != null)//NetBenchPersistentData
                        {
                            if (m.localCamek.pdu.id == pdu.id)
                            {
                                spawningMech = m;
                            }
                        }
                        break;
                }
            }
            //check if active mech already exists
            if (spawningMech == null)
            {
                // With no matching mech, only the owner spawns one; for any other owner, including
                // -1, nothing is created here.
                if (deployedBy == nb.myClientID)
                {
                    // Looks up the variant by chassis and then by name, and picks the team by
                    // using iff as an index into IFF.teams.
                    VariantMini v = MainUI.MechLab.allVariants[chassis][variantName];
                    Mech.SpawnNetAILocal(v, IFF.teams[iff], spawnLocation, this);
                }
            }
            else
            {
                //a mech is already spawning this camek

                //ensure the owner is connected
                NetBenchClient owner = null;
                // An existing mech is rebound only if its owner is in the client map; an unowned
                // spawner, or one whose owner is missing, leaves the mech as it is.
                if(nb.clients.TryGetValue(deployedBy, out owner))
                {
                    //make sure id is reset
                    spawningMech.ResetSubID(true);

                    //update camek in mech to update name
                    spawningMech.localCamek = this;
                    if (deployedBy == nb.myClientID)
                    {
                        //local owner, pretend this is a local camek to ease code brancheing
                        spawningMech.controlMode = Mech.ControlMode.NetAILocal;
                    }
                    else
                    {
                        //someone else is deploying and is connected, enable remote camek
                        spawningMech.controlMode = Mech.ControlMode.NetAIRemote;

                        //set client for remote controls
                        spawningMech.myNetworkController.myClientData = owner;
                    }
                }
            }
        }
    }
}
