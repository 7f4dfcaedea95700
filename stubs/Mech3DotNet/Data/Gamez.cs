// Stand-in for Mech3DotNet's gamez.zbd data (Mech3DotNet.Types.Gamez): the materials, meshes and nodes of a world, read from a JSON archive.
using System.Collections.Generic;
using Mech3DotNet.Types;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;
using Mech3DotNet.Zbd;

namespace Mech3DotNet.Types.Gamez.Materials
{
	// A textured material names its texture; a coloured one has none and shows its colour (the project's ZMaterial mirrors both).
	public sealed class Material
	{
		public string texture;
		public Color color;
	}
}

namespace Mech3DotNet.Types.Gamez.Mesh.Mw
{
	// A mesh: its vertices and its polygons, each a fan of vertex indices with the index of its material.
	public sealed class MeshMw
	{
		public List<Vec3> vertices = new List<Vec3>();
		public List<PolygonMw> polygons = new List<PolygonMw>();
	}

	public sealed class PolygonMw
	{
		public List<int> vertexIndices = new List<int>();
		public int materialIndex;
	}
}

namespace Mech3DotNet.Types.Gamez.Mesh.Ng
{
	public sealed class MeshNg { }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Rc
{
	public sealed class MeshRc { }
}

namespace Mech3DotNet.Types.Gamez
{
	public sealed class GameZDataMw
	{
		public List<Material> materials = new List<Material>();
		public List<MeshMw> meshes = new List<MeshMw>();
		public List<NodeMw> nodes = new List<NodeMw>();

		public static GameZDataMw Read(string path) => JsonArchive.Read<GameZDataMw>(path);
	}

	public sealed class GameZDataPm
	{
		public List<Material> materials = new List<Material>();
		public List<MeshNg> meshes = new List<MeshNg>();
		public List<NodePm> nodes = new List<NodePm>();

		public static GameZDataPm Read(string path) => JsonArchive.Read<GameZDataPm>(path);
	}

	public sealed class GameZDataRc
	{
		public List<Material> materials = new List<Material>();
		public List<MeshRc> meshes = new List<MeshRc>();
		public List<NodeRc> nodes = new List<NodeRc>();

		public static GameZDataRc Read(string path) => JsonArchive.Read<GameZDataRc>(path);
	}
}
