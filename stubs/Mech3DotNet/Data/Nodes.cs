// Stand-in for Mech3DotNet's world nodes (Mech3DotNet.Types.Nodes): the flags, bounding boxes and per-game node records of gamez.zbd.
namespace Mech3DotNet.Types.Nodes
{
	public sealed class NodeFlags
	{
		public bool altitudeSurface;
		public bool intersectSurface;
		public bool intersectBbox;
		public bool landmark;
		public bool unk08;
		public bool hasMesh;
		public bool unk10;
		public bool terrain;
		public bool canModify;
		public bool clipTo;
		public bool unk25;
		public bool unk28;
	}

	public struct BoundingBox
	{
		public Vec3 a;
		public Vec3 b;
	}

	// What the nodes of the three games share here: the name, flags, parent and boxes that the project's ZEmpty mirrors;
	// the place and turn (Euler angles in radians) under the parent, and the index of the node's mesh, -1 for none.
	public abstract class NodeBase
	{
		public string name;
		public NodeFlags flags;
		public int parent = -1;
		public Vec3 translation;
		public Vec3 rotation;
		public int mesh = -1;
		public BoundingBox unk116;
		public BoundingBox unk140;
		public BoundingBox unk164;
	}
}

namespace Mech3DotNet.Types.Nodes.Mw
{
	public sealed class NodeMw : NodeBase { }
}

namespace Mech3DotNet.Types.Nodes.Pm
{
	public sealed class NodePm : NodeBase { }
}

namespace Mech3DotNet.Types.Nodes.Rc
{
	public sealed class NodeRc : NodeBase { }
}
