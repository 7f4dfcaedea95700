/*
 * Serializable containers for a saved server session: server settings, persistent data units,
 * named boolean flags, and records of banned and past clients by address, hash, name and quota.
 */
using System;

[Serializable]
public class SessionInfo
{
    public NetBenchServerInfo serverInfo;
    public NetBenchPersistentData[] pduInfo;
    public SavedServerFlag[] flags;
    public ClientRecord[] banned;
    public ClientRecord[] historic;
}

[Serializable]
public struct SavedServerFlag
{
    public string name;
    public bool value;

    public SavedServerFlag(string n, bool val)
    {
        name = n;
        value = val;
    }
}

[Serializable]
public class ClientRecord
{
    public string ip;
    public string hsh;
    public string name;
    public int quota;
}

[Serializable]
public struct DoubleUint
{
    public uint a;
    public uint b;

    public DoubleUint(uint ua, uint ub)
    {
        a = ua;
        b = ub;
    }
}
#pragma warning restore 1591
#pragma warning restore 0169
