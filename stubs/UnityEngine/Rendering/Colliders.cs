// Stand-in for Unity's colliders (Box, Sphere, Mesh), Rigidbody, Collision/ContactPoint and the 2D colliders: plain
// holders, except that the 3D colliders answer the physics queries with plain geometry in world space through their
// Transform, and the 2D colliders raise the trigger events (Physics2D's step). No dynamics and no collision events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// the nearest entry along the ray (unit direction) in (0, maxDistance]; a ray that starts inside finds nothing
		internal abstract bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal);

		// the point of the collider (its volume, or its surface for a mesh) nearest to a world point
		internal abstract Vector3 Closest(Vector3 point);

		internal Matrix4x4 localToWorld { get { return transform.localToWorldMatrix; } }

		internal Mesh renderedMesh
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return f == null ? null : f.sharedMesh;
			}
		}
	}

	// an oriented box: center and size in the transform's local space
	public class BoxCollider : Collider
	{
		Vector3? boxCenter, boxSize;

		// until they are set, they fit the object's mesh as Unity fits a new BoxCollider (a unit box without one)
		public Vector3 center
		{
			get { return boxCenter ?? (renderedMesh == null ? Vector3.zero : renderedMesh.bounds.center); }
			set { boxCenter = value; }
		}

		public Vector3 size
		{
			get { return boxSize ?? (renderedMesh == null ? Vector3.one : renderedMesh.bounds.size); }
			set { boxSize = value; }
		}

		internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			Matrix4x4 toLocal = localToWorld.inverse;
			Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
			Vector3 c = center, half = Abs(size) * 0.5f;
			float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
			int axis = -1;
			distance = 0f;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float lo = c[i] - half[i], hi = c[i] + half[i];
				if (Mathf.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo || o[i] > hi)
						return false;
					continue;
				}
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				if (t1 > tEnter)
				{
					tEnter = t1;
					axis = i;
				}
				tExit = Mathf.Min(tExit, t2);
			}
			if (axis < 0 || tEnter > tExit || tEnter <= 0f || tEnter > maxDistance)
				return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			distance = tEnter;
			normal = NormalToWorld(toLocal, n);
			return true;
		}

		internal override Vector3 Closest(Vector3 point)
		{
			Matrix4x4 toWorld = localToWorld;
			Vector3 p = toWorld.inverse.MultiplyPoint3x4(point), c = center, half = Abs(size) * 0.5f;
			for (int i = 0; i < 3; i++)
				p[i] = Mathf.Clamp(p[i], c[i] - half[i], c[i] + half[i]);
			return toWorld.MultiplyPoint3x4(p);
		}

		static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

		// a local normal seen in the world: through the transpose of the world-to-local matrix
		static Vector3 NormalToWorld(Matrix4x4 toLocal, Vector3 n)
		{
			return new Vector3(toLocal.m00 * n.x + toLocal.m10 * n.y + toLocal.m20 * n.z,
				toLocal.m01 * n.x + toLocal.m11 * n.y + toLocal.m21 * n.z,
				toLocal.m02 * n.x + toLocal.m12 * n.y + toLocal.m22 * n.z).normalized;
		}
	}

	// a sphere: its center in local space, its radius scaled by the largest axis of the transform's scale
	public class SphereCollider : Collider
	{
		Vector3? sphereCenter;
		float? sphereRadius;

		// until they are set, they fit the object's mesh as Unity fits a new SphereCollider (radius 0.5 without one)
		public Vector3 center
		{
			get { return sphereCenter ?? (renderedMesh == null ? Vector3.zero : renderedMesh.bounds.center); }
			set { sphereCenter = value; }
		}

		public float radius
		{
			get
			{
				if (sphereRadius.HasValue)
					return sphereRadius.Value;
				if (renderedMesh == null)
					return 0.5f;
				Vector3 e = renderedMesh.bounds.extents;
				return Mathf.Max(e.x, Mathf.Max(e.y, e.z));
			}
			set { sphereRadius = value; }
		}

		Vector3 worldCenter { get { return transform.TransformPoint(center); } }

		float worldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			Vector3 c = worldCenter, oc = ray.origin - c;
			float r = worldRadius;
			float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
			distance = 0f;
			normal = Vector3.zero;
			float disc = b * b - q;
			if (q <= 0f || disc < 0f)
				return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t <= 0f || t > maxDistance)
				return false;
			distance = t;
			normal = (ray.GetPoint(t) - c).normalized;
			return true;
		}

		internal override Vector3 Closest(Vector3 point)
		{
			Vector3 c = worldCenter, d = point - c;
			float r = worldRadius;
			return d.sqrMagnitude <= r * r ? point : c + d.normalized * r;
		}
	}

	// the triangles of its mesh, in world space through the transform; rays hit their front faces only (as Unity)
	public class MeshCollider : Collider
	{
		Mesh mesh;
		bool meshSet;
		Vector3[] cachedWorld;
		Vector3[] cachedLocal;
		Matrix4x4 cachedMatrix;

		// until it is set, the mesh of the object's MeshFilter, as Unity gives a new MeshCollider
		public Mesh sharedMesh
		{
			get { return meshSet ? mesh : renderedMesh; }
			set { mesh = value; meshSet = true; }
		}

		Vector3[] WorldVertices(Mesh m)
		{
			Matrix4x4 toWorld = localToWorld;
			Vector3[] local = m.vertices;
			if (cachedWorld == null || !ReferenceEquals(local, cachedLocal) || cachedMatrix != toWorld)
			{
				cachedWorld = new Vector3[local.Length];
				for (int i = 0; i < local.Length; i++)
					cachedWorld[i] = toWorld.MultiplyPoint3x4(local[i]);
				cachedLocal = local;
				cachedMatrix = toWorld;
			}
			return cachedWorld;
		}

		public Bounds bounds
		{
			get
			{
				Mesh m = sharedMesh;
				if (m == null || m.vertices.Length == 0)
					return new Bounds(transform.position, Vector3.zero);
				Vector3[] w = WorldVertices(m);
				Bounds b = new Bounds(w[0], Vector3.zero);
				foreach (Vector3 v in w)
					b.Encapsulate(v);
				return b;
			}
		}

		internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = maxDistance;
			normal = Vector3.zero;
			Mesh m = sharedMesh;
			if (m == null || !bounds.IntersectRay(ray))
				return false;
			Vector3[] w = WorldVertices(m);
			int[] t = m.triangles;
			bool hit = false;
			Vector3 d = ray.direction, o = ray.origin;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = w[t[i]], e1 = w[t[i + 1]] - a, e2 = w[t[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(n, d) >= 0f)
					continue;
				// Moller-Trumbore
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-12f)
					continue;
				float inv = 1f / det;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f)
					continue;
				Vector3 qv = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, qv) * inv;
				if (v < 0f || u + v > 1f)
					continue;
				float dist = Vector3.Dot(e2, qv) * inv;
				if (dist <= 0f || dist > distance)
					continue;
				distance = dist;
				normal = n.normalized;
				hit = true;
			}
			return hit;
		}

		internal override Vector3 Closest(Vector3 point)
		{
			Mesh m = sharedMesh;
			if (m == null)
				return transform.position;
			Vector3[] w = WorldVertices(m);
			int[] t = m.triangles;
			Vector3 best = transform.position;
			float bestSqr = float.PositiveInfinity;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 c = ClosestOnTriangle(point, w[t[i]], w[t[i + 1]], w[t[i + 2]]);
				float sqr = (c - point).sqrMagnitude;
				if (sqr < bestSqr)
				{
					bestSqr = sqr;
					best = c;
				}
			}
			return best;
		}

		// Ericson, Real-Time Collision Detection 5.1.5
		static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f)
				return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3)
				return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
				return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6)
				return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
				return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
				return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public RigidbodyConstraints constraints { get; set; }
	}

	public struct ContactPoint
	{
		public Collider otherCollider { get; internal set; }
	}

	public class Collision
	{
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }

		// the Rigidbody2D on its object or the nearest parent
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Rigidbody2D>() is Rigidbody2D body && body)
						return body;
				return null;
			}
		}

		// a point of the collider's plane (x, y of its Transform's space) in the world's x, y
		internal Vector2 World(Vector2 p) { return transform.TransformPoint(new Vector3(p.x, p.y, 0f)); }

		internal abstract bool Overlaps(Collider2D other);
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		public Vector2 offset { get; set; }

		internal Vector2 center { get { return World(offset); } }

		internal float worldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
		}

		internal override bool Overlaps(Collider2D other)
		{
			if (other is CircleCollider2D c)
				return (c.center - center).magnitude <= worldRadius + c.worldRadius;
			return other.Overlaps(this);
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];

		Vector2[] worldPoints { get { return Array.ConvertAll(points, World); } }

		static bool Inside(Vector2[] poly, Vector2 p)
		{
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < poly[j].x + (p.y - poly[j].y) * (poly[i].x - poly[j].x) / (poly[i].y - poly[j].y))
					inside = !inside;
			return inside;
		}

		static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
		{
			float abx = b.x - a.x, aby = b.y - a.y, ab2 = abx * abx + aby * aby;
			float t = ab2 < 1e-12f ? 0f : Mathf.Clamp01(((p.x - a.x) * abx + (p.y - a.y) * aby) / ab2);
			return new Vector2(a.x + abx * t - p.x, a.y + aby * t - p.y).magnitude;
		}

		internal override bool Overlaps(Collider2D other)
		{
			Vector2[] poly = worldPoints;
			if (poly.Length == 0)
				return false;
			if (other is CircleCollider2D c)
			{
				Vector2 center = c.center;
				if (Inside(poly, center))
					return true;
				for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
					if (SegmentDistance(center, poly[j], poly[i]) <= c.worldRadius)
						return true;
				return false;
			}
			// two polygons: a corner of one inside the other (or on its edge)
			Vector2[] others = ((PolygonCollider2D)other).worldPoints;
			foreach (Vector2 p in others)
				if (Inside(poly, p))
					return true;
			foreach (Vector2 p in poly)
				if (Inside(others, p))
					return true;
			return false;
		}
	}

	public class Rigidbody2D : Component
	{
		public bool isKinematic { get; set; }
	}

	public static class Physics2D
	{
		static readonly List<(Collider2D a, Collider2D b)> touching = new List<(Collider2D, Collider2D)>();

		static bool Live(Collider2D c) { return c && c.isActiveAndEnabled; }

		// the step after FixedUpdate: a pair of enabled 2D colliders on active objects, one a trigger, one with a
		// Rigidbody2D, that begins to overlap sends OnTriggerEnter2D to the behaviours of each collider's object (the
		// other collider as argument); a pair that stops (or loses a collider) sends OnTriggerExit2D
		internal static void Step()
		{
			Collider2D[] all = Object.FindObjectsOfType<Collider2D>();
			List<(Collider2D, Collider2D)> now = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider2D a = all[i], b = all[j];
					Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (!Live(a) || !Live(b) || !(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || ra == rb || !a.Overlaps(b))
						continue;
					now.Add((a, b));
					if (!touching.Contains((a, b)) && !touching.Contains((b, a)))
						Raise("OnTriggerEnter2D", a, b);
				}
			foreach ((Collider2D a, Collider2D b) in touching)
				if (!now.Contains((a, b)) && !now.Contains((b, a)))
					Raise("OnTriggerExit2D", a, b);
			touching.Clear();
			touching.AddRange(now);
		}

		static void Raise(string message, Collider2D a, Collider2D b)
		{
			if (a)
				foreach (MonoBehaviour m in a.gameObject.GetComponents<MonoBehaviour>())
					EngineLoop.Send(m, message, b);
			if (b)
				foreach (MonoBehaviour m in b.gameObject.GetComponents<MonoBehaviour>())
					EngineLoop.Send(m, message, a);
		}
	}
}
