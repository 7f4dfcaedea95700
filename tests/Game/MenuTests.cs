/*
 * Starts the game and drives the main menu, the multiplayer, instant action and options pages, the
 * console and quit. Input goes in through `World` and `EngineLoop`, and results are read from the
 * screen print and from `Main.reader`. Settings are checked twice: once on disk, and once after a
 * restart on the directory that `World.Game` returned.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The game as its start joins it: the Main object builds the scene on the stand-in installation (stubs/mech3), the
// menu is driven through the engine stand-in's input, and what it shows is read from the screen print.
public class MenuTests
{
	[Fact]
	public void StartShowsTheMainMenu()
	{
		World.Game();
		// The network objects must exist, and hosting must be off, from the very first start.
		Assert.True(Main.reader.network && Main.reader.netBenchWrapper && !Main.reader.network.allowHosting);
		foreach (string button in new[] { "[M E C H L A B]", "[I N S T A N T   A C T I O N]", "[M U L T I P L A Y E R]", "[O P T I O N S]", "[Q U I T]" })
			Assert.True(World.Shows(button), button);
	}

	[Fact]
	public void MultiplayerPageKeepsTheNameAndGoesBack()
	{
		World.Game();
		World.Click("MULTIPLAYER");
		World.Frames(30);
		// The multiplayer fields show this name, address and port before anything is typed.
		Assert.True(World.Shows("{Sinclair}") && World.Shows("{127.0.0.1}") && World.Shows("{2400}"));
		World.Click("Player name:");
		World.Type("Kerensky");
		// The typed name reaches quickSettings at once, without leaving the page.
		Assert.Equal("Kerensky", Main.reader.quickSettings.playerName);
		World.Click("BACK");
		World.Frames(30);
		Assert.True(World.Shows("[M U L T I P L A Y E R]"));
		Assert.False(World.Shows("[CONNECT]"));
	}

	[Fact]
	public void InstantActionNeedsAMechFromTheMechlab()
	{
		World.Game();
		World.Click("INSTANT ACTION");
		World.Frames(30);
		// Choosing c2 lists that area's mission entry.
		World.Click("c2");
		Assert.True(World.Shows("<readerc2m1 v>"));
		World.Click("LAUNCH");
		World.Frames(5);
		Assert.True(World.Shows("[A 'Mech must be selected on the Mechlab.]"));
		// Clicking the message dismisses it, so BACK can be reached.
		World.Click("A 'Mech must be selected on the Mechlab.");
		World.Click("BACK");
		World.Frames(30);
		Assert.False(World.Shows("[LAUNCH]"));
	}

	[Fact]
	public void OptionsAreSavedAndShownAtTheNextStart()
	{
		// The returned directory is kept so the second start reads the same saved options and
		// keymaps.
		string dir = World.Game();
		World.Click("OPTIONS");
		World.Frames(30);
		World.Click("audio");
		World.Click("1");
		World.Type("0.5");
		World.Click("controls");
		World.Click("Torso auto-return");
		// Clicking the binding labelled R and then pressing K rebinds the action that is read back
		// as Radar zoom after the restart.
		World.Click("R");
		EngineLoop.PressKey(Key.K);
		World.Frames(2);
		World.Click("B A C K");
		World.Frames(30);
		// keymaps.json holds the new binding once BACK has been pressed.
		Assert.Contains("<Keyboard>/k", File.ReadAllText(Path.Combine(dir, "keymaps.json")));

		World.Game(dir);
		Assert.Equal(0.5f, Main.reader.quickSettings.soundVolume);
		Assert.True(Main.reader.quickSettings.torsoAutoReturn);
		Assert.Equal("<Keyboard>/k", Main.reader.inputs.actions["Radar zoom"].bindings[0].effectivePath);
	}

	[Fact]
	public void ConsoleAnswersItsCommandsAndEndsTheProgram()
	{
		World.Game();
		// F12 opens the console.
		EngineLoop.PressKey(Key.F12);
		World.Frames(5);
		World.Type("coord");
		World.Frames(3);
		Assert.Contains(EngineLoop.Screen(), l => l.Contains("No player mech found for this command."));
		World.Type("cls");
		World.Frames(3);
		// cls clears the earlier answer from the screen.
		Assert.DoesNotContain(EngineLoop.Screen(), l => l.Contains("No player mech found"));
		World.Type("closeapp");
		World.Frames(3);
		Assert.True(EngineLoop.quitRequested);
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		World.Game();
		World.Click("QUIT");
		World.Frames(3);
		Assert.True(EngineLoop.quitRequested);
	}

	[Fact]
	public void AnUnknownFontNameGivesTheFirstFont()
	{
		World.Game();
		// A known name returns its own font; an unknown one falls back to the first value in the
		// font dictionary's enumeration order.
		MainUI.ZFont known = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "main_red");
		Assert.Same(MainUI.mainUI.fonts["main_red"], known);
		Assert.Same(MainUI.mainUI.fonts.Values.First(), MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "no such font"));
	}
}
