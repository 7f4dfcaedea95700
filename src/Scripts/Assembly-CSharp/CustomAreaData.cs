/*
 * Holds the serializable settings of a custom area, such as fog, sun and ambient overrides,
 * tonnage and time limits, and spawn points. RepackageAndSend pushes the whole object to other
 * clients as a persistent-data patch keyed by the attached entry's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CustomAreaData
{
    public int ID;
    public int basedOnWorldID = 1;
    public string name;

    public float temperature = 24;
    public float tonnage = 100;
    public float fogStart = 60;
    public float fogEnd = 1000;
    public float fogHeightStart;
    public float fogHeightEnd = 100;

    public SerVector3[] spawnPoints;

    public bool hotDrop = true;
    public bool launched = true;

    public float timeLimit = -1;
    public float tonnageLimit = -1;
    public float lowTonnageLimit = -1;

    public bool customFog;
    public SerVector3 cFog;

    public bool customSun;
    public SerVector3 cSun;

    public bool customAmbient;
    public SerVector3 cAmb;

    public bool hidden;

    /// <summary>
    /// Excluded from serialization, so it is null on any deserialized copy until reattached;
    /// RepackageAndSend reads pdu.id and throws if it is unset.
    /// </summary>
    [NonSerialized] public NetBenchPersistentData pdu;
    
    internal void RepackageAndSend()
    {
        var main = Main.reader;

        List<byte[]> dataSegments = new List<byte[]>();
        dataSegments.Add(BitConverter.GetBytes(pdu.id));
        // The payload is the entry id, a zero int, then the serialized object, which is the same
        // three-segment layout OpPoint.ForceNetUpdate builds.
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
}
