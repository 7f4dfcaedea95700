// The player: plays Unity's part for the game's scripts. It builds the objects a scene held, runs frames at the
// engine's fixed step, feeds a script's input (click, type, frames, screen) and prints what is shown.
using System;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string scene = null, script = null;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--scene")
				scene = args[i + 1];
			else if (args[i] == "--script")
				script = args[i + 1];
		}
		if (scene != "netbench" && scene != "game")
		{
			Console.Error.WriteLine("usage: player --scene game|netbench [--script FILE] [-ar]");
			return 2;
		}
		EngineLoop.sceneBuilder = Build;
		EngineLoop.Boot(typeof(NetBench).Assembly);
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
		EngineLoop.Frame();
		if (script == null)
		{
			while (!EngineLoop.quitRequested)
				Frame();
			return 0;
		}
		foreach (string line in File.ReadAllLines(script))
		{
			if (EngineLoop.quitRequested)
				break;
			string command = line.Trim(), rest = "";
			int space = command.IndexOf(' ');
			if (space > 0)
			{
				rest = command.Substring(space + 1);
				command = command.Substring(0, space);
			}
			switch (command)
			{
			case "click":
				EngineLoop.Click(rest);
				Frame();
				if (GUI.clickMissed)
					Console.Error.WriteLine("no control to click: " + rest);
				break;
			case "hover":
				if (!EngineLoop.Hover(rest))
					Console.Error.WriteLine("no control to hover: " + rest);
				Frame();
				break;
			case "type":
				EngineLoop.Type(rest);
				Frame();
				break;
			case "key":
				string keyName = Array.Find(Enum.GetNames<UnityEngine.InputSystem.Key>(), k => k.Equals(rest, StringComparison.OrdinalIgnoreCase));
				if (keyName == null || keyName == "None")
				{
					Console.Error.WriteLine("unknown key: " + rest);
					return 2;
				}
				EngineLoop.PressKey(Enum.Parse<UnityEngine.InputSystem.Key>(keyName));
				Frame();
				break;
			case "mouse":
				EngineLoop.PressMouse();
				Frame();
				break;
			case "action":
				if (!EngineLoop.TriggerAction(rest))
					Console.Error.WriteLine("no enabled input action: " + rest);
				Frame();
				break;
			case "frames":
				for (int n = int.Parse(rest); n > 0 && !EngineLoop.quitRequested; n--)
					Frame();
				break;
			case "screen":
				Console.WriteLine("--- screen, frame " + Time.frameCount + " ---");
				foreach (string shown in EngineLoop.Screen())
					Console.WriteLine(shown);
				break;
			case "":
				break;
			default:
				Console.Error.WriteLine("unknown script step: " + line);
				return 2;
			}
		}
		return 0;
	}

	// what the scene held: the server's NetBench object, or the game's Main, which builds the rest
	static void Build(string scene)
	{
		if (scene == "game")
			new GameObject("Main").AddComponent<Main>();
		else
			new GameObject("NetBench").AddComponent<NetBench>();
	}

	// a frame, paced to the engine's step so that programs on loopback have time to answer
	static void Frame()
	{
		EngineLoop.Frame();
		Thread.Sleep((int)(Time.deltaTime * 1000));
	}
}
