// Stand-in for Mech3DotNet's anim.zbd reader (MW): the stand-in archive is a JSON object, entry name -> AnimDef (README).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mech3DotNet.Types.Anim;

namespace Mech3DotNet.Zbd
{
	public static class AnimMw
	{
		// Public fields, enums as strings, unions as {"variant", "value"}.
		internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			IncludeFields = true,
			Converters = { new JsonStringEnumConverter(), new UnionConverterFactory() },
		};

		public static Dictionary<string, Types.Anim.AnimDef> ReadAsDict(string path)
		{
			return JsonSerializer.Deserialize<Dictionary<string, Types.Anim.AnimDef>>(File.ReadAllText(path), Json);
		}
	}
}
