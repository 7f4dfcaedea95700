/*
 * Serializable shared data unit with an id, a target id, three byte payloads, a shard channel, a
 * lifetime and an owner. Fields marked NonSerialized hold runtime lock and build state and are
 * left out of serialization.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NetBenchPersistentData
{
    public int id;
    public int destinedId;
    public byte[] data0;
    public byte[] data1;
    public byte[] data2;
    public int shardChannel;
    [NonSerialized]
    public int lockedToID;
    [NonSerialized]
    public uint buildProgress;
    [NonSerialized]
    public bool beingBuilt;
    [NonSerialized]
    internal bool streamStop;
    [NonSerialized]
    public Dictionary<int, NetBench.PendingIndexedByte[]> pendingStreams = new Dictionary<int, NetBench.PendingIndexedByte[]>();
    public float life = -1f;
    public int owner = -1;
}
