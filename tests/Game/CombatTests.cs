/*
 * Each test launches the mission, places the AI mech with Opponent, then drives combat by holding
 * input actions or by calling damage and heat members directly. It checks mech state, criticals
 * and the HUD text read through World.Shows. Frames advance through World.Frames and World.Until,
 * and Until fails the test when its condition never holds within its frame budget. Damage sums
 * every location's lost armor and internals, so a hit can be detected without knowing which
 * location it struck.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Combat in the stand-in area c1, as instant action runs it: the player's stock Madcat against the mission's AI Madcat,
// weapons fired through the input actions, the damage, heat and HUD that follow.
public class CombatTests
{
	// the mission's AI mech, held still 100 m ahead of the player, facing it, and targeted
	static Mech Opponent(Main main)
	{
		Mech ai = main.mechs.First(m => m != main.playerMech);
		// Empty control mode keeps the AI from moving or firing, so hits land at a known range and
		// nothing strikes back.
		ai.controlMode = Mech.ControlMode.Empty;
		ai.mNode.TeleportToPosition(new Vector3(0, 0, 100));
		ai.mNode.transform.rotation = Quaternion.Euler(0, 180, 0);
		ai.torsoTwist = Vector3.zero;
		// Two frames let the teleport and rotation settle before a target is picked.
		World.Frames(2);
		// Holding the action for one frame selects the AI as the player's target, as the callers'
		// assertions on targetMech expect.
		WorldTests.Hold("Next Enemy", 1);
		return ai;
	}

	// armor and internal structure lost, over all locations
	static float Damage(Mech mech)
	{
		// Armor damage is read per armor location, internals per mech part, so both tables are
		// summed.
		return mech.variant.armor.Values.Sum(a => a.damage) + mech.variant.internals.Keys.Sum(p => mech.variant.GetInternals_Damage(p));
	}

	[Fact]
	public void ABeamHitsTheTargetsArmorAndHeatsTheShooter()
	{
		Main main = WorldTests.Launch();
		Mech ai = Opponent(main);
		Assert.Same(ai, main.playerMech.targetMech);
		// The first weapon selected at launch is expected to be the Large Laser.
		Assert.Equal("Large Laser", main.playerMech.currentWeapon.crit.blueprint.name);
		WorldTests.Hold("Fire", 20);
		Assert.True(main.playerMech.heat > 0f);
		Assert.True(Damage(ai) > 0f);
		// On failure the message carries the whole screen, so the missing HUD line can be seen.
		Assert.True(World.Shows("Inner Sphere Madcat") && World.Shows("Madcat") && World.Shows("Heat: " + Mathf.RoundToInt(main.playerMech.heat)), string.Join("\n", EngineLoop.Screen()));
	}

	[Fact]
	public void MissilesLockOnTheTargetAndSpendTheirAmmo()
	{
		Main main = WorldTests.Launch();
		Mech ai = Opponent(main);
		Mech player = main.playerMech;
		while (player.currentWeapon.crit.blueprint.name != "LRM 5")
			WorldTests.Hold("Next weapon", 1);
		Weapon lrm = player.currentWeapon;
		// One LRM 5 salvo is expected to spend exactly 5 rounds from this count.
		int rounds = lrm.crit.usingAmmo.ammoRounds;
		// Firing only once lockOn reaches the blueprint's customFloat9 value makes the salvo a
		// locked one.
		World.Until(() => lrm.lockOn >= lrm.crit.blueprint.customFloat9, "missile lock");
		WorldTests.Hold("Fire", 1);
		Assert.Equal(rounds - 5, lrm.crit.usingAmmo.ammoRounds);
		World.Until(() => Damage(ai) > 0f, "missiles hit");
	}

	[Fact]
	public void DamagePassesFromArmorToTheInternalsAndFromALostLimbToTheNextLocation()
	{
		Main main = WorldTests.Launch();
		Mech ai = Opponent(main);
		Variant v = ai.variant;
		UnitColliderPart arm = ai.unitColliderManager.parts.First(p => p.part == Critical.MechPart.ArmL);
		float armor = v.armor[Critical.ArmorPointLocation.ArmL].total;
		// The armor takes exactly its total and only the 3 points beyond it reach the internals.
		// For example, 20 armor and 23 damage leave 20 armor damage and 3 internal damage.
		arm.Damage(null, armor + 3f, 0f, Vector3.zero, Critical.MechPart.ArmL, Vector3.zero);
		Assert.Equal(armor, v.armor[Critical.ArmorPointLocation.ArmL].damage);
		Assert.Equal(3f, v.GetInternals_Damage(Critical.MechPart.ArmL));
		// While the arm still stands, none of its damage reaches the left torso.
		Assert.Equal(0f, v.armor[Critical.ArmorPointLocation.TorsoL].damage);

		// 40 more points are expected to exhaust the arm's internals, blowing the arm off and
		// hiding its model.
		arm.Damage(null, 40f, 0f, Vector3.zero, Critical.MechPart.ArmL, Vector3.zero);
		Assert.True(v.PartBlownOff(Critical.MechPart.ArmL));
		Assert.False(ai.larm.gameObject.activeSelf);
		Assert.DoesNotContain(v.criticals, c => c.mechPart == Critical.MechPart.ArmL && c.functional);
		// Damage past the point where the arm is lost does not pass on to the torso.
		Assert.Equal(0f, v.armor[Critical.ArmorPointLocation.TorsoL].damage);
		// Later hits on the lost arm's collider go to the left torso's armor.
		arm.Damage(null, 5f, 0f, Vector3.zero, Critical.MechPart.ArmL, Vector3.zero);
		Assert.Equal(5f, v.armor[Critical.ArmorPointLocation.TorsoL].damage);
	}

	[Fact]
	public void HeatShutsTheMechDownUntilItCoolsUnlessOverridden()
	{
		Main main = WorldTests.Launch();
		Mech player = main.playerMech;
		// Heat is set in two steps, so the setter sees a rise ending at 57, which the test expects
		// to cut power.
		player.heat = 56f;
		player.heat = 57f;
		Assert.False(player.power);
		World.Until(() => player.power, "powered up once cooled");
		Assert.True(player.heat < 35f);

		// With the override on, the same rise leaves the mech powered.
		WorldTests.Hold("Heat override", 1);
		Assert.True(player.shutdownOverride);
		player.heat = 56f;
		player.heat = 57f;
		Assert.True(player.power);
	}

	[Fact]
	public void AHotAreaAddsItsHeatEverySecond()
	{
		Main main = WorldTests.Launch();
		Mech player = main.playerMech;
		// Only the area's temperature is set; the player's heat is then left to the per-second
		// update.
		main.cCustomArea = new CustomAreaData { temperature = 150f };
		player.heat = 20f;
		World.Frames(50);
		// a second at 150 degrees adds 10 heat, the heatsinks take 20
		Assert.Equal(10f, player.heat, 0.5f);
	}

	[Fact]
	public void ADestroyedMechIsTheTargetsEndAndKersnapDestroysIt()
	{
		Main main = WorldTests.Launch();
		Mech ai = Opponent(main);
		// The console's reply to kersnap ends with the destroyed target's name.
		Assert.EndsWith("Target mech Madcat destroyed.}", WorldTests.Console("kersnap"));
		Assert.Equal(Mech.State.Destroyed, ai.state);
		// After 30 frames the player no longer holds the destroyed mech as its target.
		World.Frames(30);
		Assert.Null(main.playerMech.targetMech);
	}

	[Fact]
	public void InGroupModeTheTriggerFiresTheWholeGroupUntilTheAmmoRunsOut()
	{
		Main main = WorldTests.Launch();
		Mech player = main.playerMech;
		Opponent(main);
		WorldTests.Hold("Fire mode", 1);
		Assert.Equal(Mech.FireMode.Group, player.fireMode);
		WorldTests.Hold("Fire", 1);
		// Each weapon has either just fired and is recycling (recharge below 1) or still has burst
		// shots queued.
		Assert.All(player.weapons.Values, w => Assert.True(w.recharge < 1f || w.burstFireTasks.Count > 0, w.crit.blueprint.name));
		World.Frames(50);
		// 50 frames are one second, shorter than the LRM 5's recycle, so it is still recharging.
		Assert.True(player.weapons.Values.First(w => w.crit.blueprint.name == "LRM 5").recharge < 1f, "an LRM 5 recycles in its 4 s");
		Critical ammo = player.weapons.Values.First(w => w.crit.usingAmmo != null).crit.usingAmmo;
		// The trigger is pulled every frame for up to 8000 frames, until no LRM 5 still has an
		// ammo bin.
		World.Until(() =>
		{
			EngineLoop.TriggerAction("Fire");
			return player.weapons.Values.All(w => w.crit.blueprint.name != "LRM 5" || w.crit.usingAmmo == null);
		}, "the missiles' ammo spent", 8000);
		// The bin taken before the loop ends empty.
		Assert.Equal(0, ammo.ammoRounds);
	}

	[Fact]
	public void TheAIWalksItsNetTowardsThePlayerAndFires()
	{
		Main main = WorldTests.Launch();
		// Unlike in Opponent, the AI keeps its own control mode here.
		Mech ai = main.mechs.First(m => m != main.playerMech);
		Vector3 start = ai.mNode.transform.position;
		World.Until(() => Vector3.Distance(ai.mNode.transform.position, start) > 10f, "the AI walks");
		Assert.Same(main.playerMech, ai.targetMech);
		World.Until(() => Damage(main.playerMech) > 0f, "the AI's fire hits the player");
	}

	[Fact]
	public void AnAntiMissileSystemShootsDownIncomingMissiles()
	{
		// The launch hook adds two criticals to the centre torso of the player's variant before
		// the mission starts.
		Main main = WorldTests.Launch(v =>
		{
			Critical.Add(v, Main.vault.GetFromID(554), Critical.MechPart.TorsoC);
			Critical.Add(v, Main.vault.GetFromID(203), Critical.MechPart.TorsoC);
		});
		Critical ams = main.playerMech.variant.criticals.First(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.AMS);
		// The AMS bin is expected to count fewer than 12 rounds once it has fired at the AI's
		// missiles.
		World.Until(() => ams.usingAmmo.ammoRounds < 12, "a missile shot down");
	}

	[Fact]
	public void InternalDamageHitsCriticalsAndAStruckAmmoBinExplodes()
	{
		Main main = WorldTests.Launch();
		Mech player = main.playerMech;
		Variant v = player.variant;
		UnitColliderPart arm = player.unitColliderManager.parts.First(p => p.part == Critical.MechPart.ArmR);
		arm.Damage(null, v.armor[Critical.ArmorPointLocation.ArmR].total, 0f, Vector3.zero, Critical.MechPart.ArmR, Vector3.zero);
		// Internals are damaged 1 point at a time until an arm critical takes a hit or the arm is
		// lost. The next line expects the critical hit to come first.
		while (!v.criticals.Any(c => c.mechPart == Critical.MechPart.ArmR && c.hits > 0f) && !v.PartBlownOff(Critical.MechPart.ArmR))
			arm.Damage(null, 1f, 0f, Vector3.zero, Critical.MechPart.ArmR, Vector3.zero);
		Assert.False(v.PartBlownOff(Critical.MechPart.ArmR));

		// a lost leg actuator shakes the mech once
		Critical actuator = v.criticals.First(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator && (c.mechPart & Critical.MechPart.LegL) != 0);
		float instability = player.instability;
		// One critical hit's worth on a left leg actuator is expected to raise instability by
		// exactly 3.
		actuator.hits += Critical.criticalHitMultiplier;
		Assert.Equal(instability + 3f, player.instability);

		// at the options' reduced quality the explosion's smoke is not made, so none is left behind
		QualitySettings.SetQualityLevel(0);
		Critical ammo = v.criticals.First(c => c.blueprint.name == "LRM Ammo" && c.mechPart == Critical.MechPart.TorsoL);
		// A hit ammo bin stops working, and its explosion damages the left torso's armor.
		ammo.hits += Critical.criticalHitMultiplier;
		Assert.False(ammo.functional);
		Assert.True(v.armor[Critical.ArmorPointLocation.TorsoL].damage > 0f);
		World.Frames(2);
		Assert.True(World.Shows("LRM Ammo destroyed."));
		// 150 frames (three seconds) give any explosion object time to appear and expire.
		World.Frames(150);
		GameObject[] left = Object.FindObjectsOfType<GameObject>();
		// Quality is restored before the assertion, so a failing test does not leave the lowest
		// level set.
		QualitySettings.SetQualityLevel(1);
		Assert.DoesNotContain(left, go => go.name == "expl1");
	}

	[Fact]
	public void TheHudFollowsSpeedZoomRadarAndTheTarget()
	{
		Main main = WorldTests.Launch();
		Mech ai = Opponent(main);
		// A standing mech shows 0.0 Kph and the radar's 1km range.
		Assert.True(World.Shows("1km") && World.Shows("0.0 Kph"));
		WorldTests.Hold("Radar zoom", 1);
		Assert.Equal(MainUI.RadarUI.DisplayMode.Large, MainUI.mainUI.radarUI.displayMode);
		WorldTests.Hold("Zoom", 1);
		Assert.Equal(ReticleZoom.Mode.Open, MainUI.mainUI.retZoom.mode);
		Assert.Same(ai, MainUI.mainUI.targeting.targetedMech);
		Assert.NotNull(ai.radarIcon);
		EngineLoop.TriggerAction("Throttle max");
		World.Frames(100);
		// After 100 frames at full throttle the speed readout is expected at 54.0 Kph.
		Assert.True(World.Shows("54.0 Kph"));
	}

	[Fact]
	public void BeamsHitAWorldObjectUntilItIsDestroyed()
	{
		Main main = WorldTests.Launch();
		// The AI is emptied so it neither walks into the line of fire nor shoots.
		main.mechs.First(m => m != main.playerMech).controlMode = Mech.ControlMode.Empty;
		AnimDef bunker = main.world.worldAnimation["bunker_destroyed"];
		Transform node = main.playerMech.mNode.transform;
		Vector3 towards = bunker.mainManagerNode.unityOb.transform.position - node.position;
		// The height difference is dropped, so the player turns only about the vertical axis
		// towards the bunker.
		node.rotation = Quaternion.LookRotation(new Vector3(towards.x, 0f, towards.z));
		World.Frames(2);
		// The trigger is pulled every frame until the bunker's health reaches zero.
		World.Until(() =>
		{
			EngineLoop.TriggerAction("Fire");
			return bunker.health <= 0f;
		}, "the bunker destroyed");
		// Two frames later the bunker's node is deactivated.
		World.Frames(2);
		Assert.False(bunker.mainManagerNode.unityOb.activeSelf);
	}

	[Fact]
	public void AGaussRifleFiresAShellThatHitsAndCountsItsAmmoDown()
	{
		Main main = WorldTests.Launch(v =>
		{
			// The launch hook adds a critical to the right torso and another to the right leg
			// before the mission starts.
			Critical.Add(v, Main.vault.GetFromID(103), Critical.MechPart.TorsoR);
			Critical.Add(v, Main.vault.GetFromID(200), Critical.MechPart.LegR);
		});
		Mech ai = Opponent(main);
		Mech player = main.playerMech;
		while (player.currentWeapon.crit.blueprint.name != "Gauss Rifle")
			WorldTests.Hold("Next weapon", 1);
		Weapon gauss = player.currentWeapon;
		WorldTests.Hold("Fire", 1);
		// One shot leaves 7 rounds in the gauss rifle's bin.
		Assert.Equal(7, gauss.crit.usingAmmo.ammoRounds);
		World.Until(() => Damage(ai) > 0f, "the shell hits");
	}
}
