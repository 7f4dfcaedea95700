using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new empty engine world for each test, with its data folders in a temporary folder.
static class World
{
	public static string New(string dir = null)
	{
		EngineLoop.Reset();
		dir = dir ?? Path.Combine(Path.GetTempPath(), "unmech3-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dir);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		return dir;
	}

	static string Repo()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "UnMech3.sln")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}

	// the game as its start joins it: a new world with its settings pointing at the stand-in installation (stubs/mech3),
	// or the same folder again (a second start), the Main object built as the scene holds it, and the splash run
	public static string Game(string dir = null)
	{
		bool again = dir != null;
		dir = New(dir);
		Directory.CreateDirectory(dir);
		if (!again)
			File.WriteAllText(Path.Combine(dir, "settings.json"), "{\"mech3GameLocation\": \"" + Path.Combine(Repo(), "stubs", "mech3") + "\"}");
		// what a new process starts without: the game's own statics
		Main.lastMechlabVariant = null;
		ZRoot.cachedWorlds.Clear();
		typeof(Main).GetField("_variantSelection", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		EngineLoop.Boot(typeof(Main).Assembly);
		EngineLoop.sceneBuilder = scene => new GameObject("Main").AddComponent<Main>();
		UnityEngine.SceneManagement.SceneManager.LoadScene("game");
		Frames(100);
		return dir;
	}

	public static bool Shows(string line) { return EngineLoop.Screen().Contains(line); }

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			EngineLoop.Frame();
	}

	// runs frames until the condition holds; datagrams on loopback take a moment between frames
	public static void Until(Func<bool> condition, string what, int frames = 1000)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.Frame();
			if (condition())
				return;
			Thread.Sleep(1);
		}
		Assert.Fail("never happened: " + what);
	}

	public static void Click(string label)
	{
		EngineLoop.Click(label);
		EngineLoop.Frame();
		Assert.False(GUI.clickMissed, "no control to click: " + label);
	}

	public static void Type(string text)
	{
		EngineLoop.Type(text);
		EngineLoop.Frame();
	}

	// a free port, as the OS gives it
	public static int FreePort()
	{
		using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
	}
}

// what the game reads from NetBench's inbox in its own Update, as NetWrapper does
class Inbox : MonoBehaviour
{
	public List<NetBenchPacket> got = new List<NetBenchPacket>();

	void Update()
	{
		foreach (NetBenchPacket p in GetComponent<NetBench>().dataPackets)
			if (!got.Contains(p))
				got.Add(p);
	}
}
