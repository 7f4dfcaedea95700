/*
 * Turns this mech's state into NetBench packets and keeps the power, heat, target and firepoint
 * state those packets report. Network_Packet wraps a payload with a type tag and myNetSubID, sent
 * from this client to a destiny client; payloads are built with BinaryWriter and mostly sent with
 * SendReliableFile. SendVariantAndRespawnData sends a full snapshot: the variant parts ending in a
 * compile trigger, then the flag, weapon and target packets, then a forced state bundle. Setters
 * for power, the movement needs and the target send their own packets on a real change when this
 * is a networked local mech. Firepoint lists are built lazily from the mech definition and handed
 * out in turn, and the heat setter drives alarms, forced shutdowns and heat damage to criticals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mech3DotNet;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

//------------------------------------------------------------------------------
// This class is a susbtitue for MechLib 'Mech' class in original MP implementation

public partial class Mech : MonoBehaviour
{
    #region Network component to Mech class

    /// <summary>
    /// Sends two reliable packets in a fixed order: DamageData, then KnockData, both tagged with
    /// myNetSubID and addressed to destiny. myNetworkController and its client data are read
    /// without a check, so they must be set before this is called.
    /// </summary>
    public void Network_DamageSend(float damage, Vector3 knock, Critical.ArmorPointLocation part, Vector3 locPoint, int destiny = -2)
    {
        NBPCustomData req = new NBPCustomData();
        req.dType = NetWrapper.DataType.DamageData;
        req.subID = myNetSubID;

        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            /*
             * CLIENT ID
             * COLLISION ID
             * DAMAGE AMOUNT
             * ARMOR PART TYPE
            */
            b.Write(myNetworkController.myClientData.id);
            b.Write(myNetSubID);
            b.Write(damage);
            b.Write((int)part);
        }

        // ToArray runs after the using block has disposed the writer, so every value is flushed;
        // MemoryStream.ToArray still works on a closed stream. The damage payload is 16 bytes:
        // four 4-byte values.
        req.data = str.ToArray();

        // data1 carries the serialized custom data, and from is this client's NetBench id.
        var pk = new NetBenchPacket { data1 = req.sequenced, from = world.netBenchWrapper.netBench.myClientID, to = destiny };
        netBench.SendReliableFile(pk);

        //Second part, do the knock data

        var req2 = new NBPCustomData();
        req2.dType = NetWrapper.DataType.KnockData;
        req2.subID = myNetSubID;

        MemoryStream str2 = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str2))
        {
            b.Write(myNetworkController.myClientData.id);
            b.Write(myNetSubID);

            // Knock payload, in order: client id, sub id, knock x/y/z, part as int, hit point
            // x/y/z. That is 4 + 4 + 12 + 4 + 12 = 36 bytes, and a reader must take the fields in
            // this order.
            b.Write(knock.x);
            b.Write(knock.y);
            b.Write(knock.z);
            b.Write((int)part);
            b.Write(locPoint.x);
            b.Write(locPoint.y);
            b.Write(locPoint.z);
        }

        req2.data = str2.ToArray();

        var pk2 = new NetBenchPacket { data1 = req2.sequenced, from = world.netBenchWrapper.netBench.myClientID, to = destiny };
        netBench.SendReliableFile(pk2);
    }
    /// <summary>
    /// Backing list for spacedReliablePackets. It is created on first read and never replaced, so
    /// callers always get the same list.
    /// </summary>
    List<NetBenchPacket> _spacedReliablePackets;
    public List<NetBenchPacket> spacedReliablePackets
    {
        get
        {
            if (_spacedReliablePackets == null)
            {
                _spacedReliablePackets = new List<NetBenchPacket>();
            }

            return _spacedReliablePackets;
        }
    }
    /// <summary>
    /// Queues the packet in spacedReliablePackets and does not send it; this method neither sends
    /// nor clears that list. The payload is 8 bytes: the critical's index, then the added damage.
    /// </summary>
    public void Network_CriticalHitInfo(int critIndex, float critDamageAdded, int destiny = -2)
    {
        var req = new NBPCustomData();
        req.dType = NetWrapper.DataType.CriticalHitInfo;
        req.subID = myNetSubID;

        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            b.Write(critIndex);
            b.Write(critDamageAdded);
        }

        req.data = str.ToArray();

        var pk = new NetBenchPacket { data1 = req.sequenced, from = world.netBenchWrapper.netBench.myClientID, to = destiny };

        spacedReliablePackets.Add(pk);
    }
    /// <summary>
    /// Concatenates the arrays in list order. For example, {1,2} then {3} gives {1,2,3}. A null
    /// list returns null, an empty list returns an empty array, and a null element inside the list
    /// throws when the loop reaches it.
    /// </summary>
    public static byte[] JoinArray(LinkedList<byte[]> arrays)
    {
        if (arrays != null)
        {
            System.Collections.ArrayList bytes = new System.Collections.ArrayList();

            foreach (byte[] a in arrays)
            {
                foreach (byte b in a)
                {
                    bytes.Add(b);
                }
            }

            var returned = new byte[bytes.Count];
            // Every entry was added as a byte, so copying the ArrayList into a byte[] unboxes each
            // one without a cast failure.
            bytes.CopyTo(returned);

            return returned;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Which sub-packets of the other clients are about this mech: -1 for a player's mech, the spawner's id for a bot
    /// </summary>
    public int myNetSubID = -1;

    /// <summary>
    /// Sets the sub ID again: the id of the spawner of this bot, or -1 (a player's mech)
    /// </summary>
    public void ResetSubID(bool fromCamek)
    {
        // The spawner's pdu id is used only when it was asked for and both localCamek and its pdu
        // exist; any other case falls back to -1.
        if (fromCamek && localCamek != null && localCamek.pdu != null)
        {
            myNetSubID = localCamek.pdu.id;
        }
        else
        {
            myNetSubID = -1;
        }
    }

    /// <summary>
    /// The NetBench client that drives this mech, as sub-packets name it; -1 when this mech isn't networked
    /// </summary>
    public int validNetworkID
    {
        // A remote mech reports its owning client's id only when the controller and its client
        // data exist, and -1 otherwise. A networked local mech reports this client's own id.
        get
        {
            if (remoteAIorOnlinePlayer)
            {
                if (myNetworkController != null && myNetworkController.myClientData != null)
                {
                    return myNetworkController.myClientData.id;
                }
            }
            else if (networkedLocalPlayer)
            {
                return netBench.myClientID;
            }

            return -1;
        }
    }

    // A game sub-packet about this mech: [dType][myNetSubID][data], from this client to destiny (-2: every client)
    NetBenchPacket Network_Packet(NetWrapper.DataType dType, byte[] data, int destiny)
    {
        // data may be null; Network_TriggerPacket relies on that for packets whose type is the
        // whole message.
        var req = new NBPCustomData();
        req.dType = dType;
        req.subID = myNetSubID;
        req.data = data;

        return new NetBenchPacket { data1 = req.sequenced, from = world.netBenchWrapper.netBench.myClientID, to = destiny };
    }
    public NetBenchPacket Network_TriggerPacket(NetWrapper.DataType dType, int destiny = -2)
    {
        return Network_Packet(dType, null, destiny);
    }
    /// <summary>
    /// BitConverter uses the platform's byte order, while BinaryWriter always writes little-endian.
    /// The two agree only on little-endian machines.
    /// </summary>
    public NetBenchPacket Network_IntPacket(NetWrapper.DataType dType, int value, int destiny = -2)
    {
        return Network_Packet(dType, BitConverter.GetBytes(value), destiny);
    }
    public NetBenchPacket Network_FloatPacket(NetWrapper.DataType dType, float value, int destiny = -2)
    {
        return Network_Packet(dType, BitConverter.GetBytes(value), destiny);
    }
    /// <summary>
    /// The 12-byte payload is client id, sub id and heat. The client id comes from validNetworkID,
    /// so -1 is written when this mech is not networked.
    /// </summary>
    public void Network_InflictedHeatSend(float inflictedHeat, int destiny = -2)
    {
        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            /*
             * CLIENT ID
             * SUB ID
             * HEAT AMOUNT
            */
            b.Write(validNetworkID);
            b.Write(myNetSubID);
            b.Write(inflictedHeat);
        }

        netBench.SendReliableFile(Network_Packet(NetWrapper.DataType.InfHeatData, str.ToArray(), destiny));
    }

    // State bundle entries, in the order they are written, with how many floats each carries
    static readonly NetWrapper.CompactDataType[] stateBundleTypes = { NetWrapper.CompactDataType.Rotation, NetWrapper.CompactDataType.TorsoTwist, NetWrapper.CompactDataType.AimPoint, NetWrapper.CompactDataType.VerticalSpeed, NetWrapper.CompactDataType.Heat, NetWrapper.CompactDataType.TurnSpeedStick, NetWrapper.CompactDataType.PositionX, NetWrapper.CompactDataType.PositionY, NetWrapper.CompactDataType.PositionZ };
    /// <summary>
    /// Floats per entry of stateBundleTypes. They sum to 1+2+3+1+1+1+1+1+1 = 12, the length of the
    /// values array in Network_StateBundle. Both arrays and that array's order must change
    /// together.
    /// </summary>
    static readonly int[] stateBundleFloats = { 1, 2, 3, 1, 1, 1, 1, 1, 1 };
    /// <summary>
    /// The values sent in the previous bundle, used to find what changed. It is null until the
    /// first bundle, so the first bundle always carries every entry.
    /// </summary>
    float[] _lastStateBundle;

    /// <summary>
    /// The moving state of this mech (Vectors): every entry when forced, else only those changed since the last bundle;
    /// null when there is nothing to send
    /// </summary>
    public NetBenchPacket Network_StateBundle(int destiny, bool force)
    {
        // Returns before the cache is touched, so the next successful call still diffs against the
        // older values.
        if (mNode == null || aimPoint == null)
        {
            return null;
        }

        Vector3 position = mNode.transform.position;
        Vector3 aim = aimPoint.position;
        // Index layout: 0 yaw, 1–2 torso twist, 3–5 aim point, 6 vertical speed, 7 heat, 8 turn
        // stick, 9–11 position. This matches stateBundleTypes entry by entry.
        float[] values = { mNode.transform.localEulerAngles.y, torsoTwist.x, torsoTwist.y, aim.x, aim.y, aim.z, mNode.speedVertical, heat, mNode.turningSpeedStick, position.x, position.y, position.z };

        MemoryStream str = new MemoryStream();
        bool any = false;

        using (BinaryWriter b = new BinaryWriter(str))
        {
            // v is the index of entry i's first float in values, and it moves forward by that
            // entry's float count.
            int v = 0;
            for (int i = 0; i < stateBundleTypes.Length; i++)
            {
                bool changed = force || _lastStateBundle == null;
                // Floats are compared exactly and the loop stops at the first difference. For
                // example, if only heat changed, entry 4 (Heat, v = 7) is the only one written: an
                // int tag plus one float, 8 bytes.
                for (int j = v; j < v + stateBundleFloats[i] && !changed; j++)
                {
                    changed = values[j] != _lastStateBundle[j];
                }

                if (changed)
                {
                    // Each entry is its CompactDataType tag followed by its floats. The reader
                    // learns how many floats follow from the tag alone.
                    b.Write((int)stateBundleTypes[i]);
                    for (int j = v; j < v + stateBundleFloats[i]; j++)
                    {
                        b.Write(values[j]);
                    }
                    any = true;
                }
                v += stateBundleFloats[i];
            }
        }

        // The cache is updated whether or not anything was written and whether the packet goes out
        // reliably or not. A value carried by a lost unreliable bundle is not sent again until it
        // changes or a forced bundle goes out.
        _lastStateBundle = values;

        // Nothing changed since the last bundle, so callers get null and skip sending.
        if (!any)
        {
            return null;
        }

        return Network_Packet(NetWrapper.DataType.Vectors, str.ToArray(), destiny);
    }

    /// <summary>
    /// Shows this mech to destiny (-2: every client), which builds it from its variant and state.
    /// respawned: it replaces a mech of this client that the others have just cleared; what is sent is the same.
    /// </summary>
    public void RespawnOnRemote(int destiny, bool respawned = false)
    {
        SendVariantAndRespawnData(destiny);
    }

    private void NetworkUpdate(bool forceUpdate = false)
    {
        // Sends to every client (-2): a delta bundle unreliably, or the full bundle reliably when
        // forced.
        SendMainStateBundle(forceUpdate: forceUpdate);
    }

    public void SendMainStateBundle(int destiny = -2, bool forceUpdate = false)
    {
        // Only a mech driven from this client sends its state; remote mechs stay silent.
        if (networkedLocalPlayer)
        {
            NetBenchPacket bundlePacket = Network_StateBundle(destiny, forceUpdate);
            if (bundlePacket != null)
            {
                if (forceUpdate)
                {
                    netBench.SendReliableFile(bundlePacket);
                }
                else
                {
                    // Non-forced bundles carry only the changed entries and go through the
                    // unreliable channel. Forced ones carry every entry and are sent reliably.
                    netBench.SendUnreliableOnlyLast(bundlePacket);
                }
            }
        }
    }
    public void SendMainStateBundleForced(int destiny = -2)
    {
        SendMainStateBundle(destiny, true);
    }
    /// <summary>
    /// Only the variant packets and the final bundle go to destiny. The IFF, power, MASC, throttle,
    /// speed, need, weapon, fire and target packets use the default destiny of -2, every client.
    /// </summary>
    public void SendVariantAndRespawnData(int destiny = -2)
    {
        if (networkedLocalPlayer)
        {
            // The variant packets, ending with the compile trigger, are sent before any of the
            // state packets below.
            SendVariant(destiny);

            //Items
            netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.IFF, iff.id));

            // Sends the current power state as an explicit trigger, so the receiver gets it
            // whether it is on or off.
            if (power == false)
            {
                netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.ShutDown));
            }
            else
            {
                netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.PowerUp));
            }

            if (mascEngaged == true)
            {
                netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.MASCon));
            }
            else
            {
                netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.MASCoff));
            }

            NetBenchPacket cthrotPacket = Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget);
            netBench.SendReliableFile(cthrotPacket);

            netBench.SendReliableFile(Network_FloatPacket(NetWrapper.DataType.Speed, mNode.speed));

            if (net_bwdNeed == true)
            {
                NetBenchPacket bwdNeed = Network_TriggerPacket(NetWrapper.DataType.BackwardNeed);
                netBench.SendReliableFile(bwdNeed);
            }
            else
            {
                NetBenchPacket bwdNeed = Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed);
                netBench.SendReliableFile(bwdNeed);
            }

            if (net_fwdNeed == true)
            {
                NetBenchPacket fwdNeed = Network_TriggerPacket(NetWrapper.DataType.ForwardNeed);
                netBench.SendReliableFile(fwdNeed);
            }
            else
            {
                NetBenchPacket fwdNeed = Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed);
                netBench.SendReliableFile(fwdNeed);
            }

            // Looks up the key of the selected weapon. If several keys map to it, the last one
            // wins; with no match, no WeapSelect packet is sent.
            int wselIndex = -1;
            foreach (KeyValuePair<int, Weapon> item in weapons)
            {
                if (item.Value == currentWeapon)
                {
                    wselIndex = item.Key;
                }
            }
            if (wselIndex != -1)
            {
                netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.WeapSelect, wselIndex));
            }

            netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.FireMode, (int)fireMode));

            netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)fireNeed));

            // Sent with its default destiny, so every client receives it.
            Network_TargetState();

            // A forced bundle always has entries, and it also refreshes the diff cache, so later
            // delta bundles start from this full state.
            NetBenchPacket bundlePacket = Network_StateBundle(destiny, true);
            if (bundlePacket != null)
            {
                netBench.SendReliableFile(bundlePacket);
            }
        }
    }
    /// <summary>
    /// The 8-byte payload is the target's client id and sub id. Without a target, or with one that
    /// is neither remote nor networked local, it sends -1 and 0.
    /// </summary>
    public void Network_TargetState(int destiny = -2)
    {
        int clientID = -1;
        int subID = 0;
        if (targetMech != null)
        {
            if (targetMech.remoteAIorOnlinePlayer)
            {
                // A remote target's controller and client data are read without a check.
                clientID = targetMech.myNetworkController.myClientData.id;
                subID = targetMech.myNetSubID;
            }
            else if (targetMech.networkedLocalPlayer)
            {
                clientID = netBench.myClientID;
                subID = targetMech.myNetSubID;
            }
        }


        var req = new NBPCustomData();
        req.dType = NetWrapper.DataType.TargetChange;
        req.subID = myNetSubID;

        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            b.Write(clientID);
            b.Write(subID);
        }

        req.data = str.ToArray();

        var pk = new NetBenchPacket { data1 = req.sequenced, from = world.netBenchWrapper.netBench.myClientID, to = destiny };
        netBench.SendReliableFile(pk);
    }
    public bool remoteAIorOnlinePlayer
    {
        get {
            // True for the Networked and NetAIRemote control modes, the mechs driven from another
            // client. Every other mode falls through to false.
            switch (controlMode)
            {
                case ControlMode.Networked:
                case ControlMode.NetAIRemote:
                    return true;

                //no default.
            }

            return false;
        }
    }
    public bool onlinePlayer
    {
        get
        {
            // Only the Networked mode counts here; remote bots (NetAIRemote) do not.
            if(controlMode == ControlMode.Networked)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    private void SendVariant(int destiny = -2)
    {
        // Order: header, one packet per critical, armor, internal damage, damage, and the compile
        // trigger last.
        if (networkedLocalPlayer)
        {
            NetBenchPacket pk_version = Network_VariantHeader(destiny);

            if (pk_version != null)
            {
                netBench.SendReliableFile(pk_version);
            }

            Network_SendVariantCriticals(destiny);
            Network_VariantArmor(destiny);
            Network_VariantInternalDamage(destiny);
            Network_VariantDamage(destiny);

            // A local bot's compile packet carries its spawner's pdu id, so localCamek and its pdu
            // must be set for NetAILocal. Other mechs send -1.
            if (controlMode == ControlMode.NetAILocal)
            {
                netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.CompileVariantBot, localCamek.pdu.id, destiny));
            }
            else
            {
                netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.CompileVariant, -1, destiny));
            }
        }
    }
    /// <summary>
    /// An 8-byte payload: tag, then chassis. It shares the VariantData type with the critical
    /// packets, and the leading CompactDataType tells them apart.
    /// </summary>
    public NetBenchPacket Network_VariantHeader(int destiny = -2)
    {
        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            b.Write((int)NetWrapper.CompactDataType.VariantHeader);
            b.Write((int)variant.chassis);
        }

        return Network_Packet(NetWrapper.DataType.VariantData, str.ToArray(), destiny);
    }
    public void Network_SendVariantCriticals(int destiny = -2)
    {
        // In the variant's order, so that both sides number the criticals alike (CriticalHitInfo)
        foreach (Critical c in variant.criticals)
        {
            MemoryStream str = new MemoryStream();

            using (BinaryWriter b = new BinaryWriter(str))
            {
                // Field order of one critical: tag, blueprint id, mech part, customInt1, group,
                // three flags, two floats. A reader must follow this order.
                b.Write((int)NetWrapper.CompactDataType.Critical);
                b.Write(c.blueprint.id);
                b.Write((int)c.mechPart);
                b.Write(c.customInt1);
                b.Write((int)c.group);
                b.Write(c.customFlag1);
                b.Write(c.customFlag2);
                b.Write(c.customFlag3);
                b.Write(c.customFloat1);
                b.Write(c.customFloat2);
            }

            netBench.SendReliableFile(Network_Packet(NetWrapper.DataType.VariantData, str.ToArray(), destiny));
        }
    }

    // Armor locations in the order the variant packets carry them
    static readonly Critical.ArmorPointLocation[] networkArmorOrder = { Critical.ArmorPointLocation.Head, Critical.ArmorPointLocation.TorsoC, Critical.ArmorPointLocation.TorsoC_B, Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoL_B, Critical.ArmorPointLocation.TorsoR, Critical.ArmorPointLocation.TorsoR_B, Critical.ArmorPointLocation.ArmL, Critical.ArmorPointLocation.LegL, Critical.ArmorPointLocation.ArmR, Critical.ArmorPointLocation.LegR };

    /// <summary>
    /// The payload is armor tonnage, then one total for each of the 11 locations in
    /// networkArmorOrder, front and rear torso sections included. Network_VariantDamage uses the
    /// same layout with damage totals.
    /// </summary>
    public void Network_VariantArmor(int destiny = -2)
    {
        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            b.Write(variant.armorTons);
            foreach (Critical.ArmorPointLocation loc in networkArmorOrder)
            {
                b.Write(variant.GetArmor_Total(loc));
            }
        }

        netBench.SendReliableFile(Network_Packet(NetWrapper.DataType.VariantArmor, str.ToArray(), destiny));
    }
    public void Network_VariantDamage(int destiny = -2)
    {
        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            b.Write(variant.armorTons);
            foreach (Critical.ArmorPointLocation loc in networkArmorOrder)
            {
                b.Write(variant.GetDamage_Total(loc));
            }
        }

        netBench.SendReliableFile(Network_Packet(NetWrapper.DataType.VariantDamage, str.ToArray(), destiny));
    }
    public void Network_VariantInternalDamage(int destiny = -2)
    {
        MemoryStream str = new MemoryStream();

        using (BinaryWriter b = new BinaryWriter(str))
        {
            // Eight internal sections, in the same order as networkArmorOrder without the rear
            // torso entries.
            b.Write(variant.GetInternals_Damage(Critical.MechPart.Head));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoC));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoL));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoR));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.ArmL));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.LegL));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.ArmR));
            b.Write(variant.GetInternals_Damage(Critical.MechPart.LegR));
        }

        netBench.SendReliableFile(Network_Packet(NetWrapper.DataType.VariantInternalDamage, str.ToArray(), destiny));
    }

    // Movement needs of this mech as the network knows them: set here and sent on change, or received for a remote mech
    bool _net_fwdNeed;
    /// <summary>
    /// Backing fields for the need properties below. Their setters compare against these before
    /// storing.
    /// </summary>
    bool _net_bwdNeed;
    bool _net_jumping;
    /// <summary>
    /// A plain field: unlike net_jumping, changing it sends nothing.
    /// </summary>
    public bool net_jumpNeed;
    /// <summary>
    /// Sends the need or unneed trigger only when the value really flips and this is a networked
    /// local mech. Setting the same value again sends nothing.
    /// </summary>
    void NeedChange(bool was, bool now, NetWrapper.DataType need, NetWrapper.DataType unNeed)
    {
        if (now != was && networkedLocalPlayer)
        {
            netBench.SendReliableFile(Network_TriggerPacket(now ? need : unNeed));
        }
    }
    public bool net_fwdNeed
    {
        get
        {
            return _net_fwdNeed;
        }

        set
        {
            // NeedChange runs before the store, so it compares against the previous value.
            NeedChange(_net_fwdNeed, value, NetWrapper.DataType.ForwardNeed, NetWrapper.DataType.ForwardUnNeed);
            _net_fwdNeed = value;
        }
    }
    public bool net_bwdNeed
    {
        get
        {
            return _net_bwdNeed;
        }

        set
        {
            NeedChange(_net_bwdNeed, value, NetWrapper.DataType.BackwardNeed, NetWrapper.DataType.BackwardUnNeed);
            _net_bwdNeed = value;
        }
    }
    public bool net_jumping
    {
        get
        {
            return _net_jumping;
        }

        set
        {
            // Jump changes travel as JumpNeed/JumpUnNeed triggers through the same check, but
            // SendVariantAndRespawnData does not resend them.
            NeedChange(_net_jumping, value, NetWrapper.DataType.JumpNeed, NetWrapper.DataType.JumpUnNeed);
            _net_jumping = value;
        }
    }

    /// <summary>
    /// Clears every cached firepoint list and round-robin cursor, so the next access rebuilds the
    /// lists from the current variant's definition. It only drops references and does not remove
    /// the Firepoint components already added.
    /// </summary>
    public void FirepointsReset()
    {
        _firePoints_Head = null;
        _firePoints_armL = null;
        _firePoints_armR = null;
        _firePoints_TorC = null;
        _firePoints_TorL = null;
        _firePoints_TorR = null;
        lastUsed_Head = null;
        lastUsed_ArmR = null;
        lastUsed_ArmL = null;
        lastUsed_TorC = null;
        lastUsed_TorL = null;
        lastUsed_TorR = null;
    }
    LinkedList<Firepoint> _firePoints_Head;
    LinkedList<Firepoint> _firePoints_armL;
    LinkedList<Firepoint> _firePoints_armR;
    LinkedList<Firepoint> _firePoints_TorC;
    LinkedList<Firepoint> _firePoints_TorL;
    LinkedList<Firepoint> _firePoints_TorR;
    public LinkedList<Firepoint> firePoints_Head
    {
        get {
            // Built on first read and then kept, even if it came out empty, until FirepointsReset
            // clears it.
            if (_firePoints_Head == null)
            {
                _firePoints_Head = new LinkedList<Firepoint>();

                FirepointListFill(_firePoints_Head, Critical.MechPart.Head);
            }

            return _firePoints_Head;
        }
    }
    public LinkedList<Firepoint> firePoints_armL
    {
        get
        {
            if (_firePoints_armL == null)
            {
                _firePoints_armL = new LinkedList<Firepoint>();

                FirepointListFill(_firePoints_armL, Critical.MechPart.ArmL);
            }

            return _firePoints_armL;
        }
    }
    public LinkedList<Firepoint> firePoints_armR
    {
        get
        {
            if (_firePoints_armR == null)
            {
                _firePoints_armR = new LinkedList<Firepoint>();

                FirepointListFill(_firePoints_armR, Critical.MechPart.ArmR);
            }

            return _firePoints_armR;
        }
    }
    public LinkedList<Firepoint> firePoints_TorC
    {
        get
        {
            if (_firePoints_TorC == null)
            {
                _firePoints_TorC = new LinkedList<Firepoint>();

                FirepointListFill(_firePoints_TorC, Critical.MechPart.TorsoC);
                // When the center torso defines no firepoints, this list is filled with the left
                // torso's firepoints instead.
                if (_firePoints_TorC.Count == 0)
                {
                    FirepointListFill(_firePoints_TorC, Critical.MechPart.TorsoL);
                }
            }

            return _firePoints_TorC;
        }
    }
    public LinkedList<Firepoint> firePoints_TorL
    {
        get
        {
            if (_firePoints_TorL == null)
            {
                _firePoints_TorL = new LinkedList<Firepoint>();

                FirepointListFill(_firePoints_TorL, Critical.MechPart.TorsoL);
            }

            return _firePoints_TorL;
        }
    }
    public LinkedList<Firepoint> firePoints_TorR
    {
        get
        {
            if (_firePoints_TorR == null)
            {
                _firePoints_TorR = new LinkedList<Firepoint>();

                FirepointListFill(_firePoints_TorR, Critical.MechPart.TorsoR);
            }

            return _firePoints_TorR;
        }
    }

    /// <summary>
    /// For each firepoint the definition lists for the given part, finds the transform with that
    /// name under torso and adds a Firepoint component owned by this mech. During deletion nothing
    /// is added, and the empty list stays cached.
    /// </summary>
    private void FirepointListFill(LinkedList<Firepoint> firePoints_armL, Critical.MechPart armL)
    {
        if (!inDeletionProcess)
        {
            // 2021.09.08.: Because those parts are cleared and overwritted by every new Variant set, we control it that it only initializes once
            // in one variant. Initialization is clear upon variant reset.

            foreach (ZMechDFNFirepoint linkedFireP in mechDfn.firePoints[armL])
            {
                // Names that cannot be found are skipped, so the list can be shorter than the
                // definition's entry count.
                Transform generalMountPoint = Main.FindByName(torso, linkedFireP.actualName);

                if (generalMountPoint != null)
                {
                    // Each fill adds a new component, so rebuilding a list after a reset adds
                    // another Firepoint to the same transform.
                    var newFireP = generalMountPoint.gameObject.AddComponent<Firepoint>();
                    newFireP.owner = this;
                    newFireP.part = linkedFireP.part;

                    firePoints_armL.AddLast(newFireP);
                }
            }
        }
    }

    // The firepoint each part used last, for taking them in turn
    LinkedListNode<Firepoint> lastUsed_Head;
    /// <summary>
    /// Cursors for the other parts. Each one is a node inside the matching cached list, and
    /// FirepointsReset clears them together with the lists.
    /// </summary>
    LinkedListNode<Firepoint> lastUsed_ArmR;
    LinkedListNode<Firepoint> lastUsed_ArmL;
    LinkedListNode<Firepoint> lastUsed_TorC;
    LinkedListNode<Firepoint> lastUsed_TorL;
    LinkedListNode<Firepoint> lastUsed_TorR;

    /// <summary>
    /// Hands out each part's firepoints in turn. With A, B, C, calls return A, B, C, then A again;
    /// a single firepoint is returned every time. An empty list returns null and leaves the cursor
    /// null, so the next call tries again.
    /// </summary>
    public Firepoint NextAvailFirepoint(Critical.MechPart onPart)
    {
        switch (onPart)
        {
            case (Critical.MechPart.Head):
                {
                    if (lastUsed_Head == null)
                    {
                        lastUsed_Head = firePoints_Head.First;
                    }
                    else if (firePoints_Head.Count > 1)
                    {
                        // Wraps from the last node back to the first.
                        if (lastUsed_Head == firePoints_Head.Last)
                        {
                            lastUsed_Head = firePoints_Head.First;
                        }
                        else
                        {
                            lastUsed_Head = lastUsed_Head.Next;
                        }
                    }

                    return lastUsed_Head?.Value;
                }
            // The arms and side torsos use the same cursor scheme, each on its own list.
            case (Critical.MechPart.ArmR):
                {
                    if (lastUsed_ArmR == null)
                    {
                        lastUsed_ArmR = firePoints_armR.First;
                    }
                    else if (firePoints_armR.Count > 1)
                    {
                        if (lastUsed_ArmR == firePoints_armR.Last)
                        {
                            lastUsed_ArmR = firePoints_armR.First;
                        }
                        else
                        {
                            lastUsed_ArmR = lastUsed_ArmR.Next;
                        }
                    }

                    return lastUsed_ArmR?.Value;
                }
            case (Critical.MechPart.ArmL):
                {
                    if (lastUsed_ArmL == null)
                    {
                        lastUsed_ArmL = firePoints_armL.First;
                    }
                    else if (firePoints_armL.Count > 1)
                    {
                        if (lastUsed_ArmL == firePoints_armL.Last)
                        {
                            lastUsed_ArmL = firePoints_armL.First;
                        }
                        else
                        {
                            lastUsed_ArmL = lastUsed_ArmL.Next;
                        }
                    }

                    return lastUsed_ArmL?.Value;
                }
            // This list may hold the left torso firepoints through the fallback in
            // firePoints_TorC, with a cursor separate from lastUsed_TorL.
            case (Critical.MechPart.TorsoC):
                {
                    if (lastUsed_TorC == null)
                    {
                        lastUsed_TorC = firePoints_TorC.First;
                    }
                    else if (firePoints_TorC.Count > 1)
                    {
                        if (lastUsed_TorC == firePoints_TorC.Last)
                        {
                            lastUsed_TorC = firePoints_TorC.First;
                        }
                        else
                        {
                            lastUsed_TorC = lastUsed_TorC.Next;
                        }
                    }

                    return lastUsed_TorC?.Value;
                }
            case (Critical.MechPart.TorsoL):
                {
                    if (lastUsed_TorL == null)
                    {
                        lastUsed_TorL = firePoints_TorL.First;
                    }
                    else if (firePoints_TorL.Count > 1)
                    {
                        if (lastUsed_TorL == firePoints_TorL.Last)
                        {
                            lastUsed_TorL = firePoints_TorL.First;
                        }
                        else
                        {
                            lastUsed_TorL = lastUsed_TorL.Next;
                        }
                    }

                    return lastUsed_TorL?.Value;
                }
            case (Critical.MechPart.TorsoR):
                {
                    if (lastUsed_TorR == null)
                    {
                        lastUsed_TorR = firePoints_TorR.First;
                    }
                    else if (firePoints_TorR.Count > 1)
                    {
                        if (lastUsed_TorR == firePoints_TorR.Last)
                        {
                            lastUsed_TorR = firePoints_TorR.First;
                        }
                        else
                        {
                            lastUsed_TorR = lastUsed_TorR.Next;
                        }
                    }

                    return lastUsed_TorR?.Value;
                }
            // Any part without a case above has no firepoints here.
            default:
                {
                    return null;
                }
        }
    }

    #endregion

    IFF _iff;
    public IFF iff
    {
        get
        {
            return _iff;
        }

        // Only stores the value; the IFF reaches other clients through SendVariantAndRespawnData.
        set
        {
            if (value != _iff)
            {
                _iff = value;
            }
        }
    }

    float _instability;
    public float instability
    {
        get
        {
            return _instability;
        }

        // Writes are ignored unless the mech is in State.Motion, and the old value stays.
        set
        {
            if (state == State.Motion)
            {
                _instability = value;
            }
        }
    }

    Variant _variant;
    public Variant variant
    {
        // The first read creates a variant from the current chassis and claims it for this mech.
        get
        {
            if (_variant == null)
            {
                _variant = new Variant(this.chassis, true);
                _variant.mechUser = this;
            }
            return _variant;
        }

        // Releases the old variant only if this mech owns it. The new variant is taken only if no
        // mech owns it; then the chassis is copied from it and its actuators are reset.
        set
        {
            if (value != _variant)
            {
                if (_variant != null && _variant.mechUser == this)
                {
                    _variant.mechUser = null;
                }

                if (value.mechUser == null)
                {
                    this._variant = value;
                    this._variant.mechUser = this;
                    this.chassis = this._variant.chassis;
                    value.ActuatorsReset();
                }
                else
                {
                    // On this path the old variant has already lost its owner, but _variant still
                    // refers to it.
                    Debug.LogError("Another mech is using a variant you're trying to assign to this 'Mech!");
                }
            }
        }
    }

    public bool sensors
    {
        get
        {
            // Both checks read variant, so the first call can create the default variant.
            return (variant.sensors != null && variant.sensors.functional);
        }
    }

    public bool activeProbe
    {
        get
        {
            return variant.activeProbe != null && variant.activeProbe.functional;
        }
    }

    public bool c3Slave
    {
        get
        {
            // C3 needs a functional part, a mech that is not destroyed and is powered, and working
            // sensors. c3Master applies the same rule.
            return variant.c3Slave != null && variant.c3Slave.functional && state != State.Destroyed && power && sensors;
        }
    }

    public bool c3Master
    {
        get
        {
            return variant.c3Master != null && variant.c3Master.functional && state != State.Destroyed && power && sensors;
        }
    }

    public LinkedList<Critical> criticals
    {
        get
        {
            return variant.criticals;
        }
    }

    /// <summary>
    /// A working coolant pod (a Special critical) not yet flushed, or null
    /// </summary>
    public Critical coolantPod
    {
        get
        {
            // Returns the first match in variant order. Any functional Special critical with
            // customInt1 of 0 or less qualifies.
            foreach (Critical c in criticals)
            {
                if (c.functional && c.blueprint.specificType == CriticalBlueprint.SpecificType.Special && c.customInt1 < 1)
                {
                    return c;
                }
            }

            return null;
        }
    }

    bool _power;
    bool _firstPowerup;
    public bool power
    {
        get
        {
            // A destroyed mech reads as unpowered and the stored flag is cleared as well.
            if (state == State.Destroyed)
            {
                _power = false;
            }

            return _power;
        }

        set
        {
            // A local mech cannot power up at heat of 30 × heatMultiplier or more. With a
            // multiplier of 1, heat 30 blocks it and 29.9 allows it. Values for remote mechs are
            // taken as they arrive.
            if (!remoteAIorOnlinePlayer)
            {
                if (value && value != _power && heat >= (30 * Main.heatMultiplier))
                {
                    value = false;
                }
            }
            if (value != _power)
            {
                if (value)
                {
                    forcedShutdown = false;

                    if (sound_powerup != null)
                    {
                        AudioSource.PlayClipAtPoint(sound_powerup.clip, torso.position, world.quickSettings.soundVolume);

                        // _firstPowerup only flips inside the power-up sound branch, so without
                        // that sound the first-power-up line never plays.
                        if (_firstPowerup == false)
                        {
                            if (betty != null && controlMode == ControlMode.Player)
                            {
                                betty.Play(betty.snd_firstPowerup, 0, true);
                            }

                            _firstPowerup = true;
                        }
                    }
                }
                else if (sound_shutDown != null)
                {
                    AudioSource.PlayClipAtPoint(sound_shutDown.clip, torso.position, world.quickSettings.soundVolume);
                }
            }

            // Compared before the store at the end, so a packet goes out only on a real change of
            // a networked local mech.
            if (value != _power && networkedLocalPlayer)
            {
                if (value == false)
                {
                    netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.ShutDown));
                }
                else
                {
                    netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.PowerUp));
                }
            }

            _power = value;
        }
    }

    float _timeOverheated;
    public float timeOverheated
    {
        get
        {
            return _timeOverheated;
        }

        set
        {
            _timeOverheated = value;
        }
    }

    float _heat;
    /// <summary>
    /// Cheat: heat is no longer tracked
    /// </summary>
    public bool iceMode;
    public float heat
    {
        get
        {
            return _heat;
        }

        // With iceMode on, every write is dropped and heat keeps its value. A remote mech just
        // stores the value, with no alarms or shutdowns.
        set
        {
            if (!iceMode)
            {
                if (!remoteAIorOnlinePlayer)
                {
                    if (value != _heat)
                    {
                        bool supportsBetty = betty != null;

                        bool supportsCockpit = cockpitSounds != null;

                        // Thresholds, each times heatMultiplier: warning 25, core 35, turn-off 50,
                        // highest 55. The heatLevel* properties below read the stored heat, which
                        // is still the previous value here.
                        bool levelHighest = IsheatLevelHighest(value);
                        // True only when this write crosses upward: the old heat was under the
                        // threshold and the new one is at or above it.
                        bool levelWarning = !heatLevelWarning && IsheatLevelWarning(value);
                        bool levelCoreWarning = !heatLevelCoreWarning && IsheatCoreWarning(value);

                        bool cockpitHighest = !heatLevelHighest && levelHighest;
                        bool cockpitHighestEnded = heatLevelHighest && !levelHighest;

                        if (value > _heat)
                        {
                            if (supportsCockpit)
                            {
                                if (levelCoreWarning)
                                {
                                    cockpitSounds.Play(cockpitSounds.snd_heatWarning, true);
                                }

                                if (cockpitHighest)
                                {
                                    cockpitSounds.Play(cockpitSounds.snd_heatWarning1, true);
                                }
                            }

                            // Uses the old heat. With a multiplier of 1, 50→56 only sets
                            // forcedShutdown (old 50 ≥ 35); the next rise, 56→57, finds old 56 ≥
                            // 55 and cuts the power.
                            if (heatLevelHighest && !shutdownOverride)
                            {
                                power = false;
                                forcedShutdown = true;

                                if (supportsBetty)
                                {
                                    betty.Play(betty.snd_shuttingDown, 0, false);
                                }
                            }
                            else if (heatLevelCoreWarning && !shutdownOverride)
                            {
                                forcedShutdown = true;
                            }
                            else if (levelWarning)
                            {
                                if (supportsBetty)
                                {
                                    betty.Play(betty.snd_heatLevelCritical, 0, true);
                                }
                            }

                            if (levelCoreWarning)
                            {
                                if (supportsBetty)
                                {
                                    betty.Play(betty.snd_coreMeltdown, 0, false);
                                }
                            }

                            if (isLocalOrPlayer)
                            {
                                // With the old heat already at core level and the new heat at
                                // least 50 × multiplier, an override on a powered mech takes heat
                                // damage; otherwise the power is cut.
                                if (heatLevelCoreWarning)
                                {
                                    float turnOffHeat = 50f * Main.heatMultiplier;
                                    if (value >= turnOffHeat)
                                    {
                                        //2021.08.03.: Added check also for mech online - because sometimes mech sets back online by momentum.
                                        if (shutdownOverride && power)
                                        {
                                            bool didHit = false;

                                            // Hits only the first functional heat sink or engine
                                            // in variant order, with criticalHitMultiplier × the
                                            // new heat, once per write.
                                            foreach (Critical crit in variant.criticals)
                                            {
                                                if (crit.functional)
                                                {
                                                    var bpType = crit.blueprint.specificType;

                                                    switch (bpType)
                                                    {
                                                        case CriticalBlueprint.SpecificType.HeatSink:
                                                        case CriticalBlueprint.SpecificType.Engine:
                                                            {
                                                                crit.hits += Critical.criticalHitMultiplier * value;
                                                                didHit = true;
                                                                break;
                                                            }
                                                    }
                                                }

                                                if (didHit == true)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            power = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if (value < _heat)
                        {
                            if (cockpitHighestEnded)
                            {
                                if (supportsCockpit && cockpitSounds.topHeatAlarm)
                                {
                                    cockpitSounds.Stop();
                                }
                            }

                            // Also reads the old heat. With a multiplier of 1, a drop 29→28
                            // restores a forced shutdown, but 33→28 does not, because the power
                            // setter still sees 33 against its limit of 30.
                            if (!heatLevelCoreWarning)
                            {
                                if (supportsCockpit)
                                {
                                    if (cockpitSounds.topHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }

                                    if (cockpitSounds.anyHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }
                                }

                                if (forcedShutdown == true)
                                {
                                    power = true;
                                }
                            }
                        }
                    }
                }

                _heat = value;
            }
        }
    }

    public bool heatLevelCoreWarning
    {
        get
        {
            // Each threshold comes as a property on the current heat and as a method on a given
            // value. HeatWarningCheck and IsheatLevelWarning compute the same thing.
            return heat >= (35f * Main.heatMultiplier);
        }
    }
    public bool IsheatCoreWarning(float val)
    {
        return val >= (35f * Main.heatMultiplier);
    }
    public bool heatLevelWarning
    {
        get
        {
            return heat >= (25f * Main.heatMultiplier);
        }
    }
    public bool HeatWarningCheck(float inHeat)
    {
        return inHeat >= (25f * Main.heatMultiplier);
    }
    public bool IsheatLevelWarning(float val)
    {
        return val >= (25f * Main.heatMultiplier);
    }


    public bool heatLevelHighest
    {
        get
        {
            return heat >= (55f * Main.heatMultiplier);
        }
    }
    public bool IsheatLevelHighest(float val)
    {
        return val >= (55f * Main.heatMultiplier);
    }

    bool _forcedShutdown;
    float forcedShutdownTimer;
    private bool forcedShutdown
    {
        get
        {
            // While the override is on, this reads false and the stored flag is cleared.
            if (shutdownOverride)
            {
                _forcedShutdown = false;
            }

            return _forcedShutdown;
        }

        set
        {
            // Clearing the flag without the override resets forcedShutdownTimer to 0.
            if (!shutdownOverride && (value != _forcedShutdown))
            {
                if (!value)
                {
                    forcedShutdownTimer = 0;
                }
            }

            _forcedShutdown = value;
        }
    }

    bool _shutdownOverride;
    public bool shutdownOverride
    {
        get
        {
            return _shutdownOverride;
        }

        set
        {
            // Turning the override on clears any forced shutdown first.
            if (value)
            {
                //Ignore
                forcedShutdown = false;
            }

            // The voice line plays on every assignment, including false and repeats of the same
            // value.
            if (betty != null)
            {
                betty.Play(betty.snd_shutdownOverride, 0, true);
            }

            _shutdownOverride = value;
        }
    }

    Coroutine missileLockCoroutine;
    Coroutine missileLockingCoroutine;
    /// <summary>
    /// The two alarms exclude each other: starting one stops the other's coroutine. Calls while an
    /// alarm is already running are ignored.
    /// </summary>
    public void LockMissileAlarm()
    {
        if (missileLockCoroutine == null)
        {
            if (missileLockingCoroutine != null)
            {
                // The sound the stopped coroutine started is not stopped here; Play for the new
                // alarm is what replaces it.
                StopCoroutine(missileLockingCoroutine);
                missileLockingCoroutine = null;
            }
            missileLockCoroutine = StartCoroutine(MissileLocked());
        }
    }
    public void LockingMissileAlarm()
    {
        if (missileLockingCoroutine == null)
        {
            if (missileLockCoroutine != null)
            {
                StopCoroutine(missileLockCoroutine);
                missileLockCoroutine = null;
            }
            missileLockingCoroutine = StartCoroutine(MissileLocking());
        }
    }
    private System.Collections.IEnumerator MissileLocked()
    {
        cockpitSounds.Play(cockpitSounds.snd_weaponLocked, true);

        // The locked alarm plays for 4 seconds, then stops the cockpit sound, whatever is playing
        // then.
        yield return new WaitForSeconds(4f);

        cockpitSounds.Stop();

        // Clearing the reference lets the next LockMissileAlarm call start a new alarm.
        missileLockCoroutine = null;
        yield return null;
    }
    private System.Collections.IEnumerator MissileLocking()
    {
        cockpitSounds.Play(cockpitSounds.snd_weaponLocking, true);

        yield return new WaitForSeconds(2f);

        // Stops the sound only if the locking clip is still playing, so a sound started in the
        // meantime is not cut off.
        if (cockpitSounds.source.isPlaying && cockpitSounds.source.clip == cockpitSounds.snd_weaponLocking.clip)
        {
            cockpitSounds.Stop();
        }
        missileLockingCoroutine = null;
        yield return null;
    }

    //   |-> InteractiveObjects START
    MainUI.RadarIcon _radarIcon;
    /// <summary>
    /// Created on first read, with this mech as its owner.
    /// </summary>
    public MainUI.RadarIcon radarIcon
    {
        get
        {
            if (_radarIcon == null)
            {
                _radarIcon = new MainUI.RadarIcon(this);
            }

            return _radarIcon;
        }
    }

    LinkedList<Mech> _targetedBy;
    /// <summary>
    /// Mechs whose target is this mech, kept up to date by the target setter.
    /// </summary>
    public LinkedList<Mech> targetedBy
    {
        get
        {
            if (_targetedBy == null)
            {
                _targetedBy = new LinkedList<Mech>();
            }

            return _targetedBy;
        }
    }

    object _target;
    public object target
    {
        get
        {
            return _target;
        }

        set
        {
            // The old target is unlinked before _target changes, and the new one is linked after
            // it changes. Reordering these would leave this mech in the wrong targetedBy list.
            if (value != _target)
            {
                if (targetMech != null)
                {
                    targetMech.targetedBy.Remove(this);
                }

                targetStructureNode = null;

                if (value != null && value is ZAnimDefRefNode)
                {
                    ZAnimDefRefNode st = value as ZAnimDefRefNode;
                    if (st.gameObject != null)
                    {
                        // The structure node comes from a ZNodeInstance on the structure's
                        // GameObject; without one, targetStructureNode stays null.
                        ZNodeInstance zni = st.gameObject.GetComponent<ZNodeInstance>();
                        if (zni != null)
                        {
                            targetStructureNode = zni.zNode;
                        }
                    }
                }

                _target = value;

                // A networked local mech announces every target change, including clearing the
                // target.
                if (networkedLocalPlayer)
                {
                    Network_TargetState();
                }

                if (targetMech != null)
                {
                    targetMech.targetedBy.AddLast(this);
                }
            }
        }
    }

    public Mech targetMech
    {
        get
        {
            if (target != null)
            {
                // Any target that is not a Mech reads as null here.
                if (target is Mech)
                {
                    return target as Mech;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }

    public ZNode targetStructureNode
    {
        get;set;
    }

    public ZAnimDefRefNode targetStructure
    {
        get
        {
            if (target != null)
            {
                if (target is ZAnimDefRefNode)
                {
                    return target as ZAnimDefRefNode;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }

    public Transform targetMainBody
    {
        get
        {
            // A mech target resolves to its torso, a structure to its own transform.
            if (targetMech != null)
            {
                return targetMech.torso;
            }
            else if (targetStructure != null)
            {
                return targetStructure.gameObject.transform;
            }
            else
            {
                return null;
            }
        }
    }

    public Vector3 targetMainBodyCenter
    {
        get
        {
            // Without a target this returns Vector3.zero, which looks the same as a real point at
            // the world origin.
            if(targetMainBody != null)
            {
                if(targetMech != null)
                {
                    return targetMainBody.position;
                }
                else if(targetStructureNode != null)
                {
                    Vector3 pos = Vector3.zero;
                    if(targetStructureNode.object3D != null)
                    {
                        // TransformPoint moves the bounding box center from the structure's local
                        // space into world space.
                        pos = targetStructure.transform.TransformPoint(targetStructureNode.object3D.bboxes.unk140.center);
                    }
                    else
                    {
                        pos = targetStructure.transform.position;
                    }

                    return pos;
                }
                else
                {
                    return targetMainBody.position;
                }
            }
            else
            {
                return Vector3.zero;
            }
        }
    }

    //   |-> InteractiveObjects END

    private ZMechDFN mechDfn
    {
        get
        {
            // Reads through variant, so it can create the default variant from the chassis.
            return variant.mechDefinition;
        }
    }

    public float tonnage
    {
        get
        {
            return TonnageFromDFN(chassis, mechDfn);
        }
    }

    public static float TonnageFromDFN(Chassis chassis, ZMechDFN dfn)
    {
        // Puma is fixed at 35 and the definition is not read. For other chassis, a missing
        // definition gives 0.
        if (chassis == Chassis.Puma)
        {
            return 35;
        }

        if (dfn != null)
        {
            return dfn.max_mass;
        }

        return 0;
    }

    /// <summary>
    ///        |-> Chassis START
    /// </summary>

    //Appropriated from the addon.
    public static Chassis randomValidChassis
    {
        get
        {
            Chassis returnValue = Chassis.Bushwacker;

            // The int overload of Random.Range excludes its maximum, so this picks one of the enum
            // values 0 to 18, and the earlier Bushwacker value is always overwritten.
            returnValue = (Chassis)(UnityEngine.Random.Range(0, 19));

            // Elemental is replaced by Shadowcat, so Shadowcat is picked twice as often as any
            // other chassis.
            if (returnValue == Chassis.Elemental)
            {
                returnValue = Chassis.Shadowcat;
            }

            return returnValue;
        }
    }
}
