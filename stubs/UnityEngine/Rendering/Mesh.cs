// Stand-in for Unity's Mesh, MeshFilter, Renderer, MeshRenderer, TrailRenderer and GameObject.CreatePrimitive:
// meshes hold their geometry (the physics queries read it); renderers hold their materials; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Cube = 3, Quad = 5 }

	public enum LineTextureMode { Stretch, Tile }

	public enum LineAlignment { View, Local }

	public class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Bounds bounds { get; set; }
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector3[] normals { get; set; } = new Vector3[0];

		// the arrays are copied in and handed out as stored (readers loop over them)
		public Vector3[] vertices
		{
			get { return vertexArray; }
			set { vertexArray = (Vector3[])value.Clone(); RecalculateBounds(); }
		}

		public int[] triangles
		{
			get
			{
				if (subMeshes.Count == 1)
					return subMeshes[0];
				List<int> all = new List<int>();
				foreach (int[] s in subMeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set { subMeshes = new List<int[]> { (int[])value.Clone() }; }
		}

		public int subMeshCount
		{
			get { return subMeshes.Count; }
			set
			{
				List<int[]> list = new List<int[]>();
				for (int i = 0; i < value; i++)
					list.Add(i < subMeshes.Count ? subMeshes[i] : new int[0]);
				subMeshes = list;
			}
		}

		internal Mesh Copy()
		{
			return new Mesh { name = name + " Instance", vertexArray = vertexArray, subMeshes = subMeshes, uv = uv, normals = normals, bounds = bounds };
		}

		public int[] GetTriangles(int submesh) { return subMeshes[submesh]; }

		public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }

		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(vertexArray[0], Vector3.zero);
			foreach (Vector3 v in vertexArray)
				b.Encapsulate(v);
			bounds = b;
		}

		// smooth normals: each vertex takes the sum of the (area-weighted) normals of its triangles
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertexArray.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(vertexArray[t[i + 1]] - vertexArray[t[i]], vertexArray[t[i + 2]] - vertexArray[t[i]]);
				n[t[i]] += f;
				n[t[i + 1]] += f;
				n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			normals = n;
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool instanced;

		public Mesh sharedMesh
		{
			get { return shared; }
			set { shared = value; instanced = false; }
		}

		// as in Unity, the first read of mesh gives this filter its own copy of the shared mesh
		public Mesh mesh
		{
			get
			{
				if (!instanced && shared != null)
				{
					shared = shared.Copy();
					instanced = true;
				}
				return shared;
			}
			set { shared = value; instanced = true; }
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = (Material[])value.Clone(); instanced = false; }
		}

		// as in Unity, the first read of material(s) gives this renderer its own copies of the shared materials
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m));
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); instanced = true; }
		}

		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new[] { value }; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float startWidth { get; set; }
		public float endWidth { get; set; }
		public float time { get; set; } = 5f;
		public LineTextureMode textureMode { get; set; }
		public LineAlignment alignment { get; set; }
		public Gradient colorGradient { get; set; } = new Gradient();

		public void Clear() { }
	}

	public sealed partial class GameObject
	{
		// a cube (with a BoxCollider) or a quad (with a MeshCollider), both one unit across, as Unity builds them
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = type == PrimitiveType.Cube ? CubeMesh() : QuadMesh();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			if (type == PrimitiveType.Cube)
				go.AddComponent<BoxCollider>();
			else
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}

		static Mesh QuadMesh()
		{
			Mesh m = new Mesh { name = "Quad" };
			m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
			m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
			m.triangles = new[] { 0, 3, 1, 3, 0, 2 };
			m.RecalculateNormals();
			return m;
		}

		// each face: four corners seen from outside clockwise, so that Cross(b - a, c - a) points out
		static Mesh CubeMesh()
		{
			List<Vector3> v = new List<Vector3>();
			List<int> t = new List<int>();
			Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
			foreach (Vector3 n in axes)
			{
				Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
				Vector3 w = Vector3.Cross(n, u);
				int b = v.Count;
				v.Add((n - u - w) * 0.5f);
				v.Add((n + u - w) * 0.5f);
				v.Add((n + u + w) * 0.5f);
				v.Add((n - u + w) * 0.5f);
				if (Vector3.Dot(Vector3.Cross(v[b + 1] - v[b], v[b + 2] - v[b]), n) > 0f)
					t.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
				else
					t.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
			}
			Mesh m = new Mesh { name = "Cube" };
			m.vertices = v.ToArray();
			m.triangles = t.ToArray();
			m.RecalculateNormals();
			return m;
		}
	}
}
