using System;
using System.Collections.Generic;

#pragma warning disable 1591

/// <summary>
/// Sent between server and clients.
/// </summary>
[Serializable]
public class NetBenchPacket
{
    /// <summary>
    /// Source of packet: Server->Client or Client->Server. If from is equal to is, it's probably a bug or the packet was meant for the local client or server.
    /// </summary>
    public int from = -1;
    /// <summary>
    /// Destination of packet: Server->Client or Client->Server
    /// </summary>
    public int to = -1;
    /// <summary>
    /// What does this packet mean?
    /// </summary>
    public MessageType msgType;

    /// <summary>
    /// Additional data
    /// </summary>
    public byte[] data1;

    /// <summary>
    /// Both buffers are static and shared by every packet. Compress must not run on two threads at
    /// once, because each call clears and refills the same lists.
    /// </summary>
    public static LinkedList<byte> globalByteConstructor;
    public LinkedList<byte> constructor
    {
        get
        {
            if(globalByteConstructor==null)
                globalByteConstructor = new LinkedList<byte>();
            return globalByteConstructor;
        }
    }
    public static LinkedList<byte[]> globalByteBundleConstructor;
    public LinkedList<byte[]> bundleConstructor
    {
        get
        {
            if(globalByteBundleConstructor==null)
                globalByteBundleConstructor = new LinkedList<byte[]>();
            return globalByteBundleConstructor;
        }
    }

    /// <summary>
    /// Compresses an instance of this packet into a byte array.
    /// </summary>
    /// <returns>The resulting buffer.</returns>
    public byte[] Compress()
    {
        // Layout is msgType, from and to as 4-byte ints in native byte order, followed by the raw
        // data1 bytes. A 5-byte data1 gives 17 bytes. The 12-byte header means the null return is
        // never reached.
        byte[] ret = null;
        bundleConstructor.Clear();
        bundleConstructor.AddLast(BitConverter.GetBytes((int)msgType));
        bundleConstructor.AddLast(BitConverter.GetBytes(from));
        bundleConstructor.AddLast(BitConverter.GetBytes(to));
        if(data1!=null)
        {
            bundleConstructor.AddLast(data1);
        }
        constructor.Clear();
        foreach(byte[] bundle in bundleConstructor)
        {
            foreach(byte b in bundle)
            {
                constructor.AddLast(b);
            }
        }
        if(constructor.Count > 0)
        {
            byte[] arr = new byte[constructor.Count];
            constructor.CopyTo(arr, 0);
            ret = arr;
        }
        return ret;
    }

    /// <summary>
    /// Decompresses a packet from a compressed byte array. If any part of data is missing or corrupt the process may throw a handled exception and resulting packet will be null.
    /// </summary>
    /// <param name="buffer">Byte array holding packet information.</param>
    /// <returns>The equivalent packet. Read as a whole, these two instances are equivalent. The resulting packet may be null.</returns>
    public static NetBenchPacket Inflate(byte[] buffer)
    {
        NetBenchPacket pk = null;
        // A null buffer or one under 12 bytes yields null. Exactly 12 bytes leaves data1 null, so
        // an empty data1 comes back as null.
        if(buffer!=null && buffer.Length>= 12)
        {
            pk = new NetBenchPacket();
            int location = 0;
            // The sender must use the same byte order. An unknown msgType number is cast without
            // any check.
            pk.msgType = (MessageType)(BitConverter.ToInt32(buffer, location));
            location += 4;
            pk.from = BitConverter.ToInt32(buffer, location);
            location += 4;
            pk.to = BitConverter.ToInt32(buffer, location);
            location += 4;
            if(buffer.Length>12)
            {
                pk.data1 = new byte[buffer.Length - location];
                Buffer.BlockCopy(buffer, location, pk.data1, 0, buffer.Length - location);
            }
        }
        return pk;
    }

    /// <summary>
    /// Creates a new instance of NetBenchPacket with the same settings as the source packet.
    /// </summary>
    /// <returns>A new instance of NetBenchPacket conforming to the original.</returns>
    public NetBenchPacket MakeCopy()
    {
        // This is a shallow copy: data1 is the same array as in the source.
        NetBenchPacket ret = new NetBenchPacket()
        {
            msgType = this.msgType,
            from = this.from,
            to = this.to,
            data1 = this.data1
        };
        return ret;
    }

    /// <summary>
    /// Message name.
    /// </summary>
    public enum MessageType { Data, NewClient, ClientQuit, IDget, ConnTerminated, GiveServerVersion, GiveGameVersion, FullAuth, AllocationRequest, AllocationConfirm, CompletePersistentData, PersistentDataPatch, PersistentDataRemove, PersistentDataNuke, RQusConvArray, GRarrayConvert, SetShard, SetShardUnidirectional, SetClientName, FlagSet, FlagUnSet, FlagRemove, ExpireSession, RestartSession, KickClient, BanClient, BanClientHsh, UnBanClientHsh, CacheStoreRequest, CacheStoreIDOpen, CacheStoreIDTaken, CacheStoreIDLock, CacheStoreChunk, CacheStoreChunkConfirm, CacheFetch, CacheFetchIDAvailable, CacheFetchIDMissing, CacheBuildAbort, CacheStoreQuotaExceeded, CacheRemove, Client_SetCustomInt1, Client_SetCustomInt2, Client_SetCustomInt3, CacheStoreDone, ClaimPDU, ReleasePDU, FreePDU, DonatePDU, StealPDU, CHStore, RelieveQuotas, FileTicket, AllTickets, RemTicket, BanList, BanListEntry, KillSoftCache, CacheRelAmount }
}
#pragma warning restore 1591
#pragma warning restore 0169
