using Xunit;

// The item catalogue behind Main.vault: rows of blueprints.tsv read into CriticalBlueprints, a weapon joined to its
// ballistic of the reader's "weapons" entry by codename, its weight and criticals taken from that ballistic by tech.
public class CatalogueTests
{
	[Fact]
	public void WeaponAndAmmoRowsGiveTheirBlueprints()
	{
		// MASS lists weight and criticals per tech: sphere 15 tons and 7 criticals, clan 12 and 6.
		ZBallistic[] weapons = ZBallistic.ReadFromZRD("[[\"BALLISTICS\", [\"GaussRifle\", [\"DAMAGE\", [15], \"RANGE\", [660], \"MASS\", [\"sphere\", [15, 7], \"clan\", [12, 6]]]]]]");
		// The Gauss row leaves weight and critsAny empty. Its Sphere tech takes 15 and 7 from the
		// ballistic's MASS entry.
		Vault vault = new Vault("id\tname\tspecificType\ttech\tweight\tcritsAny\tweaponDfn\tcomplexInt1\tcustomFloat1\tcustomInt4\n"
			+ "103\tGauss Rifle\tGaussCannon\tSphere\t\t\tGaussRifle\t200\t15\n"
			+ "200\tGauss Ammo\tBallisticAmmo\tSphere\t1\t1\t\t\t15\t8\n", weapons);

		CriticalBlueprint gauss = vault.GetFromID(103);
		Assert.Equal("Gauss Rifle", gauss.displayName);
		Assert.Equal(CriticalBlueprint.WeaponType.Ballistic, gauss.weaponType);
		Assert.Equal(660f, gauss.weaponDfn.range);
		Assert.Equal(15f, gauss.weight);
		Assert.Equal(7, gauss.critsAny);
		Assert.Equal("200", gauss.complexInt1);
		// The GaussCannon row is also kept as vault.gaussType.
		Assert.Same(gauss, vault.gaussType);

		CriticalBlueprint ammo = vault.GetFromID(200);
		// An ammo row keeps its own weight and criticals. Its customFloat1 becomes ammoDamage.
		Assert.Equal(CriticalBlueprint.AmmoType.Ballistic, ammo.ammoType);
		Assert.Equal(1f, ammo.weight);
		Assert.Equal(1, ammo.critsAny);
		Assert.Equal(15f, ammo.ammoDamage);
		Assert.Equal(8, ammo.customInt4);
	}
}
