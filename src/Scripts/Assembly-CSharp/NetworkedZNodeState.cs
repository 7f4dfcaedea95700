/*
 * Serializable record of a named node's life value and shard, plus its unserialized
 * persistent-data entry.
 */
using System;

[Serializable]
public class NetworkedZNodeState
{
    public string nodeName;
    public float life;
    public int shard;
    [NonSerialized] public NetBenchPersistentData pdu;
}
