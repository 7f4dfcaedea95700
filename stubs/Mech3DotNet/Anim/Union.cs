// Stand-in for Mech3DotNet's discriminated unions (EventData, If, Execution ...): a variant tag plus its payload, and their JSON form.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mech3DotNet.Types.Anim
{
	// A union: `Variant` says which case it holds; `AsX()` returns that case's payload (none for unit cases).
	public abstract class Union<V> where V : struct, Enum
	{
		public V Variant { get; }
		internal readonly object value;

		protected Union(V variant, object value)
		{
			Type payload = PayloadAttribute.Of(variant);
			if (payload == null ? value != null : !payload.IsInstanceOfType(value))
				throw new ArgumentException(typeof(V).DeclaringType.Name + "." + variant + " holds " + (payload == null ? "nothing" : payload.Name));
			Variant = variant;
			this.value = value;
		}

		protected T As<T>(V variant)
		{
			if (!EqualityComparer<V>.Default.Equals(Variant, variant))
				throw new InvalidOperationException(GetType().Name + " is " + Variant + ", not " + variant);
			return (T)value;
		}
	}

	// The payload type of a union case (on the case's enum member); a case without it holds nothing.
	[AttributeUsage(AttributeTargets.Field)]
	internal sealed class PayloadAttribute : Attribute
	{
		public readonly Type type;

		public PayloadAttribute(Type type)
		{
			this.type = type;
		}

		public static Type Of(Enum variant)
		{
			return variant.GetType().GetField(variant.ToString())?.GetCustomAttribute<PayloadAttribute>()?.type;
		}
	}

	// JSON form of a union: {"variant": "<case>", "value": <payload>} ("value" left out for a case that holds nothing).
	internal sealed class UnionConverterFactory : JsonConverterFactory
	{
		public override bool CanConvert(Type type)
		{
			return VariantsOf(type) != null;
		}

		public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options)
		{
			return (JsonConverter)Activator.CreateInstance(typeof(UnionConverter<,>).MakeGenericType(type, VariantsOf(type)));
		}

		static Type VariantsOf(Type type)
		{
			for (Type t = type.BaseType; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Union<>))
					return t.GetGenericArguments()[0];
			}
			return null;
		}

		sealed class UnionConverter<T, V> : JsonConverter<T> where T : Union<V> where V : struct, Enum
		{
			public override T Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
			{
				using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
				{
					V variant = Enum.Parse<V>(doc.RootElement.GetProperty("variant").GetString());
					Type payload = PayloadAttribute.Of(variant);
					object value = null;
					if (payload != null && doc.RootElement.TryGetProperty("value", out JsonElement el))
						value = el.Deserialize(payload, options);
					return (T)Activator.CreateInstance(typeof(T), variant, value);
				}
			}

			public override void Write(Utf8JsonWriter writer, T union, JsonSerializerOptions options)
			{
				writer.WriteStartObject();
				writer.WriteString("variant", union.Variant.ToString());
				if (union.value != null)
				{
					writer.WritePropertyName("value");
					JsonSerializer.Serialize(writer, union.value, union.value.GetType(), options);
				}
				writer.WriteEndObject();
			}
		}
	}
}
