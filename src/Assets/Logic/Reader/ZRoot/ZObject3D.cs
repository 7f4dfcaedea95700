/*
 * Plain records for a 3D object node: transform parts, flags, partition cell, mesh index, parent,
 * children and bounding boxes. Scale starts at one.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ZObject3D
{
	public string name;
	public ZTransformation transformation;
	public int matrix_signs;
	public ZNodeBitFlags flags;
	public ZPartition.Indices area_partition;
	public int mesh_index;
	public int parent;
	public int[] children;
	public ZEmpty.ZBBox bboxes;
}

[System.Serializable]
public class ZTransformation
{
	public Vector3 rotation;
	public Vector3 translation;
	public Vector3 scale = Vector3.one;
}
