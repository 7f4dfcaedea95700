// Stand-in for Mech3DotNet's reader archives (Mech3DotNet.Zbd.ReaderArchiveMw, Mech3DotNet.Reader.Structs): entries of reader JSON by name.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Mech3DotNet.Types;

namespace Mech3DotNet.Reader.Structs
{
	public struct SatMap
	{
		public string name;
		public string bitmap;
		public float mpp;
		public Vec3 offset;
	}
}

namespace Mech3DotNet.Zbd
{
	using SatMap = Mech3DotNet.Reader.Structs.SatMap;

	// The archive is one JSON object: each entry's name (without extension) maps to the reader JSON that mech3ax
	// gives for it, nested arrays where a key string is followed by its value array.
	public sealed class ReaderArchiveMw
	{
		internal readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

		public static ReaderArchiveMw Read(string path)
		{
			var archive = new ReaderArchiveMw();
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
			{
				foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
				{
					archive.entries.Add(new KeyValuePair<string, string>(entry.Name, entry.Value.GetRawText()));
				}
			}
			return archive;
		}

		// Entry "satmap": [[name, ["bitmap", [file], "mpp", [metres per pixel], "offset", [x, y, z]], name, [...], ...]].
		public List<SatMap> GetSatMaps()
		{
			var maps = new List<SatMap>();
			foreach (KeyValuePair<string, string> entry in entries)
			{
				if (entry.Key != "satmap")
				{
					continue;
				}
				using (JsonDocument doc = JsonDocument.Parse(entry.Value))
				{
					JsonElement list = doc.RootElement[0];
					for (int i = 0; i + 1 < list.GetArrayLength(); i += 2)
					{
						var map = new SatMap { name = list[i].GetString() };
						JsonElement props = list[i + 1];
						for (int j = 0; j + 1 < props.GetArrayLength(); j += 2)
						{
							JsonElement value = props[j + 1];
							switch (props[j].GetString())
							{
								case "bitmap": map.bitmap = value[0].GetString(); break;
								case "mpp": map.mpp = value[0].GetSingle(); break;
								case "offset": map.offset = new Vec3(value[0].GetSingle(), value[1].GetSingle(), value[2].GetSingle()); break;
							}
						}
						maps.Add(map);
					}
				}
			}
			return maps;
		}
	}
}
