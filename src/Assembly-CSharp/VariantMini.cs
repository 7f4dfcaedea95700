/*
 * Holds a serializable, compact form of a mech variant: name, description, chassis, critical
 * items, armor tonnage and one armor pair per location. FullRepair zeroes damage on the
 * body-location pairs. The implicit conversion builds a fresh Variant from the chassis, rebuilds
 * its criticals from the stored ones, copies the text and tonnage, and adds each non-null armor
 * pair to the variant's armor under its location.
 */
using System.Collections.Generic;

[System.Serializable]
public class VariantMini {

    public string name;
    public string description;
    public Mech.Chassis chassis;
    public CriticalMini[] criticals;
    public float armorTons;
    /// <summary>
    /// The pair with no body location; FullRepair leaves it untouched, and the conversion replaces
    /// any existing entry for it.
    /// </summary>
    public FloatPair armorNone;
    public FloatPair armorHead;
    public FloatPair armorTorsoC;
    public FloatPair armorTorsoC_B;
    public FloatPair armorTorsoL;
    public FloatPair armorTorsoL_B;
    public FloatPair armorTorsoR;
    public FloatPair armorTorsoR_B;
    public FloatPair armorArmL;
    public FloatPair armorLegL;
    public FloatPair armorArmR;
    public FloatPair armorLegR;

    public void FullRepair() {
        armorHead.damage = 0f;
        armorTorsoC.damage = 0f;
        armorTorsoC_B.damage = 0f;
        armorTorsoR.damage = 0f;
        armorTorsoR_B.damage = 0f;
        armorTorsoL.damage = 0f;
        armorTorsoL_B.damage = 0f;
        armorArmL.damage = 0f;
        armorLegL.damage = 0f;
        armorArmR.damage = 0f;
        armorLegR.damage = 0f;
    }

    /// <summary>
    /// A null VariantMini converts to null; otherwise a new Variant is built on every call.
    /// </summary>
    public static implicit operator Variant(VariantMini vm) {
        if (vm != null) {
            Variant v = new Variant(vm.chassis, false);

            // Empties whatever criticals the new variant starts with, so only those converted from
            // vm remain; vm.criticals must be non-null or the foreach throws.
            v.criticals.Clear();
            foreach (CriticalMini c in vm.criticals) {
                Critical newCritical = (Critical)c;

                // The owner is set before the setup call, so it is already in place when that call
                // runs.
                newCritical.ownerForced = v;
                newCritical.SpecificItemSetup_OnAddToVariant(v);
            }
            v.name = vm.name;
            v.description = vm.description;
            v.armorTons = vm.armorTons;
            // Only this location is removed first, so Add does not meet an existing None entry;
            // the other locations are added directly and must not already be present.
            if (vm.armorNone != null) {
                v.armor.Remove(Critical.ArmorPointLocation.None);
                v.armor.Add(Critical.ArmorPointLocation.None,vm.armorNone.Copy());
            }
            // A null pair is skipped, so the variant gets no entry for that location.
            if (vm.armorHead != null) {
                v.armor.Add(Critical.ArmorPointLocation.Head,vm.armorHead.Copy());
            }
            if (vm.armorTorsoC != null) {
                v.armor.Add(Critical.ArmorPointLocation.TorsoC,vm.armorTorsoC.Copy());
            }
            if (vm.armorTorsoC_B != null) {
                v.armor.Add(Critical.ArmorPointLocation.TorsoC_B,vm.armorTorsoC_B.Copy());
            }
            if (vm.armorTorsoL != null) {
                v.armor.Add(Critical.ArmorPointLocation.TorsoL,vm.armorTorsoL.Copy());
            }
            if (vm.armorTorsoL_B != null) {
                v.armor.Add(Critical.ArmorPointLocation.TorsoL_B,vm.armorTorsoL_B.Copy());
            }
            if (vm.armorTorsoR != null) {
                v.armor.Add(Critical.ArmorPointLocation.TorsoR,vm.armorTorsoR.Copy());
            }
            if (vm.armorTorsoR_B != null) {
                v.armor.Add(Critical.ArmorPointLocation.TorsoR_B,vm.armorTorsoR_B.Copy());
            }
            if (vm.armorArmL != null) {
                v.armor.Add(Critical.ArmorPointLocation.ArmL,vm.armorArmL.Copy());
            }
            if (vm.armorLegL != null) {
                v.armor.Add(Critical.ArmorPointLocation.LegL,vm.armorLegL.Copy());
            }
            if (vm.armorArmR != null) {
                v.armor.Add(Critical.ArmorPointLocation.ArmR,vm.armorArmR.Copy());
            }
            if (vm.armorLegR != null) {
                v.armor.Add(Critical.ArmorPointLocation.LegR,vm.armorLegR.Copy());
            }
            return v;
        }
        return null;
    }

}
