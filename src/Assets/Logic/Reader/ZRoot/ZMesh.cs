using System;

/// <summary>
/// A world mesh of the gamez data (ZRoot.meshes).
/// </summary>
[Serializable]
public class ZMesh
{
	/// <summary>
	/// The mesh's points, one ZVertex each; a ZMesh holds nothing else.
	/// </summary>
	public ZVertex[] vertices;
}
