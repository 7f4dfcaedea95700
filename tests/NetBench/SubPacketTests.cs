using System;
using System.Linq;
using Xunit;

// The game's sub-packet inside the data1 of a Data packet: NBPCustomData writes it, NetWrapper reads it back.
public class SubPacketTests
{
	// NetWrapper.Update's rule for a Data packet's data1: [int dType][int subID], the rest is the payload
	static NBPCustomData Read(byte[] data1)
	{
		// Layout is [int dType][int subID][payload], 4 bytes each for the ints, so the payload is
		// everything after offset 8; data1 shorter than 8 bytes throws in ToInt32.
		NBPCustomData subPackage = new NBPCustomData();
		int rOffset = 0;
		subPackage.dType = (NetWrapper.DataType)BitConverter.ToInt32(data1, rOffset);
		rOffset += 4;
		subPackage.subID = BitConverter.ToInt32(data1, rOffset);
		rOffset += 4;
		subPackage.data = new byte[data1.Length - rOffset];
		Array.Copy(data1, rOffset, subPackage.data, 0, data1.Length - rOffset);
		return subPackage;
	}

	[Fact]
	public void SequencedIsTheLayoutNetWrapperReadsBack()
	{
		NBPCustomData sent = new NBPCustomData { dType = NetWrapper.DataType.DamageData, subID = 3, data = new byte[] { 1, 2, 3, 4, 5 } };
		byte[] bytes = sent.sequenced;
		// 4 bytes dType + 4 bytes subID + 5 payload bytes = 13.
		Assert.Equal(13, bytes.Length);
		Assert.Equal((int)NetWrapper.DataType.DamageData, BitConverter.ToInt32(bytes, 0));
		Assert.Equal(3, BitConverter.ToInt32(bytes, 4));
		Assert.Equal(sent.data, bytes.Skip(8).ToArray());
		NBPCustomData read = Read(bytes);
		Assert.Equal(sent.dType, read.dType);
		Assert.Equal(sent.subID, read.subID);
		Assert.Equal(sent.data, read.data);

		// a trigger (NetWrapper's nag) carries no payload and is about the sender's player mech
		read = Read(new NBPCustomData { dType = NetWrapper.DataType.NagPlayer }.sequenced);
		Assert.Equal(NetWrapper.DataType.NagPlayer, read.dType);
		// subID is left unset here, so -1 is the value the reader must see for "the sender's own
		// mech".
		Assert.Equal(-1, read.subID);
		// Without data set, sequenced is just the 8 header bytes.
		Assert.Empty(read.data);
	}
}
