/*
 * One world grid cell with indices and a height range, plus an index pair naming a cell.
 */
using UnityEngine;

public class ZPartition
{
	public int x;
	public int y;
	public float z_min;
	public float z_max;
	public float z_mid;
	public GameObject partitionCenter;

	public class Indices
	{
		public int x;
		public int y;

		public Indices(int a, int b)
		{
			x = a;
			y = b;
		}
	}
}
