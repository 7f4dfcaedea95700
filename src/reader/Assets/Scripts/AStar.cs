using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A* path search over the AI nets: the "net_" nets of the mission reader (ZRoot.LoadNetPath), the "reg_" regions,
/// and the nets InOut builds from meshes. Callers use it as a class (AStar.Net, AStar.ClosestToPoint) or import it
/// with "using static AStar;".
/// </summary>
public static class AStar {
	public class Net {
		public enum NetType {
			AINet,
			Region,
			RoadSegment
		}

		public string name;
		public NetType netType;
		public LinkedList<Node> nodes = new LinkedList<Node>();
		public LinkedList<Connection> connections = new LinkedList<Connection>();
	}

	public class Node {
		public Net waynet;
		public Vector3 position;
		public bool hasCoordinates;
		public LinkedList<Node> neighbors = new LinkedList<Node>();
		// neighbour indices as the reader data lists them (node_N -> N)
		public int[] strangeIndex;
		public string nameInArray;
		public int myIndex;
		public string name;
		public string auxname;
		public float arrangenodes;

		public Node(Net net, Vector3 position) {
			waynet = net;
			this.position = position;
		}
	}

	public class Connection {
		public Node a;
		public Node b;

		public void Disconnect() {
			if (a != null) {
				a.neighbors.Remove(b);
			}
			if (b != null) {
				b.neighbors.Remove(a);
			}
		}
	}

	/// <summary>
	/// The way a follower walks: currentPath holds the waypoints with the next one last.
	/// </summary>
	public class Path {
		public GameObject follower;
		public float checkDistance;
		public LinkedList<Node> currentPath = new LinkedList<Node>();

		public Path(GameObject follower, float checkDistance) {
			this.follower = follower;
			this.checkDistance = checkDistance;
		}

		/// <summary>
		/// Searches the net from its node closest to "from" to its node closest to "to", and ends the way at "to" itself.
		/// Leaves currentPath empty when the net holds no way.
		/// </summary>
		public void BuildPath(Vector3 from, Vector3 to, Net net) {
			currentPath = FindPath(ClosestNode(net, from, false), ClosestNode(net, to, false));
			if (currentPath.Count > 0) {
				currentPath.AddFirst(new Node(net, to) { hasCoordinates = true });
			}
		}

		/// <summary>
		/// Drops the waypoints the follower has come within checkDistance of (on the ground plane).
		/// </summary>
		public void Update() {
			if (follower != null) {
				while (currentPath.Count > 0 && Distance(follower.transform.position, currentPath.Last.Value.position, false) < checkDistance) {
					currentPath.RemoveLast();
				}
			}
		}
	}

	/// <summary>
	/// The net whose nearest node is nearest to point; null when no net has a node with coordinates.
	/// </summary>
	public static Net ClosestToPoint(IEnumerable<Net> nets, Vector3 point, bool useHeight) {
		Net closest = null;
		float best = float.PositiveInfinity;
		if (nets != null) {
			foreach (Net net in nets) {
				Node node = ClosestNode(net, point, useHeight);
				if (node != null) {
					float d = Distance(point, node.position, useHeight);
					if (d < best) {
						best = d;
						closest = net;
					}
				}
			}
		}
		return closest;
	}

	public static Node ClosestNode(Net net, Vector3 point, bool useHeight) {
		Node closest = null;
		float best = float.PositiveInfinity;
		if (net != null) {
			foreach (Node node in net.nodes) {
				if (node.hasCoordinates) {
					float d = Distance(point, node.position, useHeight);
					if (d < best) {
						best = d;
						closest = node;
					}
				}
			}
		}
		return closest;
	}

	/// <summary>
	/// A* over the nodes' neighbours, costed by distance. Returns the way with the goal first and the start last,
	/// or an empty list when the goal can't be reached.
	/// </summary>
	public static LinkedList<Node> FindPath(Node start, Node goal) {
		LinkedList<Node> path = new LinkedList<Node>();
		if (start == null || goal == null) {
			return path;
		}
		Dictionary<Node, float> cost = new Dictionary<Node, float>();
		Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();
		HashSet<Node> closed = new HashSet<Node>();
		List<Node> open = new List<Node>();
		cost[start] = 0f;
		open.Add(start);
		while (open.Count > 0) {
			Node current = null;
			float bestF = float.PositiveInfinity;
			foreach (Node n in open) {
				float f = cost[n] + Vector3.Distance(n.position, goal.position);
				if (f < bestF) {
					bestF = f;
					current = n;
				}
			}
			if (current == goal) {
				Node step = goal;
				path.AddLast(step);
				while (cameFrom.TryGetValue(step, out step)) {
					path.AddLast(step);
				}
				return path;
			}
			open.Remove(current);
			closed.Add(current);
			foreach (Node next in current.neighbors) {
				if (!next.hasCoordinates || closed.Contains(next)) {
					continue;
				}
				float g = cost[current] + Vector3.Distance(current.position, next.position);
				float old;
				if (!cost.TryGetValue(next, out old)) {
					open.Add(next);
				} else if (g >= old) {
					continue;
				}
				cost[next] = g;
				cameFrom[next] = current;
			}
		}
		return path;
	}

	static float Distance(Vector3 a, Vector3 b, bool useHeight) {
		if (!useHeight) {
			a.y = 0f;
			b.y = 0f;
		}
		return Vector3.Distance(a, b);
	}
}
