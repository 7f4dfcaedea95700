// Stand-in for Unity's Physics queries, RaycastHit and LayerMask: the queries answer from the enabled colliders of
// the active objects, with plain geometry (see Colliders.cs). Triggers are hit, as Unity's default settings do.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public struct LayerMask
	{
		// Unity's built-in layers, and the project's "Mech" layer: the mech collider parts that the code puts on it by name
		// (Mech.cs) are the ones it puts on layer 10 by number (UnitColliderManager.cs) and recognizes as 10 (Weapon.cs)
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, null, null, "Mech" };

		public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }
	}

	public static class Physics
	{
		// every layer but Ignore Raycast (2)
		const int DefaultRaycastLayers = ~(1 << 2);

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
					yield return c;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		// the nearest hit within maxDistance
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude < 1e-12f || maxDistance <= 0f)
				return false;
			Ray ray = new Ray(origin, direction);
			bool found = false;
			float nearest = maxDistance;
			foreach (Collider c in Colliders(layerMask))
			{
				if (!c.Cast(ray, nearest, out float distance, out Vector3 normal))
					continue;
				nearest = distance;
				hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c };
				found = true;
			}
			return found;
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		// the colliders that touch or lie inside the sphere
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
				if ((c.Closest(position) - position).sqrMagnitude <= radius * radius)
					found.Add(c);
			return found.ToArray();
		}
	}
}
