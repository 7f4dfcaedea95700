using System;

/// <summary>
/// A game sub-packet, the data1 of a NetBenchPacket of type Data: [int32 dType][int32 subID][data], read back by NetWrapper.
/// </summary>
public class NBPCustomData
{
    /// <summary>
    /// What the data means.
    /// </summary>
    public NetWrapper.DataType dType;
    /// <summary>
    /// The mech of the sender it is about: -1 its player mech, else the myNetSubID of one of its bots.
    /// </summary>
    public int subID = -1;
    /// <summary>
    /// The payload, which may be null (triggers carry none).
    /// </summary>
    public byte[] data;

    /// <summary>
    /// The sub-packet as bytes, ready for NetBenchPacket.data1.
    /// </summary>
    public byte[] sequenced
    {
        get
        {
            int length = data != null ? data.Length : 0;
            byte[] ret = new byte[8 + length];
            Buffer.BlockCopy(BitConverter.GetBytes((int)dType), 0, ret, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(subID), 0, ret, 4, 4);
            if (data != null)
            {
                Buffer.BlockCopy(data, 0, ret, 8, length);
            }
            return ret;
        }
    }
}
