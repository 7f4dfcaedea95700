/*
 * Drives the mechlab screen as a player would, by clicking labels, typing and stepping frames,
 * then checks both the printed screen text and the variant the lab edits (`lab.diagram.variant`).
 * `Open` starts the game and opens the lab, and `Installed` finds an item by blueprint name.
 * Together they let each test reach a chassis, customize it and inspect the result. Saved variants
 * and the one passed on to instant action are read back through the file system and through
 * `Main.lastMechlabVariant`.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The mechlab as the main menu opens it, on the stand-in installation: chassis, variants, components, engine, armor and
// weapon groups, driven through the screen as a player would.
public class MechlabTests
{
	/// <summary>
	/// Starts the game, on `dir` when one is given, opens the mechlab and waits 30 frames for it to
	/// appear before returning the lab `MainUI.mainUI` now holds.
	/// </summary>
	static MainUI.MechLab Open(string dir = null)
	{
		World.Game(dir);
		World.Click("MECHLAB");
		World.Frames(30);
		return MainUI.mainUI.mechLab;
	}

	/// <summary>
	/// Returns the first installed critical whose blueprint has this name, or null when there is
	/// none; the removal checks rely on that null.
	/// </summary>
	static Critical Installed(Variant v, string name)
	{
		return v.criticals.FirstOrDefault(c => c.blueprint.name == name);
	}

	[Fact]
	public void OpensOnEveryChassisWithoutAnErrorAndDoneGoesBack()
	{
		// Console.Error is captured while the lab opens, and the finally block restores it so
		// later output goes to the real stream even if opening throws.
		StringWriter errors = new StringWriter();
		TextWriter was = Console.Error;
		Console.SetError(errors);
		try
		{
			Open();
			World.Frames(10);
		}
		finally
		{
			Console.SetError(was);
		}
		Assert.DoesNotContain("Exception", errors.ToString());
		// Every chassis except Elemental and Last must appear as a bracketed button.
		foreach (Mech.Chassis c in Enum.GetValues<Mech.Chassis>().Where(c => c != Mech.Chassis.Elemental && c != Mech.Chassis.Last))
			Assert.True(World.Shows("[" + c + "]"), c.ToString());
		World.Click("Done");
		World.Frames(3);
		Assert.Null(MainUI.mainUI.mechLab);
		Assert.False(World.Shows("[Madcat]"));
	}

	[Fact]
	public void PickingAChassisShowsItsModelAndItsData()
	{
		MainUI.MechLab lab = Open();
		World.Click("Thor");
		World.Frames(2);
		Transform model = Main.FindByName(lab.main.transform, "thor");
		Assert.NotNull(model);
		// Unity's triangle array holds three indices per triangle, so 36 entries means 12
		// triangles in the torso mesh.
		Assert.Equal(36, Main.FindByName(model, "torso_polys").GetComponent<MeshFilter>().sharedMesh.triangles.Length);
		Assert.True(World.Shows("Mech tonnage: 70 Tons / Available weight: 36.5 Tons / 49 criticals free"));
		Assert.Equal(Mech.Chassis.Thor, Main.lastMechlabVariant.chassis);
	}

	[Fact]
	public void VariantsAreSavedListedAtTheNextStartAndDeleted()
	{
		Open();
		World.Click("Bushwacker");
		World.Click("Save");
		Assert.True(World.Shows("[Variant Empty saved]"));
		World.Click("New");
		World.Type("Striker");
		string file = Path.Combine(Application.persistentDataPath, "variants", "Bushwacker", "Striker.json");
		Assert.True(File.Exists(file));
		World.Click("New");
		World.Type("Striker");
		Assert.True(World.Shows("[Variant Striker already exists.]"));

		// Going up three directories from .../variants/Bushwacker/Striker.json gives
		// persistentDataPath, so the next start reads the saved variant from there.
		Open(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(file))));
		World.Click("Bushwacker");
		World.Click("Striker");
		Assert.True(World.Shows("Bushwacker: Striker"));
		World.Click("Delete");
		Assert.False(File.Exists(file));
		Assert.True(World.Shows("[Variant Striker deleted.]"));
	}

	[Fact]
	public void AComponentGoesInTheChosenPartAndComesOutAgain()
	{
		MainUI.MechLab lab = Open();
		World.Click("Bushwacker");
		World.Click("Customize");
		World.Click("Left arm");
		World.Click("Medium Laser");
		Critical laser = Installed(lab.diagram.variant, "Medium Laser");
		Assert.Equal(Critical.MechPart.ArmL, laser.mechPart);
		// The summary is matched as a whole, so any change in a weight or in the free critical
		// count breaks it.
		Assert.True(World.Shows("Mech tonnage: 55 Tons / Internals weight: 5.5 Tons / Engine weight: 12.5 Tons / Armor weight: 8 Tons / Available weight: 22 Tons / 48 criticals free"));

		World.Click("Ballistic");
		World.Frames(30);
		EngineLoop.Hover("Gauss Rifle");
		Assert.Contains(EngineLoop.Screen(), l => l.StartsWith("GaussCannon Weapon / Heat:"));
		// The laser's name is clicked again while the Ballistic list is shown, and that takes the
		// installed laser out.
		World.Click("Medium Laser");
		Assert.Null(Installed(lab.diagram.variant, "Medium Laser"));
	}

	[Fact]
	public void TheEngineRatingChangesItsWeightAndTheSpeed()
	{
		MainUI.MechLab lab = Open();
		World.Click("Madcat");
		World.Click("Customize");
		World.Frames(30);
		World.Click("lab_toggler_green");
		Assert.Equal(255, lab.diagram.variant.engine.engineRate);
		// Engine weights come from the engine table, where a rating of 250 gives 12.5 tons.
		Assert.Equal(13f, lab.diagram.variant.engine.weight);
		Assert.True(World.Shows("64.8"));
		World.Click("lab_togglel_green");
		World.Click("lab_togglel_green");
		Assert.Equal(12f, lab.diagram.variant.engine.weight);
	}

	[Fact]
	public void ArmorPointsStayWithinTheLocationsMaximumAndTheTonnage()
	{
		MainUI.MechLab lab = Open();
		World.Click("Madcat");
		World.Click("Customize");
		World.Click("Armor");
		World.Frames(2);
		World.Click("Add armor ton");
		// Stock Madcat armor is 128 points at 16 points per ton, which is 8 tons, so one click
		// adds half a ton.
		Assert.Equal(8.5f, lab.diagram.variant.armorTons);
		World.Click("Left Arm");
		World.Type("500");
		Variant v = lab.diagram.variant;
		Assert.Equal(v.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmL), v.armor[Critical.ArmorPointLocation.ArmL].total);
		Assert.True(World.Shows("1 Pts"));
		World.Click("Right Arm");
		World.Type("24");
		// 24 is within the right arm's maximum, yet only 18 points are set, so a limit other than
		// the location maximum applies.
		Assert.Equal(18f, v.armor[Critical.ArmorPointLocation.ArmR].total);
	}

	[Fact]
	public void AWeaponGroupToggleSetsTheGroup()
	{
		MainUI.MechLab lab = Open();
		World.Click("Madcat");
		World.Click("Customize");
		World.Click("Left arm");
		World.Click("Medium Laser");
		World.Click("Weapon grouping");
		World.Frames(30);
		World.Click("3");
		// Group is a flag value, so masking tests only the group 3 bit and ignores any other
		// groups set.
		Assert.Equal(Critical.Group.Group3, Installed(lab.diagram.variant, "Medium Laser").group & Critical.Group.Group3);
		World.Click("Customize");
		World.Frames(2);
		Assert.True(World.Shows("[PPC]"));
	}

	[Fact]
	public void TheChosenVariantIsTheOneInstantActionLaunches()
	{
		Open();
		World.Click("Bushwacker");
		World.Click("Done");
		World.Frames(3);
		World.Click("INSTANT ACTION");
		World.Frames(30);
		World.Click("LAUNCH");
		Assert.Equal(MainUI.Stage.PrepareLaunch, MainUI.mainUI.stage);
		Assert.Equal(Mech.Chassis.Bushwacker, Main.lastMechlabVariant.chassis);
	}
}
