// Stand-in for Unity's Resources and TextAsset: serves the assets that the project registers before the scene loads;
// missing art is a blank placeholder of the requested type, a missing prefab or text is null, as in Unity.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		// Not Unity API: the stand-in's way in for the project's assets (built in C# under src/) and
		// for the host. A GameObject registered becomes a prefab: it and its children leave the scene and get no
		// messages (register the root before adding components under it, so that no Awake runs on the prefab).
		// An asset without a name takes the last part of its path, as Unity names an asset after its file
		public static void Register(string path, Object asset)
		{
			if (string.IsNullOrEmpty(asset.name))
				asset.name = path.Substring(path.LastIndexOf('/') + 1);
			if (asset is GameObject go)
			{
				go.isAsset = true;
				if (go.transform.parent == null)
					EngineLoop.Unregister(go);
			}
			assets[path] = asset;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (assets.TryGetValue(path, out Object asset) && asset)
			{
				Object found = As(asset, systemTypeInstance);
				if (found != null)
					return found;
			}
			// Unity's Load returns null for any missing path or type; here art gets a blank
			// placeholder, stored under the path so later loads return that same object.
			if (!IsArt(systemTypeInstance))
				return null;
			Object placeholder = Placeholder(systemTypeInstance);
			placeholder.name = path.Substring(path.LastIndexOf('/') + 1);
			assets[path] = placeholder;
			return placeholder;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = path.TrimEnd('/') + "/";
			List<string> paths = new List<string>();
			foreach (string p in assets.Keys)
				if (path.Length == 0 || p.Equals(path, StringComparison.OrdinalIgnoreCase) || p.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
					paths.Add(p);
			paths.Sort(StringComparer.OrdinalIgnoreCase);
			List<T> found = new List<T>();
			foreach (string p in paths)
				if (assets[p] && As(assets[p], typeof(T)) is T t)
					found.Add(t);
			return found.ToArray();
		}

		// the assets stay registered: a later Load finds them again, as Unity reloads an unloaded asset
		public static void UnloadAsset(Object assetToUnload) { }

		// a prefab answers for the component of the requested type on its root
		static Object As(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset))
				return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return null;
		}

		// art has a blank stand-in; prefabs, scripts and texts with data do not
		static bool IsArt(Type type)
		{
			return type != typeof(Object) && !type.IsAbstract && typeof(Object).IsAssignableFrom(type)
				&& !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type);
		}

		static Object Placeholder(Type type)
		{
			try
			{
				return (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				Object blank = (Object)RuntimeHelpers.GetUninitializedObject(type);
				blank.Renew();
				return blank;
			}
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }

		public string text { get; }
	}
}
