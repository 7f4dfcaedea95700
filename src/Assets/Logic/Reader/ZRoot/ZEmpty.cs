/*
 * Holds an empty node's name, flags, parent index, partition cell and three bounding boxes. Each
 * box is a pair of corners filled from a six-number JSON array or a BoundingBox, and mirrored on
 * the x axis when Main.mirrorData is set.
 */
using System;
using Mech3DotNet;
using Mech3DotNet.Types.Nodes;
using SimpleJSON;
using UnityEngine;

[System.Serializable]
public class ZEmpty
{
	public string name;
	public ZNodeBitFlags flags;

	public struct ZBBox
	{
		public CornerPair unk116;
		public CornerPair unk140;
		public CornerPair unk164;

		public struct CornerPair
		{
			public Vector3 a;
			public Vector3 b;

			/// <summary>
			/// Midpoint of the corners: a=(0,0,0) and b=(2,4,6) give (1,2,3).
			/// </summary>
			public Vector3 center => ((a + b) / 2);

			public Vector3 size
			{
				// Abs keeps each extent non-negative when mirroring has flipped which corner has
				// the larger x.
				get { return (new Vector3(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y), Mathf.Abs(b.z - a.z))); }
			}

			public JSONNode asArray
			{
				set
				{
					// Null input, or input without exactly six values, leaves both corners
					// unchanged.
					if (value != null)
					{
						if (value.Count == 6)
						{
							a.x = value[0];
							a.y = value[1];
							a.z = value[2];


							b.x = value[3];
							b.y = value[4];
							b.z = value[5];

							if (Main.mirrorData)
							{
								// Reflecting on the right axis negates x only, so (2,1,3) becomes
								// (-2,1,3).
								a = Vector3.Reflect(a, Vector3.right);
								b = Vector3.Reflect(b, Vector3.right);
							}
						}
					}
				}
			}


			public BoundingBox asBlock
			{
				set
				{
					a.x = value.a.x;
					a.y = value.a.y;
					a.z = value.a.z;

					b.x = value.b.x;
					b.y = value.b.y;
					b.z = value.b.z;

					if (Main.mirrorData)
					{
						a = Vector3.Reflect(a, Vector3.right);
						b = Vector3.Reflect(b, Vector3.right);
					}
				}
			}
		}
	}

	public ZBBox bboxes;
	public int parent;
	public ZPartition.Indices area_partition;
}
