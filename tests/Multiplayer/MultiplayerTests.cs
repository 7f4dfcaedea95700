using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The NetBench server program (this test's own world) and two game processes (each in its own load context, Games.cs)
// that join it from MULTIPLAYER on loopback, as a new user starts them.
public class MultiplayerTests
{
	/// <summary>
	/// Set by Start and used again when a game joins later.
	/// </summary>
	int port;
	/// <summary>
	/// The scene builder assigns this every time the netbench scene is built. After a reload it
	/// refers to the new NetBench.
	/// </summary>
	NetBench server;

	// the server's program (its scene holds the NetBench object, built anew when the scene reloads): hosting on a free port
	// of this machine with an admin password
	Game[] Start(int games)
	{
		World.New();
		// The builder must be set before LoadScene, since the load is what creates the NetBench.
		EngineLoop.sceneBuilder = scene => server = new GameObject("NetBench").AddComponent<NetBench>();
		UnityEngine.SceneManagement.SceneManager.LoadScene("netbench");
		// Two frames let the scene and the server's console appear before the clicks.
		World.Frames(2);
		port = World.FreePort();
		World.Click("Admin password:");
		World.Type("s3cret");
		World.Click("Host port:");
		World.Type(port.ToString());
		World.Click("Host server");
		// The games are created only after hosting. Each constructor runs GameSide.Start in that
		// game's own context.
		Game[] all = Enumerable.Range(0, games).Select(i => new Game()).ToArray();
		foreach (Game g in all)
			g.Do(nameof(GameSide.Join), g == all[0] ? "Alpha" : "Bravo", port);
		// Every game gets frames while waiting, because a game left without frames would never
		// reach the lobby.
		Game.Until(() => all.All(g => g.Get<string>(nameof(GameSide.Stage)) == "MultiplayerLobby"), "in the lobby", all);
		return all;
	}

	// the first game logs in as admin and makes two areas on c1 with the area editor (the dropdown fires on a change, and
	// an area submitted has ID 0, the first one listed): both lobbies list them
	static void Areas(Game[] g)
	{
		g[0].Console("adminlogin s3cret");
		Game.Until(() => g[0].Get<bool>(nameof(GameSide.Admin)), "admin", g);
		g[0].Console("newareadata Lobby\nareageo 1\nareaspawnpoint 0,0,0\nareasubmit");
		g[0].Console("newareadata Arena\nareageo 1\nareaforceid 1\nareaspawnpoint 0,0,0\nareasubmit");
		// The order matters: Lobby (ID 0) comes before Arena (forced to ID 1).
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena"), "areas listed", g);
		Game.Frames(20, g);
	}

	// Bravo on another team, both pick Arena and LAUNCH; each sees the other's mech
	static void Launch(Game[] g)
	{
		g[1].Click("Smoke Jaguar");
		foreach (Game x in g)
			x.Click("Arena");
		foreach (Game x in g)
			x.Click("LAUNCH");
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Stage)) == "InGame"), "in game", g);
		// "Networked" is the control mode of the other player's mech as this game holds it.
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Mechs)).Contains("Networked")), "the other's mech", g);
	}

	[Fact]
	public void TwoGamesConnectAndAreListedWithTheirHashes()
	{
		Game[] g = Start(2);
		// A client counts as admitted here once it has full auth, a device hash and a name.
		Game.Until(() => server.clients.Values.Count(c => c.fullAuth && c.devHsh != null && c.clientName != null) == 2, "both admitted", g);
		// One frame so the server's screen shows both rows.
		World.Frames(1);
		string[] screen = EngineLoop.Screen().ToArray();
		Assert.Contains(screen, l => l.EndsWith("Alpha 127.0.0.1"));
		Assert.Contains(screen, l => l.EndsWith("Bravo 127.0.0.1"));
		Assert.Equal(2, screen.Count(l => l.StartsWith("Hash: ")));
		// The newlines make the name match a whole line of the lobby's list.
		Game.Until(() => g[0].Shows("\nBravo\n") && g[1].Shows("\nAlpha\n"), "each lobby lists the other player", g);

		// back to the menu and into the lobby again
		g[0].Click("BACK");
		Game.Until(() => g[0].Get<string>(nameof(GameSide.Stage)) == "Main", "back in the menu", g);
		Game.Frames(150, g);
		g[0].Do(nameof(GameSide.Join), "Alpha", port);
		Game.Until(() => g[0].Shows("\nBravo\n"), "the lobby opened again lists the other player", g);
		g[1].Click("BACK");
		Game.Until(() => !g[0].Shows("\nBravo\n"), "the other player gone from the list", g);
	}

	[Fact]
	public void AWrongPortOrAGoneServerIsAnsweredAsTheCodeAnswersIt()
	{
		World.New();
		Game g = new Game();
		// A free port that nothing listens on.
		g.Do(nameof(GameSide.Join), "Alpha", World.FreePort());
		// 700 frames give the failed connection time to end; the game is back in the main menu.
		Game.Frames(700, g);
		Assert.Equal("Main", g.Get<string>(nameof(GameSide.Stage)));
		Assert.True(g.Shows("[M U L T I P L A Y E R]"));
	}

	[Fact]
	// the slot last edited is the mech launched
	public void InTheLobbyChatTeamSlotsAndAreasThenLaunch()
	{
		Game[] g = Start(2);
		g[0].Click("InputField");
		g[0].Type("hello lobby");
		Game.Until(() => g[1].Shows("hello lobby"), "lobby chat", g);
		g[1].Click("Smoke Jaguar");
		Assert.True(g[1].Shows("<Smoke Jaguar v>"));
		g[1].Click("100ton Empty");
		Game.Frames(30, g);
		g[1].Click("Bushwacker");
		g[1].Click("Done");
		string saved = Path.Combine(g[1].dir, "usermechs.json");
		// The slots are saved in Bravo's own data folder, with the chassis as its enum number.
		Game.Until(() => File.Exists(saved) && File.ReadAllText(saved).Contains("\"mech\":" + (int)Mech.Chassis.Bushwacker), "the slots saved", g);
		Areas(g);
		Launch(g);
		// Client IDs follow the join order: Alpha 1, Bravo 2.
		Assert.Equal("Player Madcat 1,Networked Bushwacker 2", g[0].Get<string>(nameof(GameSide.Mechs)));
		Assert.Equal("Player Bushwacker 2,Networked Madcat 1", g[1].Get<string>(nameof(GameSide.Mechs)));
	}

	[Fact]
	// and a cheat works for the admin alone
	public void InTheAreaTheOthersMechMovesFiresDealsDamageChatsAndLeaves()
	{
		Game[] g = Start(2);
		Areas(g);
		Launch(g);
		// Hold triggers the action once a frame: 60 frames at full throttle.
		g[0].Do(nameof(GameSide.Hold), "Throttle max", 60);
		Game.Frames(300, g);
		g[0].Do(nameof(GameSide.Hold), "Throttle stop", 1);
		Game.Frames(30, g);
		float[] there = g[0].Get<float[]>(nameof(GameSide.Where), "Player"), seen = g[1].Get<float[]>(nameof(GameSide.Where), "Networked");
		// Index 1 is z. Alpha must have moved more than 50 along it, and Bravo's copy must be
		// within 1 of that.
		Assert.True(there[1] > 50f);
		Assert.Equal(there[1], seen[1], 1f);
		// Bravo targets Alpha's mech before firing.
		g[1].Do(nameof(GameSide.Hold), "Next Enemy", 1);
		g[1].Do(nameof(GameSide.Hold), "Fire", 20);
		// The hit has to show both on the shooter's copy and on the victim's own mech.
		Game.Until(() => g[1].Get<float>(nameof(GameSide.Damage), "Networked") > 0f && g[0].Get<float>(nameof(GameSide.Damage), "Player") > 0f, "the hit, on both", g);
		g[0].Console("weldatra");
		g[1].Console("weldatra");
		// Only the admin's game gets endless jumpjet fuel from the cheat.
		Assert.Equal(float.PositiveInfinity, g[0].Get<float>(nameof(GameSide.JumpjetFuel)));
		Assert.NotEqual(float.PositiveInfinity, g[1].Get<float>(nameof(GameSide.JumpjetFuel)));
		g[1].Do(nameof(GameSide.Action), "Chat all");
		g[1].Type("hello area");
		Game.Until(() => g[0].Shows("hello area"), "chat in the mission", g);
		g[1].Do(nameof(GameSide.Key), "Escape");
		Game.Frames(2, g);
		g[1].Click("Exit");
		Game.Until(() => !g[0].Get<string>(nameof(GameSide.Mechs)).Contains("Networked"), "the other's mech gone", g);
	}

	[Fact]
	public void TheAdminEditsPatchesAndDeletesAreasAndOpPointsFromABatchAndEndsTheSession()
	{
		Game[] g = Start(2);
		// This login fails. Areas then logs in only the first game, so Bravo stays without admin
		// rights.
		g[1].Console("adminlogin wrong");
		Areas(g);
		Assert.False(g[1].Get<bool>(nameof(GameSide.Admin)));
		// Only the admin's screen shows the server's PDU count: the two areas.
		Assert.True(g[0].Shows("2 PDUs in server") && !g[1].Shows("2 PDUs in server"));
		// The batch file goes in Alpha's data folder, which readbatch reads from. Its last line
		// adds an op point, listed as "1 CSJ".
		File.WriteAllText(Path.Combine(g[0].dir, "third.txt"), "newareadata Third\nareageo 1\nareaforceid 2\nareaspawnpoint 0,0,0\nareasubmit\nareaspawnpointteam 10,0,20,5,CSJ,1");
		g[0].Console("readbatch third.txt");
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena,2 Third" && x.Get<string>(nameof(GameSide.OpPoints)) == "1 CSJ"), "the batch's area and op point", g);
		g[0].Console("areavisible 1,false");
		Game.Until(() => g[1].Get<bool>(nameof(GameSide.Hidden), 1), "the area patched, read back by the other game", g);
		g[0].Console("areadel 2");
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena"), "the area deleted", g);
		g[0].Console("killsrv");
		Game.Until(() => !server.running && g.All(x => x.Get<string>(nameof(GameSide.Stage)) == "Main"), "the session ended, both back in the main menu", g);
	}

	[Fact]
	// the server's scene reloads; its new NetBench hosts the saved session again
	public void TheAdminRestartsTheServerSessionAndAGameFindsTheAreasAgain()
	{
		Game[] g = Start(2);
		Areas(g);
		// This NetBench is kept so the one the scene reload builds can be told apart from it.
		NetBench before = server;
		g[0].Console("ressrv");
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Stage)) == "Main"), "both back in the main menu", g);
		// The restarted server holds the two areas again, with no game connected.
		Game.Until(() => server != before && server.running && server.persistentData.Count == 2, "the server restarted with its 2 areas", g);
		g[1].Do(nameof(GameSide.Join), "Bravo", port);
		Game.Until(() => g[1].Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena", "the areas back", g);
	}

	[Fact]
	// the area editor's settings reach the other game with the area; an area with a time limit expires on the server and
	// leaves both games
	public void TheAreaCommandsSetTheAreaTheOtherGameReadsAndATimeLimitedAreaExpires()
	{
		Game[] g = Start(2);
		Areas(g);
		g[0].Console("newareadata Third\nareageo 1\nareaforceid 2\nareaspawnpoint 0,0,0\nareaton 80\narealowton 20\nareafogstart 10\nareafogend 500\nareafoghstart 1\nareafoghend 2\nareatemp 30\nareafog 255,0,0\nareasun 0,255,0\nareaamb 0,0,255\nareahotdrop false\nareasubmit");
		Game.Until(() => g[1].Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena,2 Third", "the third area", g);
		// Colours given as 0 to 255 read back as 0 to 1: 255,0,0 becomes 1,0,0.
		Assert.Equal("80 20 10 500 1 2 30 1,0,0 0,1,0 0,0,1 False", g[1].Get<string>(nameof(GameSide.Area), 2));
		// The time limit runs out while Until still has frames left.
		g[0].Console("newareadata Brief\nareageo 1\nareaforceid 3\nareaspawnpoint 0,0,0\nareatimelimit 2\nareasubmit");
		Game.Until(() => g[1].Get<string>(nameof(GameSide.Areas)).Contains("3 Brief"), "the brief area", g);
		// The server's count of 3 is the three areas that are left.
		Game.Until(() => g.All(x => x.Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena,2 Third") && server.persistentData.Count == 3, "the brief area expired", g);
	}

	// the owner of the newest PDU on the server
	int NewestOwner() { return server.persistentData.Values.OrderBy(p => p.id).Last().owner; }

	[Fact]
	// the op point Alpha makes is Alpha's; leaving the area Alpha donates it to Bravo, who is there; Bravo, leaving alone,
	// releases it; Alpha, back in the area, claims it
	public void AnOpPointIsDonatedReleasedAndClaimedAsTheGamesComeAndGo()
	{
		Game[] g = Start(2);
		Areas(g);
		Launch(g);
		int alpha = g[0].Get<int>(nameof(GameSide.ClientID)), bravo = g[1].Get<int>(nameof(GameSide.ClientID));
		g[0].Console("areaspawnpointteam 10,0,20,5,CSJ,1");
		// A count of 3 means the two areas plus the op point.
		Game.Until(() => server.persistentData.Count == 3 && NewestOwner() == alpha, "Alpha's op point", g);
		g[0].Do(nameof(GameSide.Key), "Escape");
		Game.Frames(2, g);
		g[0].Click("Exit");
		Game.Until(() => NewestOwner() == bravo, "donated to Bravo", g);
		g[1].Do(nameof(GameSide.Key), "Escape");
		Game.Frames(2, g);
		g[1].Click("Exit");
		Game.Until(() => NewestOwner() == -1, "released by Bravo", g);
		// Leaving the area brings Alpha back to the lobby, so LAUNCH enters the area again.
		Game.Until(() => g[0].Get<string>(nameof(GameSide.Stage)) == "MultiplayerLobby", "Alpha back in the lobby", g);
		g[0].Click("LAUNCH");
		Game.Until(() => NewestOwner() == alpha, "claimed by Alpha", g);
	}

	[Fact]
	public void TheServerKicksAndBansAGameAndItsRestoredSessionBringsTheAreasBack()
	{
		Game[] g = Start(2);
		Areas(g);
		// A row of the server's client list reads "<id> <name> <address>", followed by its
		// buttons.
		World.Click("2 Bravo 127.0.0.1 > Kick");
		Game.Until(() => g[1].Get<string>(nameof(GameSide.Stage)) == "Main", "Bravo kicked", g);
		World.Click("1 Alpha 127.0.0.1 > Ban");
		Game.Until(() => g[0].Get<string>(nameof(GameSide.Stage)) == "Main" && server.clients.Count == 0, "Alpha banned", g);
		World.Click("Unban");
		World.Click("Disconnect");
		// Application.dataPath here is the server's, from the default context.
		Assert.True(File.Exists(Path.Combine(Application.dataPath, "lastsession.json")));
		World.Click("Restore previous session");
		// Restoring needs no frame: the count is read right after the click.
		Assert.Equal(2, server.persistentData.Count);
		g[1].Do(nameof(GameSide.Join), "Bravo", port);
		Game.Until(() => g[1].Get<string>(nameof(GameSide.Areas)) == "0 Lobby,1 Arena", "the areas back", g);
	}

	[Fact]
	// a critical hit on one's mech reaches its copy in the other game; the bunker's health is a PDU both share (strdatadel
	// deletes it); the op point
	// that Alpha made in the area is run by Bravo once Alpha leaves
	public void CriticalsAndWorldObjectsAreSharedAndAnOpPointPassesToTheOtherGame()
	{
		Game[] g = Start(2);
		Areas(g);
		Launch(g);
		g[0].Do(nameof(GameSide.HitCritical), 0, 1f);
		Game.Until(() => g[1].Get<float>(nameof(GameSide.CriticalHits), "Networked", 0) == 1f, "the critical on the remote copy", g);
		g[0].Do(nameof(GameSide.Hold), "Throttle max", 30);
		Game.Frames(100, g);
		g[0].Do(nameof(GameSide.Hold), "Throttle stop", 1);
		Game.Frames(30, g);
		g[0].Do(nameof(GameSide.FaceBunker));
		// Alpha fires once for each check until Bravo's game sees the bunker below 30.
		Game.Until(() => { g[0].Do(nameof(GameSide.Action), "Fire"); return g[1].Get<float>(nameof(GameSide.BunkerHealth)) < 30f; }, "the bunker's health shared", g);
		Game.Until(() => g[0].Get<float>(nameof(GameSide.BunkerHealth)) == g[1].Get<float>(nameof(GameSide.BunkerHealth)), "the same health on both", g);
		g[0].Console("strdatadel");
		// Only the two areas remain once the bunker's PDU is deleted.
		Game.Until(() => g.All(x => x.Get<int>(nameof(GameSide.Pdus)) == 2) && server.persistentData.Count == 2, "the bunker's PDU deleted", g);
		g[0].Console("areaspawnpointteam 10,0,20,5,CSJ,1");
		// The game that made the op point runs it (NetAILocal). The other game only mirrors it
		// (NetAIRemote).
		Game.Until(() => g[0].Get<string>(nameof(GameSide.OpPointNodes)) == "NetAILocal" && g[1].Get<string>(nameof(GameSide.OpPointNodes)) == "NetAIRemote", "the op point's nodes", g);
		g[0].Do(nameof(GameSide.Key), "Escape");
		Game.Frames(2, g);
		g[0].Click("Exit");
		Game.Until(() => g[1].Get<string>(nameof(GameSide.OpPointNodes)) == "NetAILocal", "the op point run by Bravo", g);
	}

	[Fact]
	// the admin's commander mode: a click on the world (the bunker, ahead) and "Deploy selected" make a bot, run by
	// Alpha's game and seen in Bravo's; once Alpha leaves, Bravo's game runs it
	public void TheCommanderDeploysABotThatPassesToTheOtherGame()
	{
		Game[] g = Start(2);
		Areas(g);
		// Commander mode is chosen in the lobby, before the launch.
		g[0].Click("Commander mode");
		Launch(g);
		g[0].Do(nameof(GameSide.FaceBunker));
		// Two frames let the new facing apply before the click on the world.
		Game.Frames(2, g);
		g[0].Do(nameof(GameSide.ClickWorld));
		g[0].Click("Deploy selected");
		Game.Until(() => g[0].Get<string>(nameof(GameSide.Mechs)).Contains("NetAILocal") && g[1].Get<string>(nameof(GameSide.Mechs)).Contains("NetAIRemote"), "the bot in both games", g);
		g[0].Do(nameof(GameSide.Key), "Escape");
		Game.Frames(2, g);
		g[0].Click("Exit");
		Game.Until(() => g[1].Get<string>(nameof(GameSide.Mechs)).Contains("NetAILocal"), "the bot run by Bravo", g);
	}
}
