// Stands in for Unity's JsonUtility: reflection-based JSON that follows Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		// Serialization depth limit, as in Unity (guards against self-nesting classes).
		const int MaxDepth = 10;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		// Engine value types, serialized by these member names (read by reflection: no compile-time dependency).
		static readonly Dictionary<string, string[]> EngineStructs = new Dictionary<string, string[]>
		{
			{ "UnityEngine.Vector2", new[] { "x", "y" } },
			{ "UnityEngine.Vector3", new[] { "x", "y", "z" } },
			{ "UnityEngine.Vector4", new[] { "x", "y", "z", "w" } },
			{ "UnityEngine.Vector2Int", new[] { "x", "y" } },
			{ "UnityEngine.Vector3Int", new[] { "x", "y", "z" } },
			{ "UnityEngine.Quaternion", new[] { "x", "y", "z", "w" } },
			{ "UnityEngine.Color", new[] { "r", "g", "b", "a" } },
			{ "UnityEngine.Color32", new[] { "r", "g", "b", "a" } },
			{ "UnityEngine.Rect", new[] { "x", "y", "width", "height" } },
		};

		sealed class Member
		{
			public string Name;
			public Type Type;
			public Func<object, object> Get;
			public Action<object, object> Set;
		}

		static readonly ConcurrentDictionary<Type, Member[]> MemberCache = new ConcurrentDictionary<Type, Member[]>();

		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			Type type = obj.GetType();
			if (IsEngineObject(type) && !IsScriptObject(type))
				throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
			if (!IsObjectType(type))
				return "{}";
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj, type, prettyPrint, 0, 0);
			return sb.ToString();
		}

		public static T FromJson<T>(string json)
		{
			object obj = FromJson(json, typeof(T));
			return obj == null ? default(T) : (T)obj;
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			if (type.IsAbstract || type.ContainsGenericParameters || !IsObjectType(type) || IsEngineObject(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			using (JsonDocument doc = Parse(json))
			{
				object obj = Create(type);
				ReadObject(doc.RootElement, obj, type);
				return obj;
			}
		}

		// ---- type rules ----

		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

		static bool DerivesFrom(Type t, string fullName)
		{
			for (Type b = t; b != null; b = b.BaseType)
				if (b.FullName == fullName)
					return true;
			return false;
		}

		static bool IsEngineObject(Type t) => DerivesFrom(t, "UnityEngine.Object");

		static bool IsScriptObject(Type t) => DerivesFrom(t, "UnityEngine.MonoBehaviour") || DerivesFrom(t, "UnityEngine.ScriptableObject");

		// Top level must be a class or struct, not a primitive, string, enum or collection.
		static bool IsObjectType(Type t) => !(t.IsPrimitive || t.IsEnum || t.IsArray || t.IsPointer || IsList(t) || t == typeof(string) || t == typeof(decimal)
			|| typeof(Delegate).IsAssignableFrom(t));

		static bool IsSupported(Type t, bool inCollection)
		{
			if (t.IsPrimitive)
				return t != typeof(IntPtr) && t != typeof(UIntPtr);
			if (t == typeof(string) || t.IsEnum || EngineStructs.ContainsKey(t.FullName ?? ""))
				return true;
			if (t.IsArray || IsList(t))
				return !inCollection && (!t.IsArray || t.GetArrayRank() == 1) && IsSupported(ElementType(t), true);
			string ns = t.Namespace ?? "";
			// Engine value types that EngineStructs does not list, Bounds among them, fall to this
			// test and their fields are skipped in this stub, while Unity's serializer also writes
			// fields of types such as Bounds, LayerMask, Matrix4x4 and AnimationCurve.
			if (t.IsAbstract || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t) || IsEngineObject(t)
				|| ns == "UnityEngine" || ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSupported(f.FieldType, false))
				return false;
			if (f.IsPublic)
				return true;
			foreach (CustomAttributeData a in f.CustomAttributes)
				if (a.AttributeType.FullName == "UnityEngine.SerializeField")
					return true;
			return false;
		}

		static Member[] Members(Type type)
		{
			return MemberCache.GetOrAdd(type, t =>
			{
				List<Member> list = new List<Member>();
				if (EngineStructs.TryGetValue(t.FullName ?? "", out string[] names))
				{
					foreach (string name in names)
					{
						FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public);
						PropertyInfo p = f == null ? t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public) : null;
						if (f != null)
							list.Add(new Member { Name = name, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue });
						else if (p != null && p.CanRead && p.CanWrite)
							list.Add(new Member { Name = name, Type = p.PropertyType, Get = p.GetValue, Set = p.SetValue });
					}
					return list.ToArray();
				}
				// Base-class fields first; engine base classes (MonoBehaviour...) contribute nothing.
				List<Type> chain = new List<Type>();
				for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType) && b.Namespace != "UnityEngine"; b = b.BaseType)
					chain.Insert(0, b);
				foreach (Type b in chain)
					foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerializedField(f))
							list.Add(new Member { Name = f.Name, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue });
				return list.ToArray();
			});
		}

		static object Create(Type t)
		{
			if (t == typeof(string))
				return "";
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// ---- writing ----

		static void NewLine(StringBuilder sb, bool pretty, int level)
		{
			if (pretty)
				sb.Append('\n').Append(' ', level * 4);
		}

		static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int level, int depth)
		{
			sb.Append('{');
			Member[] members = depth > MaxDepth ? new Member[0] : Members(type);
			for (int i = 0; i < members.Length; i++)
			{
				if (i > 0)
					sb.Append(',');
				NewLine(sb, pretty, level + 1);
				WriteString(sb, members[i].Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, members[i].Get(obj), members[i].Type, pretty, level + 1, depth);
			}
			if (members.Length > 0)
				NewLine(sb, pretty, level);
			sb.Append('}');
		}

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level, int depth)
		{
			if (t == typeof(string))
				WriteString(sb, (string)v ?? "");
			else if (t == typeof(bool))
				sb.Append((bool)v ? "true" : "false");
			else if (t == typeof(float) || t == typeof(double))
				sb.Append(FormatFloat(t == typeof(float) ? (float)v : (double)v, t == typeof(float)));
			else if (t == typeof(char))
				sb.Append(((int)(char)v).ToString(Inv));
			else if (t.IsEnum)
				sb.Append(Convert.ToString(Convert.ChangeType(v, Enum.GetUnderlyingType(t), Inv), Inv));
			else if (t.IsPrimitive)
				sb.Append(Convert.ToString(v, Inv));
			else if (t.IsArray || IsList(t))
			{
				IList items = (IList)v;
				int count = items == null ? 0 : items.Count;
				sb.Append('[');
				for (int i = 0; i < count; i++)
				{
					if (i > 0)
						sb.Append(',');
					NewLine(sb, pretty, level + 1);
					WriteValue(sb, items[i], ElementType(t), pretty, level + 1, depth);
				}
				if (count > 0)
					NewLine(sb, pretty, level);
				sb.Append(']');
			}
			else
				WriteObject(sb, v ?? Create(t), t, pretty, level, depth + 1);
		}

		static string FormatFloat(double d, bool single)
		{
			if (double.IsNaN(d))
				return "\"NaN\"";
			if (double.IsInfinity(d))
				return d > 0 ? "\"Infinity\"" : "\"-Infinity\"";
			string s = single ? ((float)d).ToString("R", Inv) : d.ToString("R", Inv);
			return s.IndexOf('.') < 0 && s.IndexOf('E') < 0 ? s + ".0" : s;
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// ---- reading ----

		static JsonDocument Parse(string json)
		{
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
			if (doc.RootElement.ValueKind != JsonValueKind.Object)
			{
				doc.Dispose();
				throw new ArgumentException("JSON must represent an object type.");
			}
			return doc;
		}

		static void ReadObject(JsonElement el, object target, Type type)
		{
			foreach (Member m in Members(type))
				if (el.TryGetProperty(m.Name, out JsonElement v) && TryRead(v, m.Type, m.Get(target), out object value))
					m.Set(target, value);
		}

		static bool TryRead(JsonElement el, Type t, object existing, out object value)
		{
			value = null;
			JsonValueKind kind = el.ValueKind;
			if (t == typeof(string))
			{
				if (kind == JsonValueKind.String)
					value = el.GetString();
			}
			else if (t == typeof(bool))
			{
				if (kind == JsonValueKind.True || kind == JsonValueKind.False)
					value = kind == JsonValueKind.True;
				else if (kind == JsonValueKind.Number)
					value = el.GetDouble() != 0;
			}
			else if (t == typeof(float) || t == typeof(double))
			{
				string s = kind == JsonValueKind.Number ? el.GetRawText() : kind == JsonValueKind.String ? el.GetString() : null;
				if (t == typeof(float) && float.TryParse(s, NumberStyles.Float, Inv, out float f))
					value = f;
				else if (t == typeof(double) && double.TryParse(s, NumberStyles.Float, Inv, out double d))
					value = d;
			}
			else if (t.IsPrimitive || t.IsEnum)
			{
				if (t == typeof(char) && kind == JsonValueKind.String && el.GetString().Length == 1)
					value = el.GetString()[0];
				else if (kind == JsonValueKind.Number)
				{
					Type u = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
					object n = el.TryGetInt64(out long l) ? l : el.TryGetUInt64(out ulong ul) ? ul : (object)Math.Truncate(el.GetDouble());
					try
					{
						n = Convert.ChangeType(n, u, Inv);
						value = t.IsEnum ? Enum.ToObject(t, n) : n;
					}
					catch (OverflowException)
					{
					}
				}
			}
			else if (t.IsArray || IsList(t))
			{
				if (kind == JsonValueKind.Array)
				{
					Type et = ElementType(t);
					IList items = t.IsArray ? Array.CreateInstance(et, el.GetArrayLength()) : (IList)Activator.CreateInstance(t);
					int i = 0;
					foreach (JsonElement item in el.EnumerateArray())
					{
						object v = TryRead(item, et, null, out object r) ? r : Create(et);
						if (t.IsArray)
							items[i++] = v;
						else
							items.Add(v);
					}
					value = items;
				}
			}
			else if (kind == JsonValueKind.Object)
			{
				value = existing ?? Create(t);
				ReadObject(el, value, t);
			}
			return value != null;
		}
	}
}
