/*
 * Launches instant action with the Madcat and checks the world Main builds: the mechs, node
 * placement and colliders, piloting through input actions, the pause menu and console commands.
 * `Launch` is shared with MissionTests. `Console` opens the console only when it is closed, and
 * returns the line that answers the command. `Hold` repeats an action once per frame so it acts
 * like held input rather than a single press.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Instant action on the stand-in area c1 (stubs/mech3/zbd/c1): the world that Main builds, the player's 'Mech in it,
// piloting through the input actions, the pause menu and the console's world commands.
public class WorldTests
{
	// the game started, the Madcat's stock variant chosen in the mechlab (with what customize adds to it), LAUNCH on
	// the first area and mission
	internal static Main Launch(System.Action<Variant> customize = null)
	{
		World.Game();
		World.Click("MECHLAB");
		World.Frames(30);
		World.Click("Madcat");
		// customize runs after the chassis click and before Done, so its changes go into the
		// variant that is launched.
		customize?.Invoke(Main.lastMechlabVariant);
		World.Click("Done");
		World.Frames(3);
		World.Click("INSTANT ACTION");
		World.Frames(30);
		World.Click("LAUNCH");
		// Waits for the InGame stage, then 120 more frames so the scene is running before the
		// tests look at it.
		World.Until(() => MainUI.mainUI.stage == MainUI.Stage.InGame, "in game");
		World.Frames(120);
		return Main.reader;
	}

	internal static string Console(string command)
	{
		// The private console flag is read by reflection because F12 toggles the console; pressing
		// it while the console is already open would close it.
		if (!(bool)typeof(MainUI).GetField("console", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MainUI.mainUI))
			EngineLoop.PressKey(Key.F12);
		World.Frames(20);
		World.Type(command);
		World.Frames(2);
		// Returns the first screen line starting with that prefix, which the console answers
		// print, or null when there is none.
		return EngineLoop.Screen().FirstOrDefault(l => l.StartsWith("{W E L D A T R A"));
	}

	internal static void Hold(string action, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.TriggerAction(action);
			World.Frames(1);
		}
	}

	[Fact]
	public void LaunchStandsThePlayersMechOnTheGroundWithTheMissionsMechs()
	{
		Main main = Launch();
		Assert.Equal(Mech.Chassis.Madcat, main.playerMech.chassis);
		Assert.Equal(Mech.ControlMode.Player, main.playerMech.controlMode);
		// Exactly two mechs: the player and a single AI mech.
		Assert.Equal(2, main.mechs.Count);
		Mech ai = main.mechs.First(m => m != main.playerMech);
		Assert.Equal(Mech.ControlMode.AI, ai.controlMode);
		Assert.Equal(new Vector3(-60, 0, 120), ai.mNode.transform.position);
		Assert.True(World.Shows("0.0 Kph") && World.Shows("Large Laser"));
		// The player mech starts at the origin.
		Assert.EndsWith("/ coord / (0.00, 0.00, 0.00)}", Console("coord"));
	}

	[Fact]
	public void TheWorldsNodesStandUnderTheirParentsAndAreHitFromAbove()
	{
		Main main = Launch();
		ZNode bunker = main.world.nodes[2];
		Assert.Equal("bunker", bunker.name);
		Assert.Same(main.world.nodes[0].unityOb.transform, bunker.unityOb.transform.parent);
		Assert.Equal(new Vector3(-40, 0, 80), bunker.unityOb.transform.position);
		// Root nodes keep this order, with the shockwave entries last.
		Assert.Equal(new[] { "ground", "bunker", "door", "waypoint", "shockwave01.flt", "shockwave02.flt" }, main.world.rootNodes.Keys.ToArray());
		RaycastHit hit;
		Assert.True(Physics.Raycast(new Vector3(-40, 50, 80), Vector3.down, out hit, 100f, Main.layer_WeaponCollidees));
		// A ray cast down onto the weapon layer strikes the bunker's top at height 8, and the
		// collider maps back to the same ZNode.
		Assert.Equal(8f, hit.point.y, 3);
		Assert.Same(bunker, hit.collider.GetComponent<ZNodeInstance>().zNode);
		// Away from the bunker, the no-walk layer gives the ground at height 0.
		Assert.True(Physics.Raycast(new Vector3(200, 50, 200), Vector3.down, out hit, 100f, Main.layer_noWalknoDamage));
		Assert.Equal(0f, hit.point.y, 3);
	}

	[Fact]
	// the Madcat's torso_limits: a twist of 90 degrees, a pitch of 20; the first-person view turns the way the torso does
	public void TheTorsoStopsAtItsLimitsAndTheViewTurnsWithIt()
	{
		Mech mech = Launch().playerMech;
		Hold("Torso up", 10);
		World.Frames(5);
		// The torso's facing is taken as minus its forward vector.
		Vector3 facing = -mech.torso.forward, view = Camera.main.transform.forward;
		// The angle between the facing and its horizontal projection is the pitch, expected near
		// 20 degrees.
		Assert.InRange(Vector3.Angle(facing, new Vector3(facing.x, 0f, facing.z)), 19f, 21f);
		Assert.True(view.y > 0.1f, view.ToString());
		Hold("Torso right", 60);
		World.Frames(5);
		facing = -mech.torso.forward;
		view = Camera.main.transform.forward;
		// The yaw from world forward should be near 90 degrees, and a positive x below means the
		// turn went to the right.
		Assert.InRange(Vector3.Angle(new Vector3(facing.x, 0f, facing.z), Vector3.forward), 85f, 91f);
		Assert.True(facing.x > 0f && view.x > 0f, facing + " " + view);
	}

	[Fact]
	public void ThrottleTurnAndReverseMoveTheMechOnTheGround()
	{
		Mech mech = Launch().playerMech;
		Transform node = mech.mNode.transform;
		Quaternion torso = mech.torso.localRotation;
		Hold("Turn right", 40);
		Assert.NotEqual(Quaternion.identity, node.rotation);
		Hold("Torso left", 20);
		Assert.NotEqual(torso, mech.torso.localRotation);
		EngineLoop.TriggerAction("Throttle max");
		World.Frames(100);
		Vector3 ahead = node.position;
		// After 100 frames at full throttle the mech is more than 10 units from the origin and
		// still at ground height.
		Assert.True(ahead.magnitude > 10f, ahead.ToString());
		Assert.Equal(0f, ahead.y, 3);
		EngineLoop.TriggerAction("Throttle reverse");
		World.Frames(150);
		// Reverse brings it back toward the origin and keeps it on the ground.
		Assert.True(node.position.magnitude < ahead.magnitude, node.position.ToString());
		Assert.Equal(0f, node.position.y, 3);
	}

	[Fact]
	public void JumpJetsMascTheCameraAndAFallWithItsGettingUp()
	{
		World.Game();
		World.Click("MECHLAB");
		World.Frames(30);
		World.Click("Bushwacker");
		World.Click("Customize");
		World.Click("Equipment");
		World.Click("Left leg");
		World.Click("Jump Jet");
		World.Click("Right leg");
		World.Click("Jump Jet");
		World.Click("Left torso");
		World.Click("MASC");
		World.Click("Done");
		World.Frames(3);
		World.Click("INSTANT ACTION");
		World.Frames(30);
		World.Click("LAUNCH");
		// This launch waits for the player mech to power up rather than for the InGame stage.
		World.Until(() => Main.reader.playerMech != null && Main.reader.playerMech.power, "powered up");
		Mech mech = Main.reader.playerMech;

		Hold("Jump", 10);
		Assert.True(mech.mNode.transform.position.y > 0.2f, mech.mNode.transform.position.ToString());
		World.Until(() => !mech.mNode.airborne, "landed");
		Assert.Equal(0f, mech.mNode.transform.position.y, 3);
		Hold("MASC toggle", 1);
		Assert.True(mech.mascEngaged);
		Hold("External camera", 1);
		Assert.Equal(Mech.CameraMode.ThirdSide, mech.cameraMode);

		// Pushing instability past its maximum is enough to make the mech fall.
		mech.instability = mech.maxInstability + 1;
		World.Until(() => mech.state == Mech.State.Fallen, "fallen");
		World.Frames(100);
		Hold("Get up", 1);
		Assert.Equal(Mech.State.GetUp, mech.state);
	}

	[Fact]
	public void PauseMenuResumesGoesToTheOptionsAndBackAndExitsForASecondLaunch()
	{
		Launch();
		EngineLoop.PressKey(Key.Escape);
		World.Frames(2);
		World.Click("Resume");
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		EngineLoop.PressKey(Key.Escape);
		World.Frames(2);
		World.Click("Options");
		World.Frames(40);
		World.Click("Proportional UI size");
		Assert.True(World.Shows("[Exit the ongoing mission before changing this setting.]"));
		Assert.True(World.Shows("[x] Toggle(Clone)(Clone)"));
		World.Click("B A C K");
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		EngineLoop.PressKey(Key.Escape);
		World.Frames(2);
		World.Click("Exit");
		World.Frames(100);
		Assert.True(World.Shows("[I N S T A N T   A C T I O N]"));
		Assert.Null(Main.reader.world);
		Assert.Empty(Main.reader.mechs);
		// Exiting removes the world, the mechs and their scene objects, so the second launch
		// starts with nothing left over from the first.
		Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "bunker" || t.name == "Mech node");

		World.Click("INSTANT ACTION");
		World.Frames(30);
		World.Click("LAUNCH");
		World.Until(() => MainUI.mainUI.stage == MainUI.Stage.InGame, "in game again");
		Assert.Contains("bunker", Main.reader.world.rootNodes.Keys);
		EngineLoop.PressKey(Key.Escape);
		World.Frames(2);
		World.Click("Quit to desktop");
		World.Until(() => EngineLoop.quitRequested, "quit");
	}

	[Fact]
	public void ConsoleRunsSequencesAndCheatsAndAnswersWhatItCannotDo()
	{
		World.Game();
		// Before any launch there is no player mech, so the cheat only answers with a refusal.
		Assert.EndsWith("/ weldatra / No player mech found for this command.}", Console("weldatra"));
		// cgamez with no argument prints its usage example.
		Assert.EndsWith("Example: cgamez c1,rtexture.zbd}", Console("cgamez"));
		Console("cstart");
		Assert.Equal(MainUI.Stage.PrepareLaunch, MainUI.mainUI.stage);

		Main main = Launch();
		Transform door = main.world.nodes[3].unityOb.transform;
		Console("animseq no_such_anim");
		// An unknown sequence name leaves the door where it stands.
		Assert.Equal(new Vector3(30, 0, 60), door.position);
		Assert.EndsWith("Unlimited jumpjets granted.}", Console("weldatra"));
		Assert.True(float.IsPositiveInfinity(main.playerMech.jumpjetFuel));
		Assert.EndsWith("Heat tracking removed.}", Console("tampere"));
		Assert.True(main.playerMech.iceMode);
	}
}
