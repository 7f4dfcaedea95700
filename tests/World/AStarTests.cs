using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The AI's path search over a net as ZRoot.LoadNetPath builds it from the mission data, walked as Mech.FollowPath walks it.
public class AStarTests
{
	static AStar.Node Add(AStar.Net net, float x, float z, float y = 0f)
	{
		AStar.Node n = new AStar.Node(net, new Vector3(x, y, z)) { hasCoordinates = true };
		net.nodes.AddLast(n);
		return n;
	}

	static void Link(AStar.Net net, AStar.Node a, AStar.Node b)
	{
		a.neighbors.AddLast(b);
		// Neighbours go both ways, so a path can run either direction along a link.
		b.neighbors.AddLast(a);
		net.connections.AddLast(new AStar.Connection() { a = a, b = b });
	}

	[Fact]
	public void FindsTheShortestWayRoundTheDirectLookingOne()
	{
		AStar.Net net = new AStar.Net() { name = "net_1" };
		AStar.Node s = Add(net, 0, 0), g = Add(net, 100, 0);
		AStar.Node d = Add(net, 60, 0), e = Add(net, 60, 90);          // straight at the goal first, then far round: 248.5 m
		AStar.Node b1 = Add(net, 20, -30), b2 = Add(net, 80, -30);     // the detour: 132.1 m
		Link(net, s, d); Link(net, d, e); Link(net, e, g);
		Link(net, s, b1); Link(net, b1, b2); Link(net, b2, g);

		// FindPath lists the goal first and the start last.
		Assert.Equal(new[] { g, b2, b1, s }, AStar.FindPath(s, g).ToArray());

		GameObject mech = new GameObject("Mech");
		mech.transform.position = new Vector3(1, 0, 1);
		AStar.Path path = new AStar.Path(mech, 5f);
		path.BuildPath(mech.transform.position, new Vector3(105, 0, 0), net);
		// currentPath is also goal-first: its First is the exact target appended beyond g, so
		// Reverse puts s at the front.
		Assert.Equal(new[] { s, b1, b2, g }, path.currentPath.Reverse().Take(4).ToArray());
		Assert.Equal(new Vector3(105, 0, 0), path.currentPath.First.Value.position);

		// The mech at (1,0,1) is about 1.41 m from s, inside the 5 m radius.
		path.Update();   // the mech stands at the first waypoint: the next one is the detour's
		Assert.Same(b1, path.currentPath.Last.Value);
	}

	[Fact]
	public void ClosestNetOnTheGroundAndNoWayToAnIsland()
	{
		AStar.Net far = new AStar.Net() { name = "net_far" };
		Add(far, 40, 0, 50);
		AStar.Net near = new AStar.Net() { name = "net_near" };
		AStar.Node a = Add(near, 0, 0), b = Add(near, 0, 30), island = Add(near, 300, 300);
		Link(near, a, b);
		List<AStar.Net> aiNets = new List<AStar.Net>() { far, near };

		// 10 m from the near net on the ground, 30 m from the far one (which is nearer counting height)
		Assert.Same(near, AStar.ClosestToPoint(aiNets, new Vector3(10, 50, 0), false));
		// Counting height, a is about 51 m away (sqrt(10² + 50²)) but the far node only 30 m.
		Assert.Same(far, AStar.ClosestToPoint(aiNets, new Vector3(10, 50, 0), true));
		Assert.Null(AStar.ClosestToPoint(new List<AStar.Net>(), Vector3.zero, false));

		// The island has no links, so the result is empty rather than null.
		Assert.Empty(AStar.FindPath(a, island));
		AStar.Path path = new AStar.Path(new GameObject("Mech"), 20f);
		path.BuildPath(Vector3.zero, new Vector3(300, 0, 300), near);
		// With no way there, not even the target point is added.
		Assert.Empty(path.currentPath);
	}
}
