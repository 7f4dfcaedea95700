using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using UnityEngine;
using Xunit;

// A game process inside the test process: its own load context holds its own copy of the engine stand-in, the game and
// these tests (so its own Main.reader, MainUI.mainUI, NetBench.globalNetBench and engine loop), its own BinaryFormatter
// (whose type cache is static) and its own persistentDataPath. The test drives it through GameSide's static methods; only plain values cross over.
class Game : AssemblyLoadContext
{
	/// <summary>
	/// The assemblies each game loads anew into its own context. Everything else, such as the
	/// framework and xunit, comes from the default context (Load returns null), so strings,
	/// numbers, arrays and Assert's exceptions are the same types on both sides.
	/// </summary>
	static readonly string[] own = { "UnityEngine", "Assembly-CSharp", "Mech3DotNet", "SimpleJSON", "tests", "System.Runtime.Serialization.Formatters" };

	readonly Type side;
	public readonly string dir;

	/// <summary>
	/// The context is collectible.
	/// </summary>
	public Game() : base(true)
	{
		// This loads the tests assembly again inside this context, so this GameSide is the game's
		// own copy and reaches the game's statics, not the server's.
		side = LoadFromAssemblyPath(typeof(Game).Assembly.Location).GetType(nameof(GameSide));
		// dir is still null during this first call, so no data folders are set yet. The folder
		// Start returns becomes this game's folder from then on.
		dir = (string)Do(nameof(GameSide.Start));
	}

	protected override Assembly Load(AssemblyName name)
	{
		return own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
	}

	// runs a GameSide method in this game, with its data folders; BinaryFormatter finds this game's types
	public object Do(string method, params object[] args)
	{
		// Environment variables belong to the whole process, which the server and the other games
		// share. Every call therefore sets them for this game again.
		if (dir != null)
		{
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dir);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		}
		using (EnterContextualReflection())
		{
			try
			{
				// The method is looked up by name alone, so GameSide must not overload a name.
				// What it returns must be a type from a shared assembly, or Get<T>'s cast fails.
				return side.GetMethod(method).Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				// Unwrapping lets an Assert failure inside the game reach xunit as itself. Its
				// stack trace now starts here.
				throw e.InnerException;
			}
		}
	}

	public T Get<T>(string method, params object[] args) { return (T)Do(method, args); }

	public void Click(string label) { Do(nameof(GameSide.Click), label); }

	public void Type(string text) { Do(nameof(GameSide.Type), text); }

	public void Console(string command) { Do(nameof(GameSide.Console), command); }

	public bool Shows(string text) { return Get<string>(nameof(GameSide.Screen)).Contains(text); }

	// the server's world (the default context) and each game run a frame in turn until the condition holds
	public static void Until(Func<bool> condition, string what, params Game[] games)
	{
		// There are at most 1500 rounds with a 1 ms sleep each. That is at least 1.5 s of sleeping
		// before the test fails.
		for (int i = 0; i < 1500; i++)
		{
			EngineLoop.Frame();
			foreach (Game g in games)
				g.Do(nameof(GameSide.Frame));
			// The condition is checked only after the server and every game listed have run a
			// frame. A condition that is already true still costs one frame.
			if (condition())
				return;
			Thread.Sleep(1);
		}
		Assert.Fail("never happened: " + what);
	}

	/// <summary>
	/// The counter counts checks, so Frames(20) runs exactly 20 frames. Frames(0) still runs one.
	/// </summary>
	public static void Frames(int n, params Game[] games) { int i = 0; Until(() => ++i >= n, "frames", games); }
}

// what a game process does, run inside its own load context
public static class GameSide
{
	public static string Start() { return World.Game(); }

	public static void Frame() { EngineLoop.Frame(); }

	public static void Click(string label)
	{
		EngineLoop.Click(label);
		// The click is handled during the next frame, so clickMissed is read only after it.
		EngineLoop.Frame();
		Assert.False(GUI.clickMissed, "no control to click: " + label);
	}

	public static void Type(string text) { World.Type(text); }

	public static string Screen() { return string.Join("\n", EngineLoop.Screen()); }

	public static void Action(string name) { Assert.True(EngineLoop.TriggerAction(name), "no enabled input action: " + name); EngineLoop.Frame(); }

	// console commands (one a line), the console opened and closed again around them
	public static void Console(string commands)
	{
		// The console's open flag is a private field of MainUI. F12 both opens and closes the
		// console.
		System.Reflection.FieldInfo open = typeof(MainUI).GetField("console", BindingFlags.NonPublic | BindingFlags.Instance);
		if (!(bool)open.GetValue(MainUI.mainUI))
			EngineLoop.PressKey(UnityEngine.InputSystem.Key.F12);
		World.Frames(20);
		foreach (string command in commands.Split('\n'))
			World.Type(command);
		// A command may already have closed the console. Pressing F12 then would open it again.
		if ((bool)open.GetValue(MainUI.mainUI))
			EngineLoop.PressKey(UnityEngine.InputSystem.Key.F12);
		World.Frames(20);
	}

	// MULTIPLAYER with a name, this machine and the server's port, then CONNECT; the Madcat chosen in the mechlab first
	public static void Join(string name, int port)
	{
		// The Madcat is chosen in the mechlab before MULTIPLAYER, so it is the mech the game joins
		// with.
		World.Click("MECHLAB");
		World.Frames(30);
		World.Click("Madcat");
		World.Click("Done");
		World.Frames(3);
		World.Click("MULTIPLAYER");
		World.Frames(30);
		World.Click("Player name:");
		World.Type(name);
		World.Click("Server IP:");
		World.Type("127.0.0.1");
		World.Click("Port:");
		World.Type(port.ToString());
		World.Click("CONNECT");
	}

	/// <summary>
	/// This returns null when consoleLog is not an InputField.
	/// </summary>
	public static string Log() { return typeof(MainUI).GetField("consoleLog", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(MainUI.mainUI) is UnityEngine.UI.InputField f ? f.text : null; }

	public static string Stage() { return MainUI.mainUI.stage.ToString(); }

	public static int ClientID() { return Main.reader.network.myClientID; }

	public static bool Admin() { return Main.reader.netBenchWrapper.admin; }

	public static string Areas() { return string.Join(",", Main.reader.netBenchWrapper.customAreas.Values.Select(a => a.ID + " " + a.name)); }

	// the op points: "<shard> <team>"
	public static string OpPoints() { return string.Join(",", Main.reader.netBenchWrapper.customOpPoints.Values.Select(o => o.pdu.shardChannel + " " + IFF.teams[o.iff].shortName)); }

	// an area's settings as this game reads them
	public static string Area(int id)
	{
		CustomAreaData a = Main.reader.netBenchWrapper.customAreas.Values.First(x => x.ID == id);
		// A colour is written as its x,y,z joined with commas.
		Func<SerVector3, string> v = c => c.x + "," + c.y + "," + c.z;
		return string.Join(" ", a.tonnage, a.lowTonnageLimit, a.fogStart, a.fogEnd, a.fogHeightStart, a.fogHeightEnd, a.temperature, v(a.cFog), v(a.cSun), v(a.cAmb), a.hotDrop);
	}

	public static bool Hidden(int area) { return Main.reader.netBenchWrapper.customAreas.Values.First(a => a.ID == area).hidden; }

	public static float JumpjetFuel() { return Main.reader.playerMech.jumpjetFuel; }

	public static void Key(string key) { EngineLoop.PressKey(Enum.Parse<UnityEngine.InputSystem.Key>(key)); EngineLoop.Frame(); }

	public static void Hold(string action, int frames) { for (int i = 0; i < frames; i++) Action(action); }

	/// <summary>
	/// This is the first mech with that control mode, or null. Where allows for null; Damage and
	/// CriticalHits need such a mech to exist.
	/// </summary>
	static Mech MechOf(string mode) { return Main.reader.mechs.FirstOrDefault(m => m.controlMode.ToString() == mode); }

	// where the mech of that control mode stands (x, z), NaN without one
	public static float[] Where(string mode) { Mech m = MechOf(mode); return m == null ? new[] { float.NaN, float.NaN } : new[] { m.mNode.transform.position.x, m.mNode.transform.position.z }; }

	// the damage to the armor and internals of the mech of that control mode
	public static float Damage(string mode) { Variant v = MechOf(mode).variant; return v.armor.Values.Sum(a => a.damage) + v.internals.Values.Sum(i => i.damage); }

	// the op point nodes in this game's world: their control modes
	public static string OpPointNodes() { return string.Join(",", Main.reader.opPointNodes.Select(n => n.controlMode)); }

	// the player's mech turned towards the bunker; its health in this game
	public static void FaceBunker()
	{
		Transform node = Main.reader.playerMech.mNode.transform;
		Vector3 towards = Main.reader.world.worldAnimation["bunker_destroyed"].mainManagerNode.unityOb.transform.position - node.position;
		node.rotation = Quaternion.LookRotation(new Vector3(towards.x, 0f, towards.z));
	}

	public static float BunkerHealth() { return Main.reader.world.worldAnimation["bunker_destroyed"].health; }

	// the hits of a critical (by its index in the variant's order) of the mech of that control mode; set on the player's
	public static float CriticalHits(string mode, int index) { return MechOf(mode).variant.orderedCriticals[index].hits; }

	public static void HitCritical(int index, float hits) { Main.reader.playerMech.variant.orderedCriticals[index].hits = hits; }

	// commander mode: a click on the world opens the drop panel
	public static void ClickWorld() { EngineLoop.PressMouse(); EngineLoop.Frame(); }

	public static int Pdus() { return Main.reader.network.persistentData.Count; }

	// the mechs in this game: "<control mode> <chassis> <network id>"
	public static string Mechs() { return string.Join(",", Main.reader.mechs.Select(m => m.controlMode + " " + m.chassis + " " + m.validNetworkID)); }
}
