/*
 * Plain data record for a level-of-detail node, normally read through ZNode's lod accessor.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ZLod
{
	public string name;
	public Boolean level;
	public float[] range;
	public double unk60;
	public object unk76;
	public ZNodeBitFlags flags;
	public Int32 zone_id;
	public object area_partition;
	public Int32 parent;
	public object[] children;
	public float[] unk116;
}
