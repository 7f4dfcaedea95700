/*
 * World node record holding area and fog settings. It also holds a two-level partition table keyed
 * by integers, created empty on first access and left out of serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ZWorld
{
	public string name;
	public Vector4 area;
	public Color fogColor;
	public Vector2 fogRange;
	public Vector2 fogAltitude;

	[NonSerialized]
	Dictionary<int, Dictionary<int, ZPartition>> _partitions;
	public Dictionary<int, Dictionary<int, ZPartition>> partitions
	{
		get
		{
			if (_partitions == null)
			{
				_partitions = new Dictionary<int, Dictionary<int, ZPartition>>();
			}

			return _partitions;
		}
	}
}
