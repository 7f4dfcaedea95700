// Stand-in for the copying behind Unity's Object.Instantiate: a GameObject hierarchy with all its components, or an
// asset member-wise. Fields are copied by reflection: arrays, lists, dictionaries and [Serializable] values (UnityEvents
// too) are copied; references to Unity objects, and the targets of delegates (UnityEvent listeners), that lie inside
// the original hierarchy are pointed at the clone's matching objects; references outside stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	sealed class Cloner
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// the engine's own bookkeeping, not the object's data
		static readonly HashSet<FieldInfo> skipped = new HashSet<FieldInfo>
		{
			typeof(MonoBehaviour).GetField("awoken", Declared),
			typeof(MonoBehaviour).GetField("started", Declared),
			typeof(Transform).GetField("parentTransform", Declared),
			typeof(Transform).GetField("children", Declared),
		};
		static readonly Dictionary<Type, FieldInfo[]> fieldsOf = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();

		// original -> copy, for the Unity objects of the hierarchy and for the values copied so far
		readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		readonly List<(Object original, Object copy)> pairs = new List<(Object, Object)>();

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? pose)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Cloner cloner = new Cloner();
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				Object asset = original.ShallowCopy();
				cloner.map[original] = asset;
				cloner.CopyFields(original, asset, typeof(Object));
				asset.name = original.name + "(Clone)";
				return asset;
			}
			GameObject root = cloner.CloneTree(go, null);
			foreach ((Object from, Object to) in cloner.pairs)
			{
				to.hideFlags = from.hideFlags;
				cloner.CopyFields(from, to, typeof(Component));
			}
			root.name = go.name + "(Clone)";
			Transform source = go.transform, clone = root.transform;
			if (source.parent != null && (parent == null || worldPositionStays) && pose == null)
			{
				clone.localPosition = source.position;
				clone.localRotation = source.rotation;
				clone.localScale = source.lossyScale;
			}
			if (parent != null)
				clone.SetParent(parent, worldPositionStays);
			if (pose != null)
			{
				clone.position = pose.Value.position;
				clone.rotation = pose.Value.rotation;
			}
			Awaken(root);
			return (Object)cloner.map[original];
		}

		GameObject CloneTree(GameObject source, Transform parent)
		{
			GameObject copy = new GameObject(source.name, source.transform.GetType());
			copy.active = source.active;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.hideFlags = source.hideFlags;
			map[source] = copy;
			map[source.transform] = copy.transform;
			pairs.Add((source.transform, copy.transform));
			if (parent != null)
				copy.transform.Attach(parent);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component added = (Component)Activator.CreateInstance(c.GetType(), true);
				added.gameObject = copy;
				copy.components.Add(added);
				map[c] = added;
				pairs.Add((c, added));
			}
			foreach (Transform child in source.transform.children)
				if (!child.gameObject.destroyed)
					CloneTree(child.gameObject, copy.transform);
			return copy;
		}

		// Awake and OnEnable of the clone's active components, as AddComponent runs them, once all are copied
		static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToArray())
				if (!c.destroyed)
					EngineLoop.Awaken(c);
			foreach (Transform child in go.transform.children.ToArray())
				Awaken(child.gameObject);
		}

		// the instance fields declared below `upTo` (the engine's base classes keep their own state)
		static FieldInfo[] Fields(Type type, Type upTo)
		{
			lock (fieldsOf)
			{
				if (!fieldsOf.TryGetValue(type, out FieldInfo[] fields))
				{
					List<FieldInfo> list = new List<FieldInfo>();
					for (Type t = type; t != null && t != upTo && t != typeof(Object) && t != typeof(object); t = t.BaseType)
						foreach (FieldInfo f in t.GetFields(Declared))
							if (!skipped.Contains(f))
								list.Add(f);
					fieldsOf[type] = fields = list.ToArray();
				}
				return fields;
			}
		}

		void CopyFields(object from, object to, Type upTo)
		{
			foreach (FieldInfo f in Fields(from.GetType(), upTo))
				f.SetValue(to, Copy(f.GetValue(from)));
		}

		// values that copy as they are: primitives, enums, strings and structs made of them
		static bool IsPlain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer)
				return true;
			if (!t.IsValueType)
				return false;
			lock (plain)
			{
				if (plain.TryGetValue(t, out bool known))
					return known;
			}
			bool result = true;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				result &= f.FieldType != t && IsPlain(f.FieldType);
			lock (plain)
				plain[t] = result;
			return result;
		}

		object Copy(object value)
		{
			if (value == null)
				return null;
			Type t = value.GetType();
			if (IsPlain(t))
				return value;
			if (value is Object o)
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (map.TryGetValue(value, out object done))
				return done;
			if (value is Delegate d)
				return CopyDelegate(d);
			if (t.IsValueType)
			{
				// a boxed copy already: its fields are copied in place
				CopyFields(value, value, null);
				return value;
			}
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				map[value] = copy;
				if (array.Rank == 1 && !IsPlain(t.GetElementType()))
					for (int i = 0; i < copy.Length; i++)
						copy.SetValue(Copy(array.GetValue(i)), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value, copy = (IList)Activator.CreateInstance(t, list.Count);
				map[value] = copy;
				foreach (object item in list)
					copy.Add(Copy(item));
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)value;
				IDictionary copy = (IDictionary)Activator.CreateInstance(t, t.GetProperty("Comparer").GetValue(value));
				map[value] = copy;
				foreach (DictionaryEntry e in dict)
					copy.Add(Copy(e.Key), Copy(e.Value));
				return copy;
			}
			if (IsUnityEvent(t) || (t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.")) || (IsClosure(t) && Reaches(value)))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(t);
				map[value] = copy;
				CopyFields(value, copy, null);
				return copy;
			}
			// anything else is shared by the original and the clone
			return value;
		}

		static bool IsUnityEvent(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.Name == "UnityEventBase")
					return true;
			return false;
		}

		// a lambda's captured variables (a compiler-generated class)
		static bool IsClosure(Type t)
		{
			return t.IsDefined(typeof(CompilerGeneratedAttribute), false) && t.Name.Contains("DisplayClass");
		}

		// whether a closure holds an object of the original hierarchy, itself or through an outer closure
		bool Reaches(object closure)
		{
			foreach (FieldInfo f in Fields(closure.GetType(), null))
			{
				object v = f.GetValue(closure);
				if (v is Object o ? map.ContainsKey(o) : v != null && IsClosure(v.GetType()) && Reaches(v))
					return true;
			}
			return false;
		}

		// a listener whose target lies in the original hierarchy is re-created on the clone's matching object
		Delegate CopyDelegate(Delegate d)
		{
			Delegate[] parts = d.GetInvocationList();
			if (parts.Length > 1)
			{
				Delegate[] copies = Array.ConvertAll(parts, CopyDelegate);
				return Delegate.Combine(copies);
			}
			object target = d.Target, copy = target;
			if (target is Object o)
				copy = map.TryGetValue(o, out object mapped) ? mapped : o;
			else if (target != null && IsClosure(target.GetType()))
				copy = Copy(target);
			Delegate result = ReferenceEquals(copy, target) ? d : Delegate.CreateDelegate(d.GetType(), copy, d.Method);
			map[d] = result;
			return result;
		}
	}
}
