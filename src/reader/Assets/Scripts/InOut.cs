/*
 * Builds an AI navigation net from the meshes under a transform and registers it in
 * reader.world.aiNets. Compute gathers mesh-bearing descendants through ReadHierarchy, turns their
 * triangles into obstacle edges and their distinct vertices into nodes. ConnectNodes then links
 * node pairs whose straight path, projected onto the XZ plane, crosses no obstacle edge, keeping
 * the shorter link where candidate links cross. EdgesOverlap and AreLinesIntersecting supply that
 * 2D crossing test.
 */
using Mech3DotNet;
using UnityEngine;
using System;
using System.Collections.Generic;
using static AStar;
using UnityEngine.UI;
using static Main;

public class InOut {
	/// <summary>
	/// Depth-first, adding each node with a MeshFilter before its children; Contains keeps a
	/// transform from being listed twice.
	/// </summary>
	public static void ReadHierarchy(Transform t, LinkedList<Transform> meshList) {
		if (t != null && meshList != null) {
			if (t.gameObject.GetComponent<MeshFilter>() != null) {
				if (!meshList.Contains(t)) {
					meshList.AddLast(t);
				}
			}
			foreach (Transform child in t) {
				ReadHierarchy(child, meshList);
			}
		}
	}

	public static Net Compute(Transform inout) {
		Net net = null;
		if (inout != null) {
			LinkedList<Transform> meshList = new LinkedList<Transform>();
			ReadHierarchy(inout, meshList);
			LinkedList<Edge> edges = null;
			LinkedList<Vector3> verts = null;
			LinkedList<Vector3> vertsOrig = null;
			foreach (Transform xf in meshList) {
				MeshFilter mf = xf.gameObject.GetComponent<MeshFilter>();
				if (mf != null) {
					// The lists are created only when a mesh is found, so a tree with no
					// MeshFilter leaves verts null and Compute returns null without registering
					// anything.
					if (edges == null) {
						edges = new LinkedList<Edge>();
					}
					if (verts == null) {
						verts = new LinkedList<Vector3>();
					}
					if (vertsOrig == null) {
						vertsOrig = new LinkedList<Vector3>();
					}
					if (mf.sharedMesh.subMeshCount >= 1) {
						// Each triangle i0, i0+1, i0+2 yields its three sides 0–1, 1–2 and 2–0,
						// offset by the object's world position only; rotation and scale are not
						// applied.
						for (int i0 = 0; i0 < mf.sharedMesh.triangles.Length; i0 += 3) {
							int tr0 = mf.sharedMesh.triangles[i0 + 0];
							int tr1 = mf.sharedMesh.triangles[i0 + 1];
							int tr2 = mf.sharedMesh.triangles[i0 + 1];
							int tr3 = mf.sharedMesh.triangles[i0 + 2];
							int tr4 = mf.sharedMesh.triangles[i0 + 2];
							int tr5 = mf.sharedMesh.triangles[i0 + 0];
							edges.AddLast(Edge.FromVec3(mf.sharedMesh.vertices[tr0] + xf.gameObject.transform.position, mf.sharedMesh.vertices[tr1] + xf.gameObject.transform.position));
							edges.AddLast(Edge.FromVec3(mf.sharedMesh.vertices[tr2] + xf.gameObject.transform.position, mf.sharedMesh.vertices[tr3] + xf.gameObject.transform.position));
							edges.AddLast(Edge.FromVec3(mf.sharedMesh.vertices[tr4] + xf.gameObject.transform.position, mf.sharedMesh.vertices[tr5] + xf.gameObject.transform.position));
						}
						for (int i0 = 0; i0 < mf.sharedMesh.vertices.Length; i0++) {
							Vector3 vec0 = mf.sharedMesh.vertices[i0] + xf.gameObject.transform.position;
							// Vertices shared between triangles or repeated across meshes become a
							// single node.
							if (!verts.Contains(vec0)) {
								verts.AddLast(vec0);
								vertsOrig.AddLast(vec0);
							}
						}
					} else {
						for (int i = 0; i < mf.sharedMesh.subMeshCount; i++) {
							for (int i0 = 0; i0 < mf.mesh.GetTriangles(i).Length; i0 += 3) {
								int tr0 = mf.sharedMesh.triangles[i0 + 0];
								int tr1 = mf.sharedMesh.triangles[i0 + 1];
								int tr2 = mf.sharedMesh.triangles[i0 + 1];
								int tr3 = mf.sharedMesh.triangles[i0 + 2];
								int tr4 = mf.sharedMesh.triangles[i0 + 2];
								int tr5 = mf.sharedMesh.triangles[i0 + 0];
								edges.AddLast(Edge.FromVec3(mf.sharedMesh.vertices[tr0] + xf.gameObject.transform.position, mf.sharedMesh.vertices[tr1] + xf.gameObject.transform.position));
								edges.AddLast(Edge.FromVec3(mf.sharedMesh.vertices[tr2] + xf.gameObject.transform.position, mf.sharedMesh.vertices[tr3] + xf.gameObject.transform.position));
								edges.AddLast(Edge.FromVec3(mf.sharedMesh.vertices[tr4] + xf.gameObject.transform.position, mf.sharedMesh.vertices[tr5] + xf.gameObject.transform.position));
							}
							for (int i0 = 0; i0 < mf.sharedMesh.vertices.Length; i0++) {
								Vector3 vec0 = mf.sharedMesh.vertices[i0];
								if (!verts.Contains(vec0) && vec0 != Vector3.zero) {
									verts.AddLast(vec0);
									vertsOrig.AddLast(vec0);
								}
							}
							break;
						}
					}
				}
			}
			if (verts != null) {
				net = new Net();
				net.name = "outNet";
				net.netType = Net.NetType.AINet;
				LinkedList<Node> nodes = new LinkedList<Node>();
				foreach(Vector3 vec in verts) {
					Node node = new Node(null, vec);
					node.hasCoordinates = true;
					nodes.AddLast(node);
				}

				ConnectNodes(nodes, edges, net);
			}
			if (net != null) {
				reader.world.aiNets.Add(net);
			}
		}
		return net;
	}

	/// <summary>
	/// Consumes veclist: each pass removes the first node, adds it to the net and tries to link it
	/// to every node still in the list, so each pair is considered once.
	/// </summary>
	public static void ConnectNodes(LinkedList<Node> veclist, LinkedList<Edge> edges, Net theNet) {
		if (theNet != null) {
			LinkedList<Edge> storedEdges = new LinkedList<Edge>();
			LinkedList<Edge> tallyEdges = new LinkedList<Edge>();
			do {
				if (veclist.Count > 0) {
					Node a = veclist.First.Value;
					veclist.RemoveFirst();
					theNet.nodes.AddLast(a);
					a.waynet = theNet;

					LinkedList<Node> veclist2 = null;
					foreach (Node b in veclist) {
						if (!a.neighbors.Contains(b)) {
							Edge edge = Edge.FromVec3(a.position, b.position);
							edge.representedNodeA = a;
							edge.representedNodeB = b;
							// Links with either end within 10 units of the world origin are
							// skipped.
							if (Vector3.Distance(Vector3.zero, edge.a) > 10f && Vector3.Distance(Vector3.zero, edge.b) > 10f) {
								tallyEdges.Clear();
								bool skip = false;
								// A link crossing any mesh edge in the XZ plane is rejected.
								foreach (Edge edg in edges) {
									if (EdgesOverlap(edge, edg)) {
										skip = true;
										break;
									}
								}
								if (!skip) {
									skip = false;
									// A stored link that crosses this one and is shorter rejects
									// it; crossing stored links that are equal or longer are
									// collected as losers.
									foreach (Edge edg in storedEdges) {
										if (EdgesOverlap(edge, edg)) {
											if (edge.length <= edg.length) {
												tallyEdges.AddLast(edg);
											} else {
												skip = true;
												break;
											}
										}
									}
									if (!skip) {
										// Losers are removed only once the new link has beaten
										// every crossing stored link.
										foreach (Edge edg in tallyEdges) {
											if (edg.representedAstarConnection != null) {
												storedEdges.Remove(edg);
												theNet.connections.Remove(edg.representedAstarConnection);
												edg.representedAstarConnection.Disconnect();
											}
										}
									}
								}
								if (!skip) {
									b.waynet = theNet;

									// Neighbours are linked both ways, and the
									// a.neighbors.Contains(b) check above prevents a duplicate
									// link.
									a.neighbors.AddLast(b);
									b.neighbors.AddLast(a);

									edge.representedAstarConnection = new Connection() { a = a, b = b };
									theNet.connections.AddLast(edge.representedAstarConnection);
									storedEdges.AddLast(edge);
								}
							}
						}
					}
					if (veclist2 != null) {
						foreach (Node c in veclist2) {
							veclist.AddLast(c);
						}
						veclist2.Clear();
					}
				}

			} while (veclist.Count > 0);
		}
	}

	/// <summary>
	/// Value type; aVec2 and bVec2 project the endpoints onto the XZ plane as (x, z), while length
	/// stays the full 3D distance.
	/// </summary>
	public struct Edge {
		public Vector3 a;
		public Vector3 b;

		public static Edge FromVec3(Vector3 a, Vector3 b) {
			return new Edge() { a = a, b = b };
		}

		Vector2 _aVec2;
		public Vector2 aVec2 {
			get {
				_aVec2.x = a.x;
				_aVec2.y = a.z;
				return _aVec2;
			}
		}
		Vector2 _bVec2;
		public Vector2 bVec2 {
			get {
				_bVec2.x = b.x;
				_bVec2.y = b.z;
				return _bVec2;
			}
		}

		public Connection representedAstarConnection;
		public Node representedNodeA;
		public Node representedNodeB;

		public float length {
			get {
				return Vector3.Distance(a, b);
			}
		}
	}

	/// <summary>
	/// Identical endpoints in the same order count as overlapping, since the crossing test returns
	/// false for parallel segments.
	/// </summary>
	public static bool EdgesOverlap(Edge a, Edge b) {
		if (a.aVec2 == b.aVec2 && a.bVec2 == b.bVec2) {
			return true;
		}
		return AreLinesIntersecting(a.aVec2, a.bVec2, b.aVec2, b.bVec2, true);
	}

	/// <summary>
	/// Solves for u_a and u_b, the fractions along each segment where their lines meet; both must
	/// be at least epsilon away from 0 and 1, so segments touching only at an endpoint do not
	/// count. Example: (0,0)–(2,2) and (0,2)–(2,0) give denominator -8 and u_a = u_b = 0.5, so they
	/// intersect.
	/// </summary>
	public static bool AreLinesIntersecting(Vector2 l1_p1, Vector2 l1_p2, Vector2 l2_p1, Vector2 l2_p2, bool shouldIncludeEndPoints) {
		//To avoid floating point precision issues we can add a small value
		float epsilon = 0.00001f;

		bool isIntersecting = false;

		float denominator = (l2_p2.y - l2_p1.y) * (l1_p2.x - l1_p1.x) - (l2_p2.x - l2_p1.x) * (l1_p2.y - l1_p1.y);

		//Make sure the denominator is not 0, if it is the lines are parallel
		if (denominator != 0f) {
			float u_a = ((l2_p2.x - l2_p1.x) * (l1_p1.y - l2_p1.y) - (l2_p2.y - l2_p1.y) * (l1_p1.x - l2_p1.x)) / denominator;
			float u_b = ((l1_p2.x - l1_p1.x) * (l1_p1.y - l2_p1.y) - (l1_p2.y - l1_p1.y) * (l1_p1.x - l2_p1.x)) / denominator;

			if (shouldIncludeEndPoints) {
				if (u_a >= (0f + epsilon) && u_a <= (1f - epsilon) && u_b >= (0f + epsilon) && u_b <= (1f - epsilon)) {
					isIntersecting = true;
				}
			} else {
				//Is intersecting if u_a and u_b are between 0 and 1
				if (u_a > (0f + epsilon) && u_a < (1f - epsilon) && u_b > (0f + epsilon) && u_b < (1f - epsilon)) {
					isIntersecting = true;
				}
			}
		}

		return isIntersecting;
	}
}
