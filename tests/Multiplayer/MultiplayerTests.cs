using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The NetBench server program (this test's own world) and two game processes (each in its own load context, Games.cs)
// that join it from MULTIPLAYER on loopback, as a new user starts them.
public class MultiplayerTests
{
	int port;
	NetBench server;

	// the server's program: hosting on a free port of this machine with an admin password
	Game[] Start(int games)
	{
		World.New();
		server = new GameObject("NetBench").AddComponent<NetBench>();
		World.Frames(1);
		port = World.FreePort();
		World.Click("Admin password:");
		World.Type("s3cret");
		World.Click("Host port:");
		World.Type(port.ToString());
		World.Click("Host server");
		Game[] all = Enumerable.Range(0, games).Select(i => new Game()).ToArray();
		foreach (Game g in all)
			g.Do(nameof(GameSide.Join), g == all[0] ? "Alpha" : "Bravo", port);
		Game.Until(() => all.All(g => g.Get<string>(nameof(GameSide.Stage)) == "MultiplayerLobby"), "in the lobby", all);
		return all;
	}

	[Fact]
	public void TwoGamesConnectAndAreListedWithTheirHashes()
	{
		Game[] g = Start(2);
		Game.Until(() => server.clients.Values.Count(c => c.fullAuth && c.devHsh != null && c.clientName != null) == 2, "both admitted", g);
		World.Frames(1);
		string[] screen = EngineLoop.Screen().ToArray();
		Assert.Contains(screen, l => l.EndsWith("Alpha 127.0.0.1"));
		Assert.Contains(screen, l => l.EndsWith("Bravo 127.0.0.1"));
		Assert.Equal(2, screen.Count(l => l.StartsWith("Hash: ")));
		Game.Until(() => g[0].Shows("\nBravo\n") && g[1].Shows("\nAlpha\n"), "each lobby lists the other player", g);
	}

	[Fact]
	public void AWrongPortOrAGoneServerIsAnsweredAsTheCodeAnswersIt()
	{
		World.New();
		Game g = new Game();
		g.Do(nameof(GameSide.Join), "Alpha", World.FreePort());
		Game.Frames(700, g);
		Assert.Equal("Main", g.Get<string>(nameof(GameSide.Stage)));
		Assert.True(g.Shows("[M U L T I P L A Y E R]"));
	}
}
