// Stand-in for Mech3AxInterop.Wrapper, the managed entry of the native mech3ax reader: a reader archive's entries as JSON text.
using System.Collections.Generic;
using Mech3DotNet;
using Mech3DotNet.Zbd;

namespace Mech3AxInterop
{
	public static class Wrapper
	{
		public class RawDataBlock
		{
			public string onlyFileName;
			public string dataAsText;
		}

		// Reads a reader archive (see ReaderArchiveMw); a missing file throws, as the native reader fails.
		public static RawDataBlock[] ReaderMain(string path, GameType type)
		{
			var blocks = new List<RawDataBlock>();
			foreach (KeyValuePair<string, string> entry in ReaderArchiveMw.Read(path).entries)
			{
				blocks.Add(new RawDataBlock { onlyFileName = entry.Key, dataAsText = entry.Value });
			}
			return blocks.ToArray();
		}

		// The block of that name, or null.
		public static RawDataBlock GetBlockEntry(RawDataBlock[] blocks, string name)
		{
			foreach (RawDataBlock block in blocks)
			{
				if (block.onlyFileName == name)
				{
					return block;
				}
			}
			return null;
		}
	}
}
