/*
 * Wraps one loaded scene-graph record in a single untyped field and exposes it through typed
 * accessors. The node kind comes from the record's runtime type. Name and parent reads and writes
 * go to the Empty, Object3d or Lod record, and renaming also renames the attached GameObject. The
 * Set methods act on this node's GameObject and then recurse into each direct child that carries a
 * ZNodeInstance, so one call reaches the whole Unity subtree.
 */
using System;
using SimpleJSON;
using UnityEngine;


[Serializable]
public class ZNode
{
	/// <summary>
	/// Only Empty, Object3d and Lod records have a parent index. Other kinds read as -1 and ignore
	/// writes.
	/// </summary>
	public int parent
	{
		get
		{
			switch (nodeType)
			{
				case NodeType.Empty:
					return empty.parent;
				case NodeType.Object3d:
					return object3D.parent;
				case NodeType.Lod:
					return lod.parent;
			}

			return -1;
		}
		set
		{
			switch (nodeType)
			{
				case NodeType.Empty:
					empty.parent = value;
					break;
				case NodeType.Object3d:
					object3D.parent = value;
					break;
				case NodeType.Lod:
					lod.parent = value;
					break;
			}
		}
	}

	public int realIndex;
	public GameObject unityOb;

	public string name
	{
		get
		{
			switch (nodeType)
			{
				case NodeType.Empty:
					return empty.name;
				case NodeType.Object3d:
					return object3D.name;
				case NodeType.Lod:
					return lod.name;
			}

			// Kinds without a name field report their enum name, for example "Light".
			return nodeType.ToString();
		}
		set
		{
			switch (nodeType)
			{
				case NodeType.Empty:
					if (empty != null)
					{
						empty.name = value;
					}

					break;
				case NodeType.Object3d:
					if (object3D != null)
					{
						object3D.name = value;
					}

					break;
				case NodeType.Lod:
					if (lod != null)
					{
						lod.name = value;
					}

					break;
			}

			// The GameObject is renamed only for the three kinds whose record also took the name
			// above.
			switch (nodeType)
			{
				case NodeType.Empty:
				case NodeType.Object3d:
				case NodeType.Lod:
					if (unityOb != null)
					{
						unityOb.name = value;
					}

					break;
			}
		}
	}

	/// <summary>
	/// Fallback kind, returned when the record is none of the six recognised types.
	/// </summary>
	public NodeType abstractNodeType;

	public NodeType nodeType
	{
		get
		{
			// Each typed accessor tests the runtime type, so at most one check here matches.
			if (obj != null)
			{
				if (empty != null)
				{
					return NodeType.Empty;
				}

				if (object3D != null)
				{
					return NodeType.Object3d;
				}

				if (light != null)
				{
					return NodeType.Light;
				}

				if (lod != null)
				{
					return NodeType.Lod;
				}

				if (display != null)
				{
					return NodeType.Display;
				}

				if (zWorld != null)
				{
					return NodeType.World;
				}

				return abstractNodeType;
			}

			// -1 is not a declared member. It marks a node with no record.
			return (NodeType) (-1);
		}
	}

	object _obj;

	public object obj
	{
		get { return _obj; }
		set { _obj = value; }
	}

	/// <summary>
	/// Every typed setter writes the same obj, so assigning one kind replaces any record already
	/// there. A getter returns null when obj holds another type.
	/// </summary>
	public ZWorld zWorld
	{
		get
		{
			if (obj != null)
			{
				if (obj is ZWorld)
				{
					return obj as ZWorld;
				}

				return null;
			}

			return null;
		}
		set { obj = value; }
	}

	public ZEmpty empty
	{
		get
		{
			if (obj != null)
			{
				if (obj is ZEmpty)
				{
					return obj as ZEmpty;
				}

				return null;
			}

			return null;
		}
		set { obj = value; }
	}

	public ZObject3D object3D
	{
		get
		{
			if (obj != null)
			{
				if (obj is ZObject3D)
				{
					return obj as ZObject3D;
				}

				return null;
			}

			return null;
		}
		set { obj = value; }
	}

	public ZLight light
	{
		get
		{
			if (obj != null)
			{
				if (obj is ZLight)
				{
					return obj as ZLight;
				}

				return null;
			}

			return null;
		}
		set { obj = value; }
	}

	public ZLod lod
	{
		get
		{
			if (obj != null)
			{
				if (obj is ZLod)
				{
					return obj as ZLod;
				}

				return null;
			}

			return null;
		}
		set { obj = value; }
	}

	public ZDisplay display
	{
		get
		{
			if (obj != null)
			{
				if (obj is ZDisplay)
				{
					return obj as ZDisplay;
				}

				return null;
			}

			return null;
		}
		set { obj = value; }
	}

	/// <summary>
	/// Light is fixed at 9, so the values 7 and 8 have no member.
	/// </summary>
	public enum NodeType
	{
		Empty,
		Camera,
		World,
		Window,
		Display,
		Object3d,
		Lod,
		Light = 9
	}

	public void SetIntersectSurface(bool enal, bool recursive = true)
	{
		if (unityOb != null)
		{
			// Only Object3d nodes have a MeshCollider toggled. Other kinds are passed through so
			// their children are still reached.
			if (object3D != null)
			{
				var mc = unityOb.GetComponent<MeshCollider>();
				if (mc != null)
				{
					mc.enabled = enal;
				}
				object3D.flags.intersect_surface = false;
			}

			// Only direct children are visited here. Deeper levels are reached by the recursive
			// call on each child's ZNode.
			foreach (Transform transf in unityOb.transform)
			{
				var comp = transf.gameObject.GetComponent<ZNodeInstance>();
				if (comp != null)
				{
					comp.zNode.SetIntersectSurface(enal, recursive);
				}
			}
		}
	}

	public void SetAltitudeSurface(bool enal, bool recursive = true)
	{
		if (unityOb != null)
		{
			if (object3D != null)
			{
				var mc = unityOb.GetComponent<MeshCollider>();
				if (mc != null)
				{
					mc.enabled = enal;
				}
				object3D.flags.altitude_surface = false;
			}

			foreach (Transform transf in unityOb.transform)
			{
				var comp = transf.gameObject.GetComponent<ZNodeInstance>();
				if (comp != null)
				{
					comp.zNode.SetAltitudeSurface(enal, recursive);
				}
			}
		}
	}

	public void Object3DSetScrollAlways(bool enal, Vector2 UVspeed, bool recursive = true)
	{
		if (unityOb != null)
		{
			if (object3D != null)
			{
				var comp = unityOb.GetComponent<MeshRenderer>();
				if (comp != null)
				{
					// sharedMaterials are the material assets themselves, so every other renderer
					// using them also scrolls. The Vector2 is widened with z and w set to 0.
					foreach (var mat in comp.sharedMaterials)
					{
						mat.SetVector("_Scroll", UVspeed);
					}
				}
			}

			foreach (Transform transf in unityOb.transform)
			{
				var comp = transf.gameObject.GetComponent<ZNodeInstance>();
				if (comp != null)
				{
					comp.zNode.Object3DSetScrollAlways(enal, UVspeed, recursive);
				}
			}
		}
	}
}
