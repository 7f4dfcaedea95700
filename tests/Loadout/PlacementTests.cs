/*
 * Checks the mechlab's placement and weight rules on variants built in code after starting the
 * game. Items come from `Main.vault` by id, go in through `Critical.Add` and come out when `owner`
 * is set to null. Free space per part is read through `Critical.AvailableCriticalSpaceOnPart`.
 * Covers critical space, overweight, fixed and semi-fixed items, engine rating effects, heat
 * sinks, ammo and equipment limits, armor points, and a save and reload round trip.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The mechlab's placement rules as the game holds them: the game started on the stand-in installation (Main.reader,
// Main.vault from blueprints.tsv, Main.engines from engines.tsv, the chassis' dfn), a stock variant built as the
// mechlab builds it, and items installed and removed through Critical.Add and Critical.owner as the mechlab does.
public class PlacementTests
{
	static CriticalBlueprint Bp(int id) { return Main.vault.GetFromID(id); }

	static int Free(Variant v, Critical.MechPart p) { return Critical.AvailableCriticalSpaceOnPart(v, p); }

	[Fact]
	public void AnItemThatFitsIsInstalledAndAFullLocationRefusesIt()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		// A stock Madcat left arm has 9 free criticals.
		Assert.Equal(9, Free(v, Critical.MechPart.ArmL));
		float used = v.usedWeight;

		Critical ppc = Critical.Add(v, Bp(102), Critical.MechPart.ArmL);
		Assert.Same(v, ppc.owner);
		Assert.Equal(Critical.MechPart.ArmL, ppc.mechPart);
		// Item 102 takes 3 arm criticals and 7 tons: 9 free becomes 6.
		Assert.Equal(6, Free(v, Critical.MechPart.ArmL));
		Assert.Equal(used + 7f, v.usedWeight);

		Assert.NotNull(Critical.Add(v, Bp(102), Critical.MechPart.ArmL));
		Assert.NotNull(Critical.Add(v, Bp(101), Critical.MechPart.ArmL));
		Assert.Equal(1, Free(v, Critical.MechPart.ArmL));
		// After a second 102 and one 101 (which takes 2), only 1 critical is free, so another 101
		// is refused and the free count does not change.
		Assert.Null(Critical.Add(v, Bp(101), Critical.MechPart.ArmL));
		Assert.Equal(1, Free(v, Critical.MechPart.ArmL));

		// Clearing owner removes the item from v.criticals and gives back its 3 criticals: 1
		// becomes 4.
		ppc.owner = null;
		Assert.DoesNotContain(ppc, v.criticals);
		Assert.Equal(4, Free(v, Critical.MechPart.ArmL));
	}

	[Fact]
	public void TooMuchWeightIsInstalledAndShownAsOverweight()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Bushwacker, true);
		Assert.Equal(23f, v.availWeight);

		Assert.NotNull(Critical.Add(v, Bp(103), Critical.MechPart.TorsoL));
		Assert.Equal(8f, v.availWeight);
		Assert.NotNull(Critical.Add(v, Bp(103), Critical.MechPart.TorsoR));
		// Weight is not a reason to refuse: two 15-ton items take 23 free tons to 8 and then to
		// -7.
		Assert.Equal(-7f, v.availWeight);
	}

	[Fact]
	public void FixedItemsTakeTheirOwnPartsAndOnlyOneEngineGoesIn()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		Critical engine = v.engine;
		v.gyro.owner = null;
		Assert.Equal(6, Free(v, Critical.MechPart.TorsoC));
		// Item 507 is the engine type, and it is refused while the variant already has an engine.
		Assert.Null(Critical.Add(v, Bp(507), Critical.MechPart.TorsoC));
		Assert.NotNull(Critical.Add(v, Bp(513), Critical.MechPart.AutoFixed));

		engine.owner = null;
		Assert.Null(v.engine);
		Assert.DoesNotContain(v.criticals, c => c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink);
		// Removing the engine also removes its heat sinks and frees 2 centre-torso criticals, so 6
		// free becomes 8.
		Assert.Equal(8, Free(v, Critical.MechPart.TorsoC));

		// asked for an arm, the engine goes to the centre torso: fixed parts can't be chosen
		Critical again = Critical.Add(v, Bp(507), Critical.MechPart.ArmL);
		Assert.Same(again, v.engine);
		Assert.Equal(Critical.MechPart.TorsoC | Critical.MechPart.AutoFixed, again.mechPart);
		Assert.Equal(9, Free(v, Critical.MechPart.ArmL));
		// A re-added engine starts at a rating of 150.
		Assert.Equal(150, again.engineRate);
		Assert.Equal(Main.engines.Find_Rate(150).Std, again.weight);
		// rated 150 the engine holds 6 of its 10 heat sinks; the 4 others (2 criticals each) crowd the centre torso
		Assert.Equal(4, v.criticals.Count(c => c.foulEngineHeatSink));
		// Eight criticals of heat sinks against the 2 that are free leave -6, and the count is
		// allowed to go negative.
		Assert.Equal(2 - 4 * 2, Free(v, Critical.MechPart.TorsoC));

		// a fixed item whose part is full is refused: "This engine is either too large or heavy to fit in."
		again.owner = null;
		// Item 102 fills the centre torso, so the engine that follows is refused.
		Assert.NotNull(Critical.Add(v, Bp(102), Critical.MechPart.TorsoC));
		Assert.Null(Critical.Add(v, Bp(507), Critical.MechPart.AutoFixed));
		Assert.Null(v.engine);
	}

	[Fact]
	public void SemiFixedItemsTakeTheirCriticalsInEachOfTheirParts()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		CriticalBlueprint legGear = new CriticalBlueprint { id = 900, name = "Leg gear", specificType = CriticalBlueprint.SpecificType.Special, weight = 1f, critsAny = 1, critsLL = 1, critsRL = 1 };
		// Criticals in both legs make the blueprint semi-fixed.
		Assert.Equal(CriticalBlueprint.PlacementType.SemiFixed, legGear.placementType);

		Critical c = Critical.Add(v, legGear, Critical.MechPart.ArmL);
		Assert.NotNull(c);
		// The arm that was asked for is ignored; the item takes one critical in each leg and none
		// in the arm.
		Assert.Equal(Critical.MechPart.AutoFixed | Critical.MechPart.LegL | Critical.MechPart.LegR, c.mechPart);
		Assert.Equal(1, Free(v, Critical.MechPart.LegL));
		Assert.Equal(1, Free(v, Critical.MechPart.LegR));
		Assert.Equal(9, Free(v, Critical.MechPart.ArmL));

		Assert.NotNull(Critical.Add(v, legGear, Critical.MechPart.TorsoC));
		// A second copy takes the last critical in each leg, so a third copy is refused.
		Assert.Null(Critical.Add(v, legGear, Critical.MechPart.TorsoC));
		Assert.Equal(0, Free(v, Critical.MechPart.LegR));
	}

	[Fact]
	public void EngineRatingSetsEngineAndGyroWeightHeatSinksAndJumpJets()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		Critical engine = v.engine;
		for (int i = 0; i < 4; i++)
			Assert.NotNull(Critical.Add(v, Bp(541), i < 2 ? Critical.MechPart.LegL : Critical.MechPart.LegR));

		engine.engineRate = 300;
		Assert.Equal(Main.engines.Find_Rate(300).Std, engine.weight);
		Assert.Equal(19f, engine.weight);
		Assert.Equal(Main.engines.Find_Rate(300).Gyro, v.gyro.weight);
		// 75 tons less 44.5 tons of fixed weights, among them the 19-ton engine and 8 tons of
		// armor, leaves 30.5.
		Assert.Equal(75f - 7.5f - 19f - 3f - 3f - 8f - 4f, v.availWeight);
		Assert.Equal(4, v.jumpjetCount);
		Assert.Equal(2, v.extraEngineHeatSinkSpaceAvailable);

		// down to 225: the gyro gets lighter, one of ten engine heat sinks no longer fits the engine, a jump jet goes
		engine.engineRate = 225;
		Assert.Equal(Main.engines.Find_Rate(225).Std, engine.weight);
		Assert.Equal(10f, engine.weight);
		Assert.Equal(Main.engines.Find_Rate(225).Gyro, v.gyro.weight);
		// The jump jet count drops from 4 to 3 as a result of the rating change alone; the test
		// removes nothing.
		Assert.Equal(3, v.jumpjetCount);
		Assert.Equal(9, v.criticals.Count(c => c.engineStoredHeatsink));
		Assert.Equal(1, v.criticals.Count(c => c.foulEngineHeatSink));
	}

	[Fact]
	public void HeatSinksKeepOneTypeAndUseTheEnginesRoom()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);

		Assert.NotNull(Critical.Add(v, Bp(502), Critical.MechPart.TorsoC));
		Assert.Equal(0, Free(v, Critical.MechPart.TorsoC));
		// With the centre torso full, a second 502 is refused.
		Assert.Null(Critical.Add(v, Bp(502), Critical.MechPart.TorsoC));
		// Item 500 is refused in an arm that still has room, because the variant already holds the
		// other heat sink type.
		Assert.Null(Critical.Add(v, Bp(500), Critical.MechPart.ArmL));

		v.engine.engineRate = 300;
		// At a rating of 300 the engine has room for another heat sink, so it goes into the full
		// centre torso.
		Assert.NotNull(Critical.Add(v, Bp(502), Critical.MechPart.TorsoC));
	}

	[Fact]
	public void AmmoJumpJetsAndEquipmentGoWhereTheirRulesLetThem()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);

		Critical gauss = Critical.Add(v, Bp(103), Critical.MechPart.TorsoR);
		// Item 101 is refused in a leg, but ammo item 200 is accepted there.
		Assert.Null(Critical.Add(v, Bp(101), Critical.MechPart.LegL));
		Critical ammo = Critical.Add(v, Bp(200), Critical.MechPart.LegL);
		Assert.Equal(Critical.MechPart.LegL, ammo.mechPart);
		Assert.Same(ammo, gauss.usingAmmo);
		// The Gauss rifle links to that ammo, and its total of 8 comes from the ammo row.
		Assert.Equal(8, gauss.totalAmmo);

		Assert.NotNull(Critical.Add(v, Bp(541), Critical.MechPart.LegR));
		Assert.Equal(1, v.jumpjetCount);

		Assert.NotNull(Critical.Add(v, Bp(550), Critical.MechPart.TorsoL));
		// Item 550 is allowed only once per torso side, yet it is accepted on the other side.
		Assert.Null(Critical.Add(v, Bp(550), Critical.MechPart.TorsoL));
		Assert.NotNull(Critical.Add(v, Bp(550), Critical.MechPart.TorsoR));

		Critical probe = Critical.Add(v, Bp(551), Critical.MechPart.ArmR);
		Assert.Same(probe, v.activeProbe);
		Assert.Equal(9 - 2, Free(v, Critical.MechPart.ArmR));

		Critical masc = Critical.Add(v, Bp(553), Critical.MechPart.TorsoL);
		Assert.Same(masc, v.masc);
		Assert.Equal(4f, masc.weight);
		// The left torso has 12 criticals, less 1 for the 550 and 4 for MASC, leaving 7.
		Assert.Equal(12 - 1 - 4, Free(v, Critical.MechPart.TorsoL));
	}

	[Fact]
	public void ArmorMaximaFollowInternalsAndTonnageGivesThePoints()
	{
		World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		int[] expected = { 9, 32, 32, 46, 46, 32, 32, 24, 24, 32, 32 };
		Critical.ArmorPointLocation[] locs = { Critical.ArmorPointLocation.Head, Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoL_B,
			Critical.ArmorPointLocation.TorsoC, Critical.ArmorPointLocation.TorsoC_B, Critical.ArmorPointLocation.TorsoR, Critical.ArmorPointLocation.TorsoR_B,
			Critical.ArmorPointLocation.ArmL, Critical.ArmorPointLocation.ArmR, Critical.ArmorPointLocation.LegL, Critical.ArmorPointLocation.LegR };
		Assert.Equal(expected, locs.Select(l => v.MaxAllowedArmorPoints(l)).ToArray());

		Assert.Equal(128, v.armorPoints);
		Assert.Equal(9f, v.GetArmor_Total(Critical.ArmorPointLocation.Head));
		v.SetArmor_Total(Critical.ArmorPointLocation.Head, 10f);
		// The head total is capped at its maximum of 9, so asking for 10 still leaves 9.
		Assert.Equal(9f, v.GetArmor_Total(Critical.ArmorPointLocation.Head));

		float used = v.usedWeight;
		v.armorTons = 10f;
		// Armor gives 16 points per ton: 10 tons gives 160 points, 128 of them placed and 32 left
		// unassigned under None, and the 2 added tons appear in usedWeight.
		Assert.Equal(160, v.armorPoints);
		Assert.Equal(32f, v.GetArmor_Total(Critical.ArmorPointLocation.None));
		Assert.Equal(used + 2f, v.usedWeight);

		v.armorTons = 7f;
		Assert.Equal(112, v.armorPoints);
		// At 7 tons the 112 points are split between the locations and None, so lowering the
		// tonnage takes points back from the locations.
		Assert.Equal(112f, locs.Sum(l => v.GetArmor_Total(l)) + v.GetArmor_Total(Critical.ArmorPointLocation.None));
	}

	[Fact]
	public void AVariantSavedAsTheMechlabSavesItReadsBackTheSame()
	{
		string dir = World.Game();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		v.name = "Striker";
		Critical.Add(v, Bp(101), Critical.MechPart.ArmL).group = Critical.Group.Group2;
		Critical.Add(v, Bp(103), Critical.MechPart.TorsoR);
		Critical.Add(v, Bp(200), Critical.MechPart.TorsoR);
		v.engine.engineRate = 300;
		v.armorTons = 9.5f;
		v.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, 12f);

		string folder = Path.Combine(dir, "variants", "Madcat");
		Directory.CreateDirectory(folder);
		// The implicit conversion to VariantMini produces the JSON form the mechlab saves.
		VariantMini mini = v;
		File.WriteAllText(Path.Combine(folder, "Striker.json"), JsonUtility.ToJson(mini, true));
		// The cached Madcat variants are dropped so ReadChassisVariants reads them from disk
		// again.
		MainUI.MechLab.allVariants.Remove(Mech.Chassis.Madcat);
		MainUI.MechLab.ReadChassisVariants(Mech.Chassis.Madcat);
		Variant back = MainUI.MechLab.allVariants[Mech.Chassis.Madcat]["Striker"];

		Assert.NotSame(v, back);
		// Compared in order, each critical must keep its id, part, group and both custom flags.
		Assert.Equal(v.criticals.Select(c => c.blueprint.id + "@" + c.mechPart + "/" + c.group + c.customFlag1 + c.customFlag2),
			back.criticals.Select(c => c.blueprint.id + "@" + c.mechPart + "/" + c.group + c.customFlag1 + c.customFlag2));
		Assert.Equal(300, back.engine.engineRate);
		Assert.Equal(19f, back.engine.weight);
		Assert.Equal(9.5f, back.armorTons);
		foreach (Critical.ArmorPointLocation l in v.armor.Keys)
			Assert.Equal(v.GetArmor_Total(l), back.GetArmor_Total(l));
		Assert.Equal(12f, back.GetArmor_Total(Critical.ArmorPointLocation.TorsoC_B));
		Assert.Equal(v.usedWeight, back.usedWeight);
		Assert.Equal(v.freeCriticalSpace, back.freeCriticalSpace);
	}
}
