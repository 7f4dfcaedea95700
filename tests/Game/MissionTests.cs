using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The mission's scripts and the world's animations on the stand-in area c1 (stubs/mech3/zbd/c1): a region's valves, the
// anim.zbd sequences, and world objects that weapon fire damages and destroys.
public class MissionTests
{
	[Fact]
	public void EnteringTheGateRegionRunsItsValveAndTheAlarmSoundsFiveSecondsLater()
	{
		Main main = WorldTests.Launch();
		Mech player = main.playerMech;
		AudioSource betty = player.betty.source;
		Valve alarm = Valve.worldValves.Single(v => v.valveName == "v_alarm");
		// Nothing is queued on the valve before the region is entered.
		Assert.Empty(alarm.delayedUpdates);
		EngineLoop.TriggerAction("Throttle max");
		World.Until(() => alarm.delayedUpdates.Count > 0, "the region entered");
		// Running at full throttle from the start, the region is entered between z 19.5 and 22.
		Assert.InRange(player.transform.position.z, 19.5f, 22f);
		// 240 frames later the delay is still running, so the alarm must be silent. Once the alarm
		// sounds, the queued update is gone.
		World.Frames(240);
		Assert.False(betty.isPlaying);
		World.Until(() => betty.isPlaying, "the alarm");
		Assert.Empty(alarm.delayedUpdates);
	}

	[Fact]
	public void AnimseqRunsTheDoorsSequenceAtItsMirroredPlaceAndRunsItAgain()
	{
		Main main = WorldTests.Launch();
		Transform door = main.world.nodes[3].unityOb.transform;
		WorldTests.Console("animseq door_open");
		World.Frames(3);
		Assert.Equal(new Vector3(30, 8, 60), door.position);
		// Setting the door back to y 0 shows that a second animseq runs the sequence again from
		// its start.
		door.position = new Vector3(30, 0, 60);
		WorldTests.Console("animseq door_open");
		World.Frames(3);
		Assert.Equal(new Vector3(30, 8, 60), door.position);
	}

	// the rule: a WeaponHit AnimDef loses health to hits on its node and runs its Initial sequences at 0; an OnCall one
	// takes no damage
	[Fact]
	public void HitsLowerAWeaponHitAnimsHealthAndItsDestroyedSequenceRunsAtZero()
	{
		Main main = WorldTests.Launch();
		AnimDef bunker = main.world.worldAnimation["bunker_destroyed"], door = main.world.worldAnimation["door_open"];
		GameObject node = bunker.mainManagerNode.unityOb;
		Weapon.ProjectileDef.Collide(node, 25f, 0f, Vector3.zero, node.transform.position, null);
		Weapon.ProjectileDef.Collide(door.mainManagerNode.unityOb, 25f, 0f, Vector3.zero, Vector3.zero, null);
		// One hit of 25 leaves the bunker at 5, so it started at 30. The OnCall door stays at 0.
		Assert.Equal(5f, bunker.health);
		Assert.Equal(0f, door.health);
		World.Frames(3);
		// At 5 health the destroyed sequence has not run, so the node is still active.
		Assert.True(node.activeSelf);
		Weapon.ProjectileDef.Collide(node, 25f, 0f, Vector3.zero, node.transform.position, null);
		Assert.Equal(0f, bunker.health);
		World.Frames(3);
		// At 0 health the destroyed sequence runs and deactivates the node.
		Assert.False(node.activeSelf);
	}
}
