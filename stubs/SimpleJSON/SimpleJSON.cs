// Stand-in for Bunny83's SimpleJSON: a JSON node tree with SimpleJSON's lookups and conversions; parsing is System.Text.Json's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
	}

	public abstract class JSONNode
	{
		// Scalars have no children: their indexers give null, as SimpleJSON's do.
		public virtual JSONNode this[int aIndex] => null;
		public virtual JSONNode this[string aKey] => null;
		public virtual int Count => 0;
		public virtual string Value => "";

		internal virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0;
		internal virtual bool AsBool => bool.TryParse(Value, out bool v) ? v : !string.IsNullOrEmpty(Value);

		// Arrays yield their items under an empty key, objects their fields.
		public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			yield break;
		}

		public static JSONNode Parse(string aJSON)
		{
			using (JsonDocument doc = JsonDocument.Parse(aJSON))
			{
				return Build(doc.RootElement);
			}
		}

		static JSONNode Build(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Array:
					var array = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray())
					{
						array.items.Add(Build(item));
					}
					return array;
				case JsonValueKind.Object:
					var obj = new JSONObject();
					foreach (JsonProperty field in e.EnumerateObject())
					{
						obj.fields[field.Name] = Build(field.Value);
					}
					return obj;
				case JsonValueKind.String: return new JSONString(e.GetString());
				case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
				case JsonValueKind.True: return new JSONBool(true);
				case JsonValueKind.False: return new JSONBool(false);
				default: return new JSONNull();
			}
		}

		public static implicit operator JSONNode(KeyValuePair<string, JSONNode> aKeyValue) => aKeyValue.Value;
		public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
		public static implicit operator float(JSONNode d) => d == null ? 0f : (float)d.AsDouble;
		public static implicit operator int(JSONNode d) => d == null ? 0 : (int)d.AsDouble;
		public static implicit operator bool(JSONNode d) => d == null ? false : d.AsBool;

		// From SimpleJSON's Unity extension: [x, y, z] or {"x", "y", "z"}; anything else is zero.
		public static implicit operator Vector3(JSONNode d)
		{
			if (d is JSONArray)
			{
				return new Vector3(d[0], d[1], d[2]);
			}
			if (d is JSONObject)
			{
				return new Vector3(d["x"], d["y"], d["z"]);
			}
			return Vector3.zero;
		}

		// A JSON null and a missing item or field equal null; a string, number or bool equals the same value.
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			bool aIsNull = a is null || a is JSONNull;
			bool bIsNull = b is null || b is JSONNull;
			if (aIsNull && bIsNull)
			{
				return true;
			}
			return !aIsNull && a.Equals(b);
		}

		public static bool operator !=(JSONNode a, object b) => !(a == b);

		public override bool Equals(object obj) => ReferenceEquals(this, obj);

		public override int GetHashCode() => base.GetHashCode();
	}

	sealed class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> items = new List<JSONNode>();

		/// <summary>
		/// An out-of-range index here, and a missing key in JSONObject, give a JSONNull, where
		/// SimpleJSON gives a lazy creator node; both compare equal to null.
		/// </summary>
		public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONNull();
		public override int Count => items.Count;

		public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			foreach (JSONNode item in items)
			{
				yield return new KeyValuePair<string, JSONNode>(string.Empty, item);
			}
		}
	}

	sealed class JSONObject : JSONNode
	{
		internal readonly Dictionary<string, JSONNode> fields = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey] => fields.TryGetValue(aKey, out JSONNode v) ? v : new JSONNull();
		public override int Count => fields.Count;

		public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => fields.GetEnumerator();
	}

	sealed class JSONString : JSONNode
	{
		readonly string data;

		public JSONString(string data)
		{
			this.data = data;
		}

		public override string Value => data;

		public override bool Equals(object obj) => base.Equals(obj) || (obj is string s && s == data) || (obj is JSONString n && n.data == data);

		public override int GetHashCode() => data.GetHashCode();
	}

	sealed class JSONNumber : JSONNode
	{
		readonly double data;

		public JSONNumber(double data)
		{
			this.data = data;
		}

		public override string Value => data.ToString(CultureInfo.InvariantCulture);
		internal override double AsDouble => data;
		internal override bool AsBool => data != 0;

		public override bool Equals(object obj)
		{
			if (base.Equals(obj))
			{
				return true;
			}
			if (obj is JSONNumber n)
			{
				return n.data == data;
			}
			// Decimal, ushort and sbyte values never equal a number in this stub, unlike
			// SimpleJSON, which also compares those by converting them to double.
			return (obj is int || obj is long || obj is float || obj is double || obj is short || obj is byte || obj is uint || obj is ulong)
				&& Convert.ToDouble(obj, CultureInfo.InvariantCulture) == data;
		}

		public override int GetHashCode() => data.GetHashCode();
	}

	sealed class JSONBool : JSONNode
	{
		readonly bool data;

		public JSONBool(bool data)
		{
			this.data = data;
		}

		public override string Value => data ? "true" : "false";
		internal override double AsDouble => data ? 1 : 0;
		internal override bool AsBool => data;

		public override bool Equals(object obj) => base.Equals(obj) || (obj is bool b && b == data) || (obj is JSONBool n && n.data == data);

		public override int GetHashCode() => data.GetHashCode();
	}

	// A JSON null, and what a missing item or field gives: it equals null, has no children and converts to defaults.
	sealed class JSONNull : JSONNode
	{
		public override JSONNode this[int aIndex] => this;
		public override JSONNode this[string aKey] => this;
		public override string Value => "null";
		internal override double AsDouble => 0;
		internal override bool AsBool => false;

		public override bool Equals(object obj) => obj is null || obj is JSONNull;

		public override int GetHashCode() => 0;
	}
}
