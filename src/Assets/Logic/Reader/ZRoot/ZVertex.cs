using System;
using UnityEngine;

/// <summary>
/// A vertex of a world mesh (ZMesh); vertexXZ is its place on the ground plane (Triangulator).
/// </summary>
[Serializable]
public class ZVertex
{
	public Vector3 vertex;

	public Vector2 vertexXZ
	{
		get { return new Vector2(vertex.x, vertex.z); }
	}
}
