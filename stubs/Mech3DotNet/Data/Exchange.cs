// Stand-in for Mech3DotNet's exchange layer (Mech3DotNet.Exchange): type converters that the archive reader applies to the JSON it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mech3DotNet.Exchange;

namespace Mech3DotNet.Exchange
{
	public static class Options
	{
		// Converters for the generic vector types (Motion<TQuaternion, TVec3>); UnityJsonConverters sets Unity's.
		public static List<TypeConverter> DefaultConverters = new List<TypeConverter>();
	}

	public readonly struct TypeConverter
	{
		internal readonly Func<JsonConverter> json;

		TypeConverter(Func<JsonConverter> json)
		{
			this.json = json;
		}

		public static TypeConverter From<T>(TypeConverter<T> converter)
		{
			return new TypeConverter(() => new JsonAdapter<T>(converter));
		}
	}

	public sealed class TypeConverter<T>
	{
		internal readonly Func<Deserializer, T> deserialize;
		internal readonly Action<T, Serializer> serialize;

		public TypeConverter(Func<Deserializer, T> deserialize, Action<T, Serializer> serialize)
		{
			this.deserialize = deserialize;
			this.serialize = serialize;
		}
	}

	public sealed class Serializer
	{
		readonly Utf8JsonWriter writer;
		internal int open;

		internal Serializer(Utf8JsonWriter writer)
		{
			this.writer = writer;
		}

		public void SerializeStruct(ulong fieldCount)
		{
			writer.WriteStartObject();
			open++;
		}

		public void SerializeFieldName(string name) => writer.WritePropertyName(name);

		public void SerializeF32(float value) => writer.WriteNumberValue(value);

		internal void Close()
		{
			for (; open > 0; open--)
			{
				writer.WriteEndObject();
			}
		}
	}

	public sealed class Deserializer
	{
		JsonElement current;

		internal Deserializer(JsonElement value)
		{
			current = value;
		}

		// Yields each field's name; the value read next is that field's.
		public IEnumerable<string> DeserializeStruct()
		{
			JsonElement obj = current;
			if (obj.ValueKind != JsonValueKind.Object)
			{
				throw new InvalidOperationException("Expected a struct, found " + obj.ValueKind);
			}
			foreach (JsonProperty field in obj.EnumerateObject())
			{
				current = field.Value;
				yield return field.Name;
			}
		}

		public float DeserializeF32() => current.GetSingle();
	}

	public sealed class Field<V>
	{
		V value;
		bool isSet;

		public V Value
		{
			set
			{
				this.value = value;
				isSet = true;
			}
		}

		public V Unwrap(string typeName, string fieldName)
		{
			if (!isSet)
			{
				throw new InvalidOperationException("Field '" + fieldName + "' of '" + typeName + "' is missing");
			}
			return value;
		}
	}

	public sealed class UnknownFieldException : Exception
	{
		public UnknownFieldException(string typeName, string fieldName) : base("Unknown field '" + fieldName + "' of '" + typeName + "'") { }
	}

	sealed class JsonAdapter<T> : JsonConverter<T>
	{
		readonly TypeConverter<T> converter;

		public JsonAdapter(TypeConverter<T> converter)
		{
			this.converter = converter;
		}

		public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
			{
				return converter.deserialize(new Deserializer(doc.RootElement));
			}
		}

		public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
		{
			var s = new Serializer(writer);
			converter.serialize(value, s);
			s.Close();
		}
	}
}

namespace Mech3DotNet.Zbd
{
	// The stand-in's archives (gamez, anim, motion) are the Mech3DotNet types as System.Text.Json writes them:
	// public fields, enums as strings, and the types of Options.DefaultConverters through those converters.
	internal static class JsonArchive
	{
		internal static JsonSerializerOptions Options()
		{
			var options = new JsonSerializerOptions { IncludeFields = true };
			options.Converters.Add(new JsonStringEnumConverter());
			foreach (TypeConverter converter in Exchange.Options.DefaultConverters)
			{
				options.Converters.Add(converter.json());
			}
			return options;
		}

		internal static T Read<T>(string path) => JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options());
	}
}
