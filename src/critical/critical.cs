/*
 * Models one installed piece of mech equipment: a CriticalBlueprint instance attached to an owner
 * object, usually a Variant. The static helpers `Add`, `CriticalDistribute` and
 * `ArmorInternalCriticalInstall` work out slot space per body part through
 * `AvailableCriticalSpaceOnPart` and `DefaultCriticalSpace`, check `CriticalAllowed`, and then
 * build a Critical. Each one sets `blueprint`, then `mechPart`, and finally `owner`. The owner
 * setter does the bookkeeping: it registers the item in the variant's lists, sets the
 * engine/gyro/masc references, rebuilds engine heat sinks, mounts weapons and refreshes the mech
 * lab UI. During play the `hits` setter tracks damage, and crossing the functional threshold sets
 * off ammo explosions, effects, HUD lines and voice clips. Ammo-using weapons gather their ammo
 * bins lazily from the same variant, and the engine rating drives engine weight, gyro weight, the
 * engine heat sink count and the jump jet limit.
 */
using Mech3DotNet;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A plain object, not a Unity component. The custom fields are generic storage whose meaning
/// depends on `blueprint.specificType`: `customInt1` holds the engine rate, `customFloat2` the
/// engine or gyro weight, `customFlag1` to `customFlag3` the heat sink engine states, and
/// `runtimeBoolean1` the MASC engaged state. Almost every member reads `blueprint`, so it must be
/// set before anything else is used.
/// </summary>
public class Critical
{
    /// <summary>
    /// Static and not const, so it is shared by every critical and can be changed at runtime.
    /// `functional` scales it by type: with 15, most items fail at 15 hits, gyro and life support
    /// at 30, and the engine at 45.
    /// </summary>
    public static int criticalHitMultiplier = 15;



    /// <summary>
    /// Sequential values from None = 0 to LegR = 11 that separate front and back (_B) torso
    /// sections. Unlike MechPart these are not bit flags and cannot be combined.
    /// </summary>
    public enum ArmorPointLocation
    {
        None,
        Head,
        TorsoL,
        TorsoL_B,
        TorsoC,
        TorsoC_B,
        TorsoR,
        TorsoR_B,
        ArmL,
        ArmR,
        LegL,
        LegR
    }

    /// <summary>
    /// Each body part has its own bit, so a multi-slot item's `mechPart` can be the OR of several
    /// parts, as `Add` builds for fixed placement. Membership is then tested with `(c.mechPart
    /// &amp; part) != 0`. AutoFixed is a marker bit ORed in for fixed and semi-fixed items, and
    /// code strips it with `&amp; ~MechPart.AutoFixed` before comparing against a single part.
    /// </summary>
    [System.Flags]
    public enum MechPart
    {
        None = 0,
        Head = 1,
        TorsoL = 2,
        TorsoC = 4,
        TorsoR = 8,
        ArmL = 16,
        ArmR = 32,
        LegL = 64,
        LegR = 128,
        AutoFixed = 256,
    }

    /// <summary>
    /// Values are powers of two, but the enum lacks [Flags] and `NumerizedGroup` only maps single
    /// values, turning Group3 (4) into 3. `MountIfWeapon` puts weapons with no group into Group1.
    /// </summary>
    public enum Group
    {
        None = 0,
        Group1 = 1,
        Group2 = 2,
        Group3 = 4,
        Group4 = 8,
        Group5 = 16,
        Group6 = 32
    }

    /// <summary>
    /// These fields, together with `group`, are what the `CriticalMini` conversion copies.
    /// `customFlag1` backs `engineHeatsink`, `customFlag2` backs `engineStoredHeatsink`,
    /// `customFlag3` backs `extraEngineHeatsink`, `customInt1` backs `engineRate`, and
    /// `customFloat2` holds engine or gyro weight.
    /// </summary>
    public bool customFlag1, customFlag2, customFlag3;
    public int customInt1;
    public float customFloat1, customFloat2;

    /// <summary>
    /// `blownOff` forces `functional` to false whatever `hits` is. `runtimeBoolean1` is the MASC
    /// engaged state behind `mascEngaged`, and the `CriticalMini` conversion does not copy it.
    /// </summary>
    public bool blownOff;
    public bool runtimeBoolean1;

    internal ZSound bettySound;

    //CRITICAL HITS

    //If the Critical hits value is lower than the blueprint's criticalHitMultiplier, it's working. False otherwise.
    private float _hits;
    /// <summary>
    /// Damage accumulator. The setter only acts when the value actually changes. It broadcasts the
    /// value for a networked local player, and on the transition from working to broken it runs, in
    /// order, the ammo explosion, the visual and sound effects plus HUD entry, and the voice lines.
    /// </summary>
    public float hits
    {
        get
        {
            return _hits;
        }

        set
        {
            if (value != _hits)
            {
                // `functional` is captured before `_hits` changes, so the failure effects fire
                // only on the transition. Further hits on an already broken item find `wasFunc`
                // false and trigger nothing again.
                bool wasFunc = functional;
                bool increasing = value > _hits;

                _hits = value;

                // `ownerMech` is only non-null when `ownerVariant` is, so `orderedCriticals` can
                // be read here. The new value is sent under the key this item has in that
                // dictionary; if it appears under several keys, one message goes out per key.
                if (this.ownerMech != null && this.ownerMech.networkedLocalPlayer)
                {
                    foreach (KeyValuePair<int, Critical> pair in this.ownerVariant.orderedCriticals)
                    {
                        if (pair.Value == this)
                        {
                            this.ownerMech.Network_CriticalHitInfo(pair.Key, value);
                        }
                    }
                }

                // Ammo types detonate. The first collider part whose part equals `mechPart` takes
                // `ammoDamage * ammoRounds`; for an item in a side torso, a center torso collider
                // also qualifies. The match uses ==, so only a single-part `mechPart` matches the
                // first clause. Example: `ammoDamage` 2 with 20 rounds left deals 40, while an
                // empty bin deals 0.
                if (wasFunc && !functional)
                {
                    switch (blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.BallisticAmmo:
                        case CriticalBlueprint.SpecificType.MissileAmmo:
                        case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                            //If ammo, blow the limb off
                            if (ownerMech != null)
                            {
                                // Stops at the first matching collider, so at most one part takes
                                // the ammo damage and only one shockwave/explosion pair is spawned
                                // at the torso.
                                foreach (UnitColliderPart cp in ownerMech.unitColliderManager.parts)
                                {
                                    if (cp.part == mechPart ||
                                        (cp.part == MechPart.TorsoC &&
                                        (mechPart == MechPart.TorsoL || mechPart == MechPart.TorsoR)))
                                    {
                                        cp.Damage(null, blueprint.ammoDamage * ammoRounds, 0f, Vector3.zero, this.mechPart, Vector3.zero, false);

                                        GameObject go = ParticleMachine.QuickShockwave1(true);
                                        go.transform.position = ownerMech.torsoPolygons.position;
                                        go = ParticleMachine.QuickExplosion(true);
                                        go.transform.position = ownerMech.torsoPolygons.position;
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }

                // A separate pass for effects. BallisticAmmo is listed in both switches, so it
                // gets the explosion above and also the second shockwave here. Engine and gyro
                // play a shockwave and the limb-loss sound at the torso, launchers and particle
                // cannons a different shockwave, actuators an effect at the limb, and the last
                // three weapon types nothing.
                if (wasFunc && !functional)
                {
                    switch (blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.Engine:
                        case CriticalBlueprint.SpecificType.Gyro:
                            GameObject go = ParticleMachine.QuickShockwave1(true);
                            go.transform.position = ownerMech.torsoPolygons.position;
                            AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, go.transform.position, Main.reader.quickSettings.soundVolume);
                            break;
                        case CriticalBlueprint.SpecificType.ParticleCannon:
                        case CriticalBlueprint.SpecificType.MissileLauncher:
                        case CriticalBlueprint.SpecificType.BallisticAmmo:
                            GameObject go1 = ParticleMachine.QuickShockwave2(true);
                            go1.transform.position = this.ownerMech.torsoPolygons.position;
                            break;
                        case CriticalBlueprint.SpecificType.Actuator:
                            if (this.ownerMech != null)
                            {
                                GameObject go1a = ParticleMachine.QuickShockwave1(true);
                                go1a.transform.position = this.ownerMech.torsoPolygons.position;

                                // Removing the AutoFixed bit lets a fixed actuator whose part is,
                                // for example, LegL|AutoFixed still match. The effect starts at
                                // the torso and only moves for the four limbs; any other part
                                // value leaves it at the torso.
                                switch (this.mechPart & ~MechPart.AutoFixed)
                                {
                                    case MechPart.LegL:
                                        go1a.transform.position = this.ownerMech.lCalf.position;
                                        break;
                                    case MechPart.LegR:
                                        go1a.transform.position = this.ownerMech.rCalf.position;
                                        break;
                                    case MechPart.ArmL:
                                        go1a.transform.position = this.ownerMech.larm.position;
                                        break;
                                    case MechPart.ArmR:
                                        go1a.transform.position = this.ownerMech.rarm.position;
                                        break;
                                }

                                switch (this.mechPart & ~MechPart.AutoFixed)
                                {
                                    case MechPart.LegL:
                                    case MechPart.LegR:
                                        //instability issue put here
                                        ownerMech.instability += 3;
                                        break;
                                }

                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, go1a.transform.position, Main.reader.quickSettings.soundVolume);
                            }
                            break;

                        case CriticalBlueprint.SpecificType.PlasmaCannon:
                            break;
                        case CriticalBlueprint.SpecificType.GaussCannon:
                            break;
                        case CriticalBlueprint.SpecificType.BulletCannon:
                            break;
                    }


                    // The HUD line is added for every failing type, but only when the owning mech
                    // is player controlled.
                    if (this.ownerMech != null)
                    {
                        if (this.ownerMech.controlMode == Mech.ControlMode.Player)
                            HDock.AddEntry((blueprint.name + " destroyed."));
                    }
                }

                // Voice lines also need a player-controlled mech that has a betty object, and they
                // only play on the functional-to-broken transition.
                if (this.ownerMech != null)
                {
                    if (this.ownerMech.controlMode == Mech.ControlMode.Player)
                    {
                        if (this.ownerMech.betty != null)
                        {
                            //Betty castigating the damages

                            if (wasFunc && !functional)
                            {
                                // Sensor, AMS, AMS ammo and jump jet leave `generic` true, so
                                // `snd_destroyed` plays after their specific clips. Sensor and
                                // jump jet queue two clips before it. Every other type, the
                                // default case included, sets it false.
                                bool generic = true;

                                //event that a Critical has gone definitively beyond repair
                                switch (this.blueprint.specificType)
                                {
                                    case CriticalBlueprint.SpecificType.Sensor:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);

                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_sensorsHit);
                                        break;
                                    case CriticalBlueprint.SpecificType.HeatSink:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_hsinkHit);
                                        generic = false;
                                        break;
                                    case CriticalBlueprint.SpecificType.AMS:
                                    case CriticalBlueprint.SpecificType.AMSAmmo:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_amsHit);
                                        break;
                                    case CriticalBlueprint.SpecificType.JumpJet:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);

                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_jumpJetHit);
                                        break;
                                    case CriticalBlueprint.SpecificType.BallisticAmmo:
                                    case CriticalBlueprint.SpecificType.MissileAmmo:
                                    case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                                        //ammo struck!
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_ammoExpl);

                                        generic = false;
                                        break;

                                    case CriticalBlueprint.SpecificType.Engine:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);

                                        generic = false;
                                        break;
                                    case CriticalBlueprint.SpecificType.Gyro:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);

                                        generic = false;
                                        break;
                                    case CriticalBlueprint.SpecificType.LifeSupport:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);

                                        generic = false;
                                        break;
                                    case CriticalBlueprint.SpecificType.Actuator:
                                        this.ownerMech.betty.Play(this.ownerMech.betty.snd_criticalHit);

                                        generic = false;
                                        break;
                                    default:
                                        generic = false;
                                        break;
                                }
                                if (generic)
                                {
                                    //universal
                                    this.ownerMech.betty.Play(this.ownerMech.betty.snd_destroyed);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires a non-null blueprint. Thresholds are `criticalHitMultiplier` times 2 for gyro and
    /// life support, times 3 for the engine, and times 1 otherwise; the comparison is strict.
    /// Example with 15: an engine at 44 hits still works, and at 45 it does not.
    /// </summary>
    public bool functional
    {
        get
        {
            if (!blownOff)
            {
                switch (blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Gyro:
                    case CriticalBlueprint.SpecificType.LifeSupport:
                        return (hits < (criticalHitMultiplier * 2));

                    case CriticalBlueprint.SpecificType.Engine:
                        return (hits < (criticalHitMultiplier * 3));

                    default:
                        return (hits < criticalHitMultiplier);
                }
            }
            return false;
        }
    }

    //MASC if engaged
    public bool mascEngaged
    {
        get
        {
            // True only for a MASC blueprint with an owner variant, the stored flag set, and the
            // item still functional. A MASC that breaks while engaged therefore reads as
            // disengaged even though `runtimeBoolean1` stays true.
            return blueprint.specificType == CriticalBlueprint.SpecificType.MASC && (ownerVariant != null ? (runtimeBoolean1 && functional) : false);
        }
        set
        {
            // Ignored for non-MASC items and when the value is unchanged. Turning it on is
            // refused, and the flag forced false, when there is no owner variant or the item is
            // not functional.
            if (value != runtimeBoolean1 && blueprint.specificType == CriticalBlueprint.SpecificType.MASC)
            {
                if (ownerVariant != null)
                {
                    if (functional)
                    {
                        runtimeBoolean1 = value;
                    }
                    else
                    {
                        runtimeBoolean1 = false;
                    }
                }
                else
                {
                    runtimeBoolean1 = false;
                }
            }
        }
    }

    private object _owner;
    /// <summary>
    /// Only a Variant owner triggers bookkeeping; `ownerVariant` returns null for any other object.
    /// Assigning this property is the standard way to attach or detach a critical, and assigning
    /// null removes it from its variant.
    /// </summary>
    public object owner
    {
        get
        {
            return _owner;
        }
        // Cleanup of the old variant runs before `_owner` is replaced, because `ownerVariant`
        // still reads the old owner until then. Setup for the new owner runs afterwards, once
        // `ownerVariant` reads the new one. Reassigning the same owner skips both phases.
        set
        {
            bool needsLabArrange1 = false;
            bool ownerChanged = false;

            if (_owner != value)
            {
                ownerChanged = true;

                if (ownerVariant != null)
                {
                    // A critical can be at most one of engine, gyro or MASC, hence the else-if
                    // chain. Only references pointing at this instance are cleared.
                    ownerVariant.criticals.Remove(this);

                    if (ownerVariant.engine == this)
                    {
                        ownerVariant.engine = null;
                    }
                    else
                    if (ownerVariant.gyro == this)
                    {
                        ownerVariant.gyro = null;
                    }
                    else
                    if (ownerVariant.masc == this)
                    {
                        ownerVariant.masc = null;
                    }

                    // Weapon keys are collected first and removed afterwards, because removing
                    // entries from a Dictionary while enumerating it with foreach throws. The
                    // current weapon is cleared if it was one of them.
                    if (this.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon)
                    //Specific need of weapon actions
                    {
                        LinkedList<int> weaponKeysToRemove = null;

                        foreach (KeyValuePair<int, Weapon> pair in ownerVariant.weapons)
                        {
                            if (pair.Value.crit == this)
                            {
                                if (weaponKeysToRemove == null) weaponKeysToRemove = new LinkedList<int>();
                                weaponKeysToRemove.AddLast(pair.Key);

                                if (ownerVariant.currentWeapon == pair.Value)
                                {
                                    ownerVariant.currentWeapon = null;
                                }
                            }
                        }

                        if (weaponKeysToRemove != null)
                        {
                            foreach (int key in weaponKeysToRemove)
                            {
                                ownerVariant.weapons.Remove(key);
                            }
                        }

                        // The weapons rack is destroyed when it belongs to the variant losing the
                        // weapon.
                        if (MainUI.mainUI != null)
                        {
                            if (MainUI.mainUI.weaponsRack != null)
                            {
                                if (MainUI.mainUI.weaponsRack.owner.variant == this.ownerVariant)
                                {
                                    MainUI.mainUI.weaponsRack.Destroy();
                                }
                            }
                        }
                    }
                }

                // For a Variant owner, `SpecificItemSetup_OnAddToVariant` is given the variant
                // directly because `_owner` is not assigned yet. The lab rearrange is deferred
                // until after assignment so that it sees the item as owned.
                if (value != null)
                {
                    // VARIANT
                    if (value is Variant)
                    {
                        Variant vn = (value as Variant);

                        SpecificItemSetup_OnAddToVariant(vn);

                        if (mechLab != null)
                        {
                            if (mechLab.diagram != null)
                            {
                                if (mechLab.diagram.variant == vn)
                                {
                                    needsLabArrange1 = true;
                                }
                            }
                        }
                    }
                }
                else if (ownerVariant != null)
                {
                    // Reached only when detaching to null. Clearing an engine also detaches every
                    // engine heat sink and extra engine heat sink by setting their owner to null.
                    // They are gathered first because each detach removes the item from
                    // `ownerVariant.criticals` while that list would otherwise be enumerated.
                    switch (this.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.Gyro:
                            ownerVariant.gyro = null;
                            break;
                        case CriticalBlueprint.SpecificType.Engine:
                            ownerVariant.engine = null;

                            //engine heatsink removal
                            LinkedList<Critical> heatsinksToDetach = null;

                            foreach (Critical c in ownerVariant.criticals)
                            {
                                if (c.engineHeatsink || c.extraEngineHeatsink)
                                {
                                    if (heatsinksToDetach == null) heatsinksToDetach = new LinkedList<Critical>();
                                    heatsinksToDetach.AddLast(c);
                                }
                            }

                            if (heatsinksToDetach == null) break;
                            foreach (Critical c in heatsinksToDetach)
                            {
                                c.owner = null;
                            }
                            break;
                        case CriticalBlueprint.SpecificType.Actuator:
                            ownerVariant.RemoveActuatorFromLists(this);
                            break;
                    }

                    // Lab items for this critical are collected and then removed from the diagram.
                    // Each one's GameObject gets a `MechlabItemRemoval` component rather than
                    // being destroyed directly here.
                    if (mechLab != null)
                    {
                        if (mechLab.diagram != null)
                        {
                            if (mechLab.diagram.variant == ownerVariant)
                            {
                                LinkedList<MainUI.CriticalLabItem> removeObj = new LinkedList<MainUI.CriticalLabItem>();

                                foreach (MainUI.CriticalLabItem mg in mechLab.diagram.items)
                                {
                                    if (mg.critical == this)
                                    {
                                        removeObj.AddLast(mg);
                                    }
                                }

                                foreach (MainUI.CriticalLabItem mg in removeObj)
                                {
                                    mechLab.diagram.items.Remove(mg);
                                    mg.main.gameObject.AddComponent<MechlabItemRemoval>();
                                }
                            }
                        }
                    }
                }
            }

            // Assigned even when the owner is unchanged; from here on `ownerVariant` and
            // `ownerMech` reflect the new owner.
            _owner = value;

            if (ownerChanged)
            {
                if (ownerVariant != null)
                {

                    if (this.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
                    {
                        ownerVariant.AddActuatorToLists(this);
                    }


                    // Attaching an engine sets its rating to round(tonnage × 2), so a 50-ton
                    // variant gives 100. The rating setter itself may already rebuild heat sinks
                    // and the gyro weight, so those steps can run twice. The gyro is refreshed
                    // because its weight is looked up from the engine rate.
                    if (ownerVariant.engine == this)
                    {
                        ownerVariant.engine.engineRate = Mathf.RoundToInt(this.ownerVariant.tonnage * 2f);
                        Critical.EngineHeatsinks_Setup(this.ownerVariant);

                        if (ownerVariant.gyro != null)
                        {
                            ownerVariant.gyro.UpdateGyroWeight();
                        }
                    }

                    // Mounting has to follow the owner assignment, because `MountIfWeapon` needs
                    // `ownerMech` and `mechPart`.
                    MountIfWeapon();
                }

                // Every one of the eight body parts is rearranged, since a multi-part or
                // auto-fixed item can occupy any of them.
                if (needsLabArrange1)
                {
                    mechLab.diagram.ArrangeCriticals(MechPart.Head, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.TorsoC, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.TorsoL, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.TorsoR, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.ArmL, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.ArmR, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.LegL, this);
                    mechLab.diagram.ArrangeCriticals(MechPart.LegR, this);
                }
            }
        }
    }

    /// <summary>
    /// Adds this item to the variant's criticals only if it is not already there, so repeated calls
    /// do not duplicate it. Gyro, engine and MASC references are overwritten unconditionally; `Add`
    /// refuses a second item of those types before reaching here.
    /// </summary>
    public void SpecificItemSetup_OnAddToVariant(Variant v)
    {
        if (v != null)
        {
            if (!v.criticals.Contains(this))
            {
                v.criticals.AddLast(this);
            }


            if (blueprint != null)
            {
                switch (blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Gyro:
                        v.gyro = this;
                        break;
                    case CriticalBlueprint.SpecificType.Engine:
                        v.engine = this;
                        break;
                    case CriticalBlueprint.SpecificType.MASC:
                        v.masc = this;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Writes `_owner` without any bookkeeping. The variant's criticals, its engine/gyro/masc
    /// references, weapons and lab UI are left untouched.
    /// </summary>
    public object ownerForced
    {
        get
        {
            return _owner;
        }
        set
        {
            _owner = value;
        }
    }

    /// <summary>
    /// Mounts only weapon criticals that have a weapon definition and an owning mech, using the
    /// next free firepoint for `mechPart`. The new weapon's key is the dictionary's current count.
    /// With no free firepoint nothing is mounted, but the group default below still applies.
    /// </summary>
    public void MountIfWeapon()
    {
        if (this.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon)
        {
            if (blueprint.weaponDfn != null && ownerMech != null)
            {
                Firepoint fPoint = ownerMech.NextAvailFirepoint(this.mechPart);

                if (fPoint != null)
                {
                    // The rack is destroyed only when it belongs to this player-controlled mech.
                    ownerMech.weapons.Add(ownerMech.weapons.Count, Weapon.Mount(this, fPoint));

                    if (this.ownerMech.controlMode == Mech.ControlMode.Player)
                    {
                        if (MainUI.mainUI != null)
                        {
                            if (MainUI.mainUI.weaponsRack != null)
                            {
                                if (MainUI.mainUI.weaponsRack.owner == this.ownerMech)
                                {
                                    MainUI.mainUI.weaponsRack.Destroy();
                                }
                            }
                        }
                    }
                }
            }

            // Any weapon left without a group, mounted or not, joins Group1 so it has a fire
            // group.
            if (this.group == Group.None)
            {
                this.group = Group.Group1;
            }
        }
    }

    public MainUI.MechLab mechLab
    {
        get
        {
            if (MainUI.mainUI != null)
            {
                return MainUI.mainUI.mechLab;
            }
            return null;
        }
    }

    /// <summary>
    /// Null whenever the owner is missing or is not a Variant. Most derived values (`ownerMech`,
    /// `weight` for modular internals, the ammo scan) rely on this.
    /// </summary>
    public Variant ownerVariant
    {
        get
        {
            if (owner != null)
            {
                return owner is Variant ? owner as Variant : null;
            }
            return null;
        }
    }

    /// <summary>
    /// Comes from the variant's `mechUser`, so it is null for a variant that is not being used by a
    /// mech, for example in the mech lab.
    /// </summary>
    public Mech ownerMech
    {
        get
        {
            if (this.ownerVariant != null)
            {
                return ownerVariant.mechUser;
            }
            return null;
        }
    }

    /// <summary>
    /// Slots this item takes on one part. Engine-stored and extra engine heat sinks take none. A
    /// split modular item counts at most 1 per part, so a blueprint needing 3 there counts as 1,
    /// and 0 stays 0.
    /// </summary>
    public int CriticalsUsedOnPart(MechPart part)
    {
        int count = 0;

        if (!(engineStoredHeatsink || extraEngineHeatsink))
        {
            if (blueprint.isSplitModularCustomizable == false)
            {
                count = blueprint.CriticalsNeeded(part, this.ownerVariant);
            }
            else
            {
                count = Mathf.Min(1, blueprint.CriticalsNeeded(part, this.ownerVariant));
            }
        }

        return count;
    }

    /// <summary>
    /// Changing the blueprint refreshes the label, crit and ton texts of every lab item whose
    /// blueprint equals the new one, not only this item's. Engine heat sinks get an "Engine "
    /// prefix. `CriticalAllowed` relies on this when it switches engine heat sinks to a new type.
    /// </summary>
    public CriticalBlueprint blueprint
    {
        get
        {
            return _blueprint;
        }
        set
        {
            if (_blueprint != value)
            {
                _blueprint = value;

                if (MainUI.mainUI != null)
                {
                    MainUI.MechLab mechLab = MainUI.mainUI.mechLab;

                    if (mechLab != null)
                    {
                        if (mechLab.diagram != null)
                        {
                            // Iterates the diagram's own items and only edits their text, so the
                            // collection is not modified during the loop.
                            foreach (MainUI.CriticalLabItem mg in mechLab.diagram.items)
                            {
                                if (mg.blueprint == _blueprint)
                                {
                                    string adtn = "";

                                    if (mg.critical.engineHeatsink)
                                    {
                                        adtn = "Engine ";
                                    }

                                    mg.label.text = adtn + mg.blueprint.name;
                                    mg.crt.text = mg.crits.ToString();
                                    mg.ton.text = mg.weight.ToString();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the 1–6 position of a single group. None and any value that is not exactly one group
    /// fall to the default and give 0.
    /// </summary>
    public static int NumerizedGroup(Group group)
    {
        switch (group)
        {
            default:
                return 0;
            case Group.Group1:
                return 1;
            case Group.Group2:
                return 2;
            case Group.Group3:
                return 3;
            case Group.Group4:
                return 4;
            case Group.Group5:
                return 5;
            case Group.Group6:
                return 6;
        }
    }

    /// <summary>
    /// Walks a fixed cycle: Head, TorsoC, TorsoL, ArmL, LegL, TorsoR, ArmR, LegR, then back to
    /// Head. Eight steps return to the start. None, AutoFixed and combined values give None.
    /// </summary>
    public static MechPart AdjacentPart_Outward(MechPart fromPart)
    {

        //Will return the next immediate part from the 'from' part
        switch (fromPart)
        {
            case MechPart.Head: return MechPart.TorsoC;

            case MechPart.TorsoC: return MechPart.TorsoL;

            case MechPart.TorsoL: return MechPart.ArmL;
            case MechPart.ArmL: return MechPart.LegL;
            case MechPart.LegL: return MechPart.TorsoR;

            case MechPart.TorsoR: return MechPart.ArmR;
            case MechPart.ArmR: return MechPart.LegR;

            case MechPart.LegR: return MechPart.Head;
        }
        return MechPart.None;
    }

    private MechPart _mechPart;
    /// <summary>
    /// May hold several part bits plus AutoFixed for fixed-placement items. The setter only
    /// assigns; the equality check has no side effects.
    /// </summary>
    public MechPart mechPart
    {
        get
        {
            return _mechPart;
        }
        set
        {
            if (value != _mechPart)
            {
                _mechPart = value;
            }
        }
    }

    /// <summary>
    /// Tons for this item. Engine and gyro weights come from `customFloat2`, which the engine rate
    /// setter and `UpdateGyroWeight` fill from the engine table. TargetingComputer and MASC weigh
    /// one ton per slot needed. Everything else uses the blueprint's fixed weight.
    /// </summary>
    public float weight
    {
        get
        {
            switch (blueprint.specificType)
            {
                // Needs an owner variant. The value is rounded up to half tons via ceil(tonnage ×
                // `customFloat1` × 2) / 2. Example: 55 tons × 0.05 = 2.75; doubled it is 5.5, the
                // ceiling is 6, and halved the result is 3.
                case CriticalBlueprint.SpecificType.ModularInternal:
                    //Consider splits, only placed onto armor
                    return Mathf.CeilToInt(this.ownerVariant.tonnage * blueprint.customFloat1 * 2f) * 1f / 2f;
                //rounded up to half tons.

                case CriticalBlueprint.SpecificType.TargetingComputer:
                // The weight equals the slot count `CriticalsNeeded` reports for the current part
                // and variant.
                case CriticalBlueprint.SpecificType.MASC:
                    return blueprint.CriticalsNeeded(mechPart, ownerVariant);

                case CriticalBlueprint.SpecificType.Engine:
                    return customFloat2;

                case CriticalBlueprint.SpecificType.Gyro:
                    return customFloat2;

                default:
                    return blueprint.weight;
            }
        }
        // Only gyros accept a weight. Engine weight can only change through `engineRate`, and
        // other types ignore the assignment.
        set
        {
            switch (this.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Gyro:
                    customFloat2 = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Slot count shown for this item. Heat sinks installed in or tied to the engine report 0.
    /// Split modular items report `Mathf.Min(1, critsAny)`: 1 when `critsAny` is positive,
    /// otherwise `critsAny` itself.
    /// </summary>
    public int criticals
    {
        get
        {
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.HeatSink:
                    if (engineStoredHeatsink || extraEngineHeatsink)
                        return 0;
                    else
                        return blueprint.CriticalsNeeded(mechPart, ownerVariant);
                case CriticalBlueprint.SpecificType.ModularArmor:
                case CriticalBlueprint.SpecificType.ModularInternal:
                    //Always just one slot, to be split across variant's Critical space
                    if (blueprint.isSplitModularCustomizable)
                    {
                        return Mathf.Min(1, blueprint.critsAny);
                    }
                    else
                    {
                        return blueprint.CriticalsNeeded(mechPart, ownerVariant);
                    }

                default:
                    return blueprint.CriticalsNeeded(mechPart, ownerVariant);
            }
        }
    }

    /// <summary>
    /// Adjacency is symmetric. Center torso touches head, both side torsos and both legs; a side
    /// torso touches center torso and its own arm; head and legs touch only center torso; an arm
    /// touches only its side torso. Combined flag values only match by exact equality.
    /// </summary>
    public static bool SameOrAdjacentPart(MechPart thisPart, MechPart otherPart)
    {
        if (thisPart == otherPart) return true;

        switch (thisPart)
        {
            case MechPart.TorsoC:
                if (otherPart == MechPart.Head || otherPart == MechPart.TorsoL || otherPart == MechPart.TorsoR || otherPart == MechPart.LegL || otherPart == MechPart.LegR)
                {
                    return true;
                }
                break;

            case MechPart.Head:
            case MechPart.LegL:
            case MechPart.LegR:
                if (otherPart == MechPart.TorsoC)
                {
                    return true;
                }
                break;

            case MechPart.TorsoR:
                if (otherPart == MechPart.TorsoC || otherPart == MechPart.ArmR)
                {
                    return true;
                }
                break;

            case MechPart.TorsoL:
                if (otherPart == MechPart.TorsoC || otherPart == MechPart.ArmL)
                {
                    return true;
                }
                break;

            case MechPart.ArmL:
                if (otherPart == MechPart.TorsoL)
                {
                    return true;
                }
                break;

            case MechPart.ArmR:
                if (otherPart == MechPart.TorsoR)
                {
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Installs armor or internal structure across the variant. `risen` is the slot count for
    /// AutoFixed. Available space counts free slots plus slots already held by existing armor or
    /// internals of that kind, since `Add` replaces those. When space is short, nothing changes and
    /// null is returned. Other types return null.
    /// </summary>
    public static Critical ArmorInternalCriticalInstall(CriticalBlueprint bp, Variant ownerVariant)
    {
        if (bp != null)
        {
            switch (bp.specificType)
            {
                case CriticalBlueprint.SpecificType.ModularArmor:
                case CriticalBlueprint.SpecificType.ModularInternal:
                    Critical createdSCrit = null;

                    int risen = bp.CriticalsNeeded(MechPart.AutoFixed, ownerVariant);
                    int availSpace = ownerVariant.freeCriticalSpace;

                    if (bp.specificType == CriticalBlueprint.SpecificType.ModularInternal)
                    {
                        availSpace += ownerVariant.internalCriticalCount;
                    }
                    else
                    {
                        availSpace += ownerVariant.armorCriticalCount;
                    }

                    if (availSpace >= risen)
                    {
                        //Armor Tonnage is used for Armor allocation check

                        float buffs = ownerVariant.armorTons;

                        // Armor tonnage is saved and then zeroed before a new armor type goes in.
                        // It is written back only when a critical was actually created, and the
                        // lab warning is shown at that point.
                        if (bp.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                        {
                            //Reset to 0 on a new type of armor chosen over all survey
                            ownerVariant.armorTons = 0f;
                        }

                        // For split items, `risen` copies of the blueprint are queued and handed
                        // out by `CriticalDistribute` starting from center torso. Each call can
                        // place up to eight, one per part reached, so 14 copies take two passes.
                        // The first critical created in a pass's starting part is returned.
                        if (bp.isSplitModularCustomizable)
                        {
                            //Each modular can be placed on a different body pieces of this mech variant
                            //(Any mount, mostly for armor)
                            LinkedList<CriticalBlueprint> duplicates = new LinkedList<CriticalBlueprint>();
                            for (int i = 0; i < risen; i++)
                            {
                                duplicates.AddLast(bp);
                            }
                            if (duplicates.Count > 0)
                            {
                                int ov = 0;
                                while (duplicates.Count > 0)
                                {
                                    ov++;
                                    Critical createdInDistribution = Critical.CriticalDistribute(duplicates, ownerVariant, Critical.MechPart.TorsoC);
                                    if (createdSCrit == null)
                                    {
                                        if (createdInDistribution != null)
                                        {
                                            //Successful creation after distribution (Mapping one crit into one critspace)
                                            createdSCrit = createdInDistribution;
                                        }
                                    }

                                    // Passes that place nothing leave the queue unchanged. This
                                    // counter ends the loop after 100 passes with a logged error.
                                    if (ov > 100)
                                    {
                                        Debug.LogError("Stack overflow!");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the blueprint needs no slots (`risen` ≤ 0). A
                                // single critical goes into center torso with the space check off.
                                createdSCrit = Critical.Add(ownerVariant, bp, Critical.MechPart.TorsoC, false);
                            }
                        }
                        else
                        {
                            // Non-split items are placed as one fixed critical whose parts `Add`
                            // works out from the blueprint's per-part counts.
                            createdSCrit = Critical.Add(ownerVariant, bp, Critical.MechPart.AutoFixed);
                        }
                        //Armor bonus
                        if (bp.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                        {
                            if (createdSCrit != null)
                            {
                                ownerVariant.armorTons = buffs;

                                // `MainUI.mainUI` is dereferenced here directly. The message
                                // appears at most once while `armorChangeWarning` stays true, and
                                // only when the lab shows this variant with the armor filter
                                // selected.
                                if (MainUI.mainUI.mechLab != null && MainUI.mainUI.mechLab.diagram != null &&
                                    (!MainUI.mainUI.mechLab.armorChangeWarning) &&
                                    (MainUI.mainUI.mechLab.diagram.variant == ownerVariant) &&
                                    (MainUI.mainUI.mechLab.stockpileUI.filters == CriticalBlueprint.Filter.Armor))
                                {
                                    MainUI.mainUI.mechLab.armorChangeWarning = true;
                                    MessageBox.QuickMessageBox("Armor points have been reset\nafter type change.");
                                }
                            }
                        }
                    }
                    return createdSCrit;
            }
        }
        return null;
    }

    /// <summary>
    /// Passes the blueprint's `customFloat8` through; nothing per instance modifies it.
    /// </summary>
    public float turn_rate
    {
        get
        {
            return blueprint.customFloat8;
        }
    }

    /// <summary>
    /// Passes the blueprint's `customFloat12` through.
    /// </summary>
    public float ammoFireDelta
    {
        get
        {
            return blueprint.customFloat12;
        }
    }

    private int _ammoRounds;
    /// <summary>
    /// For ammo criticals, the first read loads `customInt4` from the blueprint and marks it
    /// fetched. The setter does not set that mark, so a value assigned before the first read is
    /// replaced on that read. Non-ammo items keep whatever was assigned, 0 by default.
    /// </summary>
    public int ammoRounds
    {
        get
        {
            if (!_ammoFetched)
            {
                if (this.blueprint.criticalType == CriticalBlueprint.CriticalType.Ammo)
                {
                    this._ammoRounds = blueprint.customInt4;
                    _ammoFetched = true;
                }
            }
            return _ammoRounds;
        }
        set
        {
            _ammoRounds = value;
        }
    }

    private List<Critical> _ammoBins;
    public List<Critical> ammoBins
    {
        get
        {
            return _ammoBins;
        }
    }

    /// <summary>
    /// Clears the cached bin list and current bin so the next `usingAmmo` read scans the variant
    /// again. `_unlimitedAmmo` is not reset.
    /// </summary>
    public void RefetchAmmo()
    {
        _ammoBins = null;
        _ammoAlreadyFetched = false;
        _usingAmmo = null;
    }

    /// <summary>
    /// `_ammoFetched` guards the one-time load of `ammoRounds`. `_ammoAlreadyFetched` records that
    /// a `usingAmmo` read finished with no current bin, which stops further scans. `_unlimitedAmmo`
    /// is set once, by that read, for weapons that list no ammo types.
    /// </summary>
    private bool _ammoFetched;
    private bool _unlimitedAmmo;
    private bool _ammoAlreadyFetched;
    public bool unlimitedAmmo
    {
        get
        {
            return _unlimitedAmmo;
        }
    }

    /// <summary>
    /// Sums rounds over the cached bins, skipping broken ones. Example: bins of 10 and 5 with the
    /// second destroyed give 10. Before any scan, or after `RefetchAmmo`, it returns 0.
    /// </summary>
    public int totalAmmo
    {
        get
        {
            if (_ammoBins != null)
            {
                int result = 0;

                foreach (Critical c in _ammoBins)
                {
                    if (c.functional)
                        result = result + c.ammoRounds;
                }

                return result;
            }

            return 0;
        }
    }

    private Critical _usingAmmo;
    /// <summary>
    /// Keeps a current ammo bin. Broken or empty current bins are dropped from the list. When there
    /// is no current bin and no scan has yet come up empty, the variant is rescanned: every other
    /// functional critical with rounds left is listed, grouped in `ammoTypesUsed` order, and the
    /// first becomes current. Needs an owner variant for the scan.
    /// </summary>
    public Critical usingAmmo
    {
        get
        {
            //get rid of ammo bins holding something non-functional
            if (_usingAmmo != null && !_usingAmmo.functional)
            {
                _ammoBins.Remove(_usingAmmo);
                _usingAmmo = null;
            }

            // An empty bin is removed from the list only at the moment it is current. The next
            // read then picks the new first entry, or rescans while `_ammoAlreadyFetched` is still
            // false.
            if (_usingAmmo != null && _usingAmmo.ammoRounds <= 0)
            {
                _ammoBins.Remove(_usingAmmo);
                _usingAmmo = null;
            }

            // Weapons that cannot use ammo, or that list no ammo types, never hold a current bin.
            if (blueprint.canSometimesUseAmmo)
            {
                if (blueprint.ammoTypesUsed != null)
                {
                    if (_usingAmmo == null)
                    {
                        if (!_ammoAlreadyFetched)
                        {
                            // Each scan replaces the list with a fresh one, so bins that ran out
                            // or broke are not carried over.
                            _ammoBins = new List<Critical>();

                            foreach (CriticalBlueprint cb in blueprint.ammoTypesUsed)
                            {
                                foreach (Critical c in ownerVariant.criticals)
                                {
                                    if (c != this)
                                    {
                                        if (c.functional)
                                        {
                                            if (c.blueprint == cb)
                                            {
                                                if (c.ammoRounds > 0)
                                                {
                                                    _ammoBins.Add(c);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        if (_ammoBins.Count > 0)
                        {
                            _usingAmmo = _ammoBins[0];
                        }
                    }
                }
                else
                {
                    if (_usingAmmo != null) _usingAmmo = null;
                }
            }
            else
            {
                if (_usingAmmo != null) _usingAmmo = null;
            }



            //if no ammo bin exists, this weapon is unlimited
            if (_usingAmmo == null && !_ammoAlreadyFetched)
            {
                // Set only when a read ends with no bin. From then on the list is reused and not
                // rebuilt until `RefetchAmmo`. Weapons with no ammo types are marked unlimited; an
                // ammo weapon whose bins are exhausted returns null but is not unlimited.
                _ammoAlreadyFetched = true;

                if (blueprint.ammoTypesUsed == null)
                {
                    if (!_unlimitedAmmo)
                        _unlimitedAmmo = true;
                }
            }

            return _usingAmmo;
        }
    }

    /// <summary>
    /// Switches to the next bin, moving forward and wrapping, that holds a different ammo
    /// blueprint. Example: bins [A1, A2, B1] with A1 current skip A2 and pick B1; the next call
    /// wraps to A1. When every bin holds the same blueprint, the search returns to the current bin
    /// and nothing changes.
    /// </summary>
    public void NextAmmo()
    {
        if (this.usingAmmo != null)
        {
            CriticalBlueprint sbp = usingAmmo.blueprint;
            Critical checker = null;

            // With one bin or none there is nothing to switch to.
            if (ammoBins.Count > 1)
            {
                int iL = ammoBins.IndexOf(usingAmmo);

                // Each step reads the `usingAmmo` getter again, which can itself prune a broken or
                // empty current bin from the list.
                while (true)
                {
                    if ((ammoBins.Count - 1) != iL)
                    {
                        checker = ammoBins[iL + 1];
                    }
                    else
                    {
                        checker = ammoBins[0];
                    }

                    if (checker == usingAmmo)
                    {
                        break;
                    }

                    if (checker.blueprint != sbp)
                    {
                        _usingAmmo = checker;
                        break;
                    }

                    iL = ammoBins.IndexOf(checker);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the table row for the engine's rate and takes the column for this gyro's family.
    /// With no row, or a family outside the four, the weight stays as it was. The mech's speed is
    /// refreshed even for non-gyro items.
    /// </summary>
    public void UpdateGyroWeight()
    {
        if (this.ownerVariant != null)
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.Gyro && ownerVariant.engine != null)
            {
                // Needs an engine on the variant, because the gyro weight follows engine rate
                // rather than tonnage.
                EnginesReader.Row row = Main.engines.Find_Rate(this.ownerVariant.engine.engineRate);
                if (row != null)
                {
                    switch (blueprint.gyroFamily)
                    {
                        case CriticalBlueprint.GyroFamily.Std:
                            {
                                this.weight = row.Gyro;
                                break;
                            }
                        case CriticalBlueprint.GyroFamily.Comp:
                            {
                                this.weight = row.CompactGyro;
                                break;
                            }
                        case CriticalBlueprint.GyroFamily.XL:
                            {
                                this.weight = row.XLGyro;
                                break;
                            }
                        case CriticalBlueprint.GyroFamily.HDuty:
                            {
                                this.weight = row.HDGyro;
                                break;
                            }
                    }
                }
            }

            // Speed is recomputed only when the variant is used by a mech.
            if (ownerVariant.mechUser != null)
            {
                ownerVariant.mechUser.UpdateEngineSpeed();
            }
        }
    }

    /// <summary>
    /// Fire group for weapons. It is copied by the `CriticalMini` conversion, and `MountIfWeapon`
    /// gives weapons without one Group1.
    /// </summary>
    public Group group;

    /// <summary>
    /// Engine rating stored in `customInt1`; non-engines read 0 and ignore writes. A new rate that
    /// has a table row sets the engine weight from the column for this engine's family and then
    /// runs the follow-up steps. A rate without a row is stored, but weight and follow-ups are
    /// untouched.
    /// </summary>
    public int engineRate
    {
        get
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
            {
                return customInt1;
            }
            return 0;
        }
        set
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
            {
                bool set = false;

                // Reassigning the same rate skips the table lookup and follow-ups, so nothing but
                // the store happens.
                if (value != customInt1)
                {
                    EnginesReader.Row r = Main.engines.Find_Rate(value);

                    if (r != null)
                    {
                        switch (blueprint.engineFamily)
                        {
                            case CriticalBlueprint.EngineFamily.Std:
                                {
                                    customFloat2 = r.Std;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.XL:
                                {
                                    customFloat2 = r.XL;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.Cell:
                                {
                                    customFloat2 = r.Cell;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.Light:
                                {
                                    customFloat2 = r.Light;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.Comp:
                                {
                                    customFloat2 = r.Compact;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.ICE:
                                {
                                    customFloat2 = r.ICE;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.Fis:
                                {
                                    customFloat2 = r.Fission;
                                    set = true;
                                    break;
                                }
                            case CriticalBlueprint.EngineFamily.XXL:
                                {
                                    customFloat2 = r.XXL;
                                    set = true;
                                    break;
                                }
                        }
                    }
                }

                // The rate is stored even when no table row or family matched, so `engineRate` and
                // the weight can then disagree.
                customInt1 = value;

                // Follow-ups run only with an owner variant. The gyro weight is refreshed, engine
                // heat sinks are rebuilt, and jump jets beyond `maxAllowedJumpJets` are detached.
                if (set)
                {
                    if (ownerVariant != null)
                    {
                        if (ownerVariant.gyro != null)
                        {
                            ownerVariant.gyro.UpdateGyroWeight();
                        }

                        EngineHeatsinks_Setup(ownerVariant);

                        List<Critical> std = null;
                        List<Critical> rmv = null;

                        // Jump jets are counted in list order and the first `max` are kept.
                        // Example: `max` 4 with 6 jets detaches the 5th and 6th.
                        int k = 0, max = ownerVariant.maxAllowedJumpJets;

                        foreach (Critical c in ownerVariant.criticals)
                        {
                            if (c.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet)
                            {
                                k++;

                                if (k <= max)
                                {
                                    if (std == null) std = new List<Critical>();
                                    std.Add(c);
                                }
                                else
                                {
                                    if (rmv == null) rmv = new List<Critical>();
                                    rmv.Add(c);
                                }
                            }
                        }

                        // Detaching edits `ownerVariant.criticals`, so it runs after the scan. The
                        // notice uses the variant name without extension and shows only when the
                        // lab displays this variant.
                        if (rmv != null)
                        {
                            foreach (Critical rk in rmv)
                                rk.owner = null;

                            if (mechLab != null)
                                if (mechLab.diagram != null)
                                    if (mechLab.diagram.variant == ownerVariant)
                                        MessageBox.QuickMessageBox("Some jumpjets were removed from " + Path.GetFileNameWithoutExtension(ownerVariant.name));
                        }
                    }
                }
            }
        }
    }

    private CriticalBlueprint _blueprint;

    /// <summary>
    /// Marks a heat sink as belonging to the engine via `customFlag1`. Non-heat-sink items read
    /// false and ignore writes. Clearing it also clears `engineStoredHeatsink`, so a sink is never
    /// stored in the engine without being an engine sink.
    /// </summary>
    public bool engineHeatsink
    {
        //For engine, storeToCTorso = false ~ will be installed on relevant chassis' slots for heatsink (Installed in engine)
        //true ~ will be stored on CT as part of criticals.
        get
        {
            return (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink && customFlag1);
        }
        // Setting true only sets the flag. `EngineHeatsinks_SetupInternal` follows it with
        // `engineStoredHeatsink` to decide between stored and foul.
        set
        {
            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
            {
                if (value == false)
                {
                    engineStoredHeatsink = false;
                }

                customFlag1 = value;
            }
        }
    }

    /// <summary>
    /// Heat sink stored inside the engine, held in `customFlag2`. Stored sinks take no slots, per
    /// `criticals` and `CriticalsUsedOnPart`.
    /// </summary>
    public bool engineStoredHeatsink
    {
        //For engine, storeToCTorso = false ~ will be installed on relevant chassis' slots for heatsink (Installed in engine)
        //true ~ will be stored on CT as part of criticals.
        get
        {
            return (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink && customFlag2);
        }
        set
        {
            // Storing forces `customFlag1` true and moves the sink to center torso. If the lab
            // shows this variant, its lab items are removed and center torso is rearranged. A sink
            // already in center torso only gets the flags.
            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
            {
                if (value == true)
                {
                    customFlag1 = true;
                    if (mechPart != MechPart.TorsoC)
                    {
                        this.mechPart = MechPart.TorsoC;

                        if (MainUI.mainUI != null)
                        {
                            if (mechLab != null)
                            {
                                if (mechLab.diagram != null)
                                {
                                    if (mechLab.diagram.variant == this.ownerVariant && this.ownerVariant != null)
                                    {
                                        LinkedList<MainUI.CriticalLabItem> remobj = null;

                                        foreach (MainUI.CriticalLabItem cli in mechLab.diagram.items)
                                        {
                                            if (cli.critical == this)
                                            {
                                                if (remobj == null) remobj = new LinkedList<MainUI.CriticalLabItem>();
                                                remobj.AddLast(cli);
                                            }
                                        }

                                        if (remobj != null)
                                        {
                                            foreach (MainUI.CriticalLabItem cli in remobj)
                                            {
                                                mechLab.diagram.items.Remove(cli);
                                                cli.main.gameObject.AddComponent<MechlabItemRemoval>();
                                            }
                                        }

                                        mechLab.diagram.ArrangeCriticals(this.mechPart, this);
                                    }
                                }
                            }
                        }
                    }
                }

                customFlag2 = value;
            }
        }
    }

    /// <summary>
    /// True for an engine sink that is not stored in the engine. `EngineHeatsinks_SetupInternal`
    /// produces these when the rating allows fewer sinks than the engine comes with; unlike stored
    /// ones, they use slots.
    /// </summary>
    public bool foulEngineHeatSink
    {
        get
        {
            return (engineHeatsink && !engineStoredHeatsink);
        }
    }

    /// <summary>
    /// The getter clears `customFlag3` on engine heat sinks, so both never read true together. The
    /// setter is ignored for engine heat sinks. Extras take no slots and are detached whenever the
    /// engine heat sinks are rebuilt.
    /// </summary>
    public bool extraEngineHeatsink
    {
        //customFlag3 = true ~ extra heatsink tied to the engine; never set on an engine heatsink
        get
        {
            if (engineHeatsink)
            {
                if (customFlag3 == true)
                {
                    customFlag3 = false;
                }
            }

            return customFlag3;
        }
        set
        {
            if (engineHeatsink == false)
            {
                if (value != customFlag3)
                {
                    customFlag3 = value;
                }
            }
        }
    }

    /// <summary>
    /// In both branches the result reduces to floor(rate / 25), because `comesWithEngine` cancels
    /// out. Example: rate 300 gives 12 and rate 200 gives 8, whatever `comesWithEngine` is.
    /// </summary>
    public static int EngineHeatsinksMax(int rate, int comesWithEngine = 10)
    {
        //+1 heatsink for every 25 rate extra above 250
        //-1 heatsink for every 25 rate lower below 250 rate. 

        int l = 0;

        if (rate < 250)
        {
            l = -(comesWithEngine - Mathf.FloorToInt(rate / 25f));
        }
        else
        {
            l = Mathf.FloorToInt(rate / 25f) - comesWithEngine;
        }

        return comesWithEngine + l;
    }

    /// <summary>
    /// Rebuilds engine heat sinks for the variant's engine; without an engine nothing happens.
    /// Extras are detached first. Existing engine sinks are then reused, oldest first, before new
    /// ones are created in center torso without a space check. Sinks beyond those needed keep their
    /// flags as they are.
    /// </summary>
    public static void EngineHeatsinks_SetupInternal(Variant v)
    {
        if (v != null)
        {
            if (v.engine != null)
            {
                // The extra flag is cleared before detaching, and the items are gathered first
                // because detaching edits `v.criticals`.
                LinkedList<Critical> extraHeatsinks = null;
                foreach (Critical c in v.criticals)
                {
                    if (c.extraEngineHeatsink)
                    {
                        if (extraHeatsinks == null) extraHeatsinks = new LinkedList<Critical>();
                        extraHeatsinks.AddLast(c);
                        c.extraEngineHeatsink = false;
                    }

                }
                if (extraHeatsinks != null)
                {
                    foreach (Critical c in extraHeatsinks)
                    {
                        c.owner = null;
                    }
                }

                //Act on the desired amount of engine heat sinks
                LinkedList<Critical> crit_EngineHSinks = null;

                foreach (Critical c in v.criticals)
                {
                    if (c.engineHeatsink)
                    {
                        if (crit_EngineHSinks == null)
                            crit_EngineHSinks = new LinkedList<Critical>();
                        crit_EngineHSinks.AddLast(c);
                    }
                }

                // Example: an engine built with 10 sinks at rate 200 gets a maximum of 8, so 2
                // become foul (in slots) and 8 are stored. At rate 300 the maximum of 12 is not
                // below 10, so all 10 are stored.
                int engineHSinks_built = v.engine.blueprint.engineHeatsinkCount;
                int engineHSinkMax = EngineHeatsinksMax(v.engine.engineRate, engineHSinks_built);
                //Mention that HSinks Max is acutally just an integer. It goes negatively if below this count, there are problems surfacing.

                CriticalBlueprint currentHSinkType = CurrentHeatsinkType(v);

                // With no heat sink in the variant, the type comes from the vault: one ID for a
                // listed set of chassis and another for every other chassis.
                if (currentHSinkType == null)
                {
                    switch (v.chassis)
                    {
                        case Mech.Chassis.Madcat:
                        case Mech.Chassis.Puma:
                        case Mech.Chassis.Shadowcat:
                        case Mech.Chassis.Supernova:
                        case Mech.Chassis.Thor:
                        case Mech.Chassis.Vulture:
                            currentHSinkType = Main.vault.GetFromID(502);
                            break;
                        default:
                            currentHSinkType = Main.vault.GetFromID(500);
                            break;
                    }
                }

                // If the vault has no blueprint for that ID, no engine sinks are set up.
                if (currentHSinkType != null)
                {
                    int created = engineHSinks_built;

                    // `created` drops to the maximum only when the maximum is below the engine's
                    // built-in count. The difference is made foul first, then `created` sinks are
                    // stored.
                    if (engineHSinkMax < engineHSinks_built)
                    {
                        created = Mathf.Abs(engineHSinkMax);

                        for (int i = 0; i < engineHSinks_built - created; i++)
                        {
                            Critical addHeat = null;

                            if (crit_EngineHSinks != null)
                            {
                                if (crit_EngineHSinks.Count > 0)
                                {
                                    //Grab from existing in bag
                                    addHeat = crit_EngineHSinks.First.Value;
                                }
                                if (addHeat != null)
                                {
                                    crit_EngineHSinks.Remove(addHeat);
                                }
                            }

                            if (addHeat == null)
                            {
                                addHeat = Critical.Add(v, currentHSinkType, Critical.MechPart.TorsoC, false);
                            }

                            addHeat.engineHeatsink = true;
                            addHeat.engineStoredHeatsink = false;
                        }
                    }

                    // Stored sinks come after the foul ones, so foul sinks take the oldest
                    // existing engine sinks from the bag.
                    for (int i = 0; i < created; i++)
                    {
                        Critical addHeat = null;

                        if (crit_EngineHSinks != null)
                        {
                            if (crit_EngineHSinks.Count > 0)
                            {
                                //Grab from existing in bag
                                addHeat = crit_EngineHSinks.First.Value;
                            }
                            if (addHeat != null)
                            {
                                crit_EngineHSinks.Remove(addHeat);
                            }
                        }

                        if (addHeat == null)
                        {
                            addHeat = Critical.Add(v, currentHSinkType, Critical.MechPart.TorsoC, false);
                        }

                        addHeat.engineStoredHeatsink = true;
                    }
                }
            }
        }
    }

    public static void EngineHeatsinks_Setup(Variant m)
    {
        if (m != null)
        {
            EngineHeatsinks_SetupInternal(m);
        }
    }

    /// <summary>
    /// Returns the blueprint of the first heat sink in list order, or null when there is none.
    /// `CriticalAllowed` keeps a variant to a single heat sink type, so the first is
    /// representative.
    /// </summary>
    public static CriticalBlueprint CurrentHeatsinkType(Variant m)
    {
        CriticalBlueprint bp = null;

        if (m != null)
        {
            foreach (Critical c in m.criticals)
            {
                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                {
                    bp = c.blueprint;
                    break;
                }
            }
        }

        return bp;
    }

    /// <summary>
    /// Checks whether a blueprint may join the variant, and returns false for a null variant. For
    /// heat sinks it can also change the variant: when every heat sink is an engine heat sink, all
    /// of them are switched to the requested blueprint before the check passes.
    /// </summary>
    public static bool CriticalAllowed(Variant m, CriticalBlueprint bp, MechPart part = MechPart.None)
    {
        bool allowOK = true;

        if (m != null)
        {
            switch (bp.specificType)
            {
                // Only one gyro per variant.
                case CriticalBlueprint.SpecificType.Gyro:
                    if (m != null)
                    {
                        if (m.gyro != null)
                        {
                            allowOK = false;
                        }
                    }
                    break;
                // Refuses the same actuator blueprint twice on a part. `mechPart` must equal
                // `part` exactly, so a stored value with extra bits does not count as the same
                // part.
                case CriticalBlueprint.SpecificType.Actuator:
                    {
                        bool alreadyInstalled = false;
                        foreach (Critical c in m.criticals)
                        {
                            if (c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
                            {
                                if (c.mechPart == part)
                                {
                                    if (c.blueprint == bp)
                                    {
                                        alreadyInstalled = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (alreadyInstalled) allowOK = false;
                        break;
                    }
                // With no heat sinks present, any type is allowed.
                case CriticalBlueprint.SpecificType.HeatSink:
                    {
                        CriticalBlueprint currentHSinkType = CurrentHeatsinkType(m);

                        if (currentHSinkType != null)
                        {
                            bool beginExchange = false;

                            bool allEngineHeatsinks = true;

                            LinkedList<Critical> engineHeatsinks = null;

                            foreach (Critical c in m.criticals)
                            {
                                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                                {
                                    if (!c.engineHeatsink)
                                    {
                                        allEngineHeatsinks = false;
                                    }
                                    else
                                    {
                                        if (engineHeatsinks == null) engineHeatsinks = new LinkedList<Critical>();
                                        engineHeatsinks.AddLast(c);
                                    }
                                }
                            }

                            // Example: a variant with 10 engine sinks of type A asked for type B
                            // switches all 10 to B and allows it. If any sink is not an engine
                            // sink, asking for a type other than the current one is refused.
                            if (allEngineHeatsinks && engineHeatsinks != null)
                            {
                                foreach (Critical c in engineHeatsinks)
                                {
                                    //1) if building is same, don't remove exising heatsinks
                                    //2) if building changes to blueprint, remove all engineheatsink criticals, readopt sinks as HSinks.
                                    //(This is for Fusion increment-decrement parity)
                                    c.blueprint = bp;
                                    if (!beginExchange)
                                    {
                                        beginExchange = true;
                                    }
                                }
                                beginExchange = true;
                            }

                            if (bp != currentHSinkType)
                            {
                                if (!beginExchange)
                                {
                                    allowOK = false;
                                }
                            }
                        }
                        break;
                    }

            }
        }
        else
        {
            allowOK = false;
        }

        return allowOK;
    }

    /// <summary>
    /// Recursively places queued copies of the first blueprint. One copy is tried at `startPart`;
    /// while copies remain, the spread continues from center torso to head, the side torsos and the
    /// legs, and from each side torso to its arm. A failed part still passes the rest on. Only the
    /// critical created at `startPart` itself is returned.
    /// </summary>
    public static Critical CriticalDistribute(LinkedList<CriticalBlueprint> criticalBundle, Variant v, MechPart startPart)
    {
        Critical initial = null;

        if (criticalBundle != null)
        {
            if (v != null)
            {
                if (criticalBundle.Count > 0)
                {
                    CriticalBlueprint bundleCore = criticalBundle.First.Value;
                    // The copy is removed from the queue only when `Add` succeeds, so a full part
                    // leaves it for the next part.
                    Critical ret = Critical.Add(v, bundleCore, startPart);
                    if (ret != null)
                    {
                        initial = ret;
                        criticalBundle.RemoveFirst();
                    }

                    // Parts other than the three torso sections end the recursion, so each
                    // top-level call from center torso reaches at most eight parts.
                    if (criticalBundle.Count > 0)
                    {
                        switch (startPart)
                        {
                            //if 1) equipment failed to attach to preset part or 2) equipment has multi-parts in one bundle:
                            case MechPart.TorsoC:
                                CriticalDistribute(criticalBundle, v, MechPart.Head);
                                CriticalDistribute(criticalBundle, v, MechPart.TorsoL);
                                CriticalDistribute(criticalBundle, v, MechPart.TorsoR);
                                CriticalDistribute(criticalBundle, v, MechPart.LegL);
                                CriticalDistribute(criticalBundle, v, MechPart.LegR);
                                break;
                            case MechPart.TorsoL:
                                CriticalDistribute(criticalBundle, v, MechPart.ArmL);
                                break;
                            case MechPart.TorsoR:
                                CriticalDistribute(criticalBundle, v, MechPart.ArmR);
                                break;
                        }
                    }
                }
            }
        }

        return initial;
    }

    /// <summary>
    /// Builds a 0-based index of stockpile entries of five types, one of which is ballistic ammo,
    /// and picks one with `Random.Range` (upper bound exclusive). It is added without a space
    /// check. With no matching entry, looking up key 0 throws.
    /// </summary>
    public static void QuickRandomWeapon(Variant v, MechPart part)
    {
        if (v != null)
        {
            Dictionary<int, KeyValuePair<int, CriticalBlueprint>> ls = new Dictionary<int, KeyValuePair<int, CriticalBlueprint>>();
            int i = 0;

            KeyValuePair<int, CriticalBlueprint> kv;

            foreach (KeyValuePair<int, CriticalBlueprint> kvn in Main.vault.stockpile)
            {
                switch (kvn.Value.specificType)
                {
                    case CriticalBlueprint.SpecificType.ParticleCannon:
                    case CriticalBlueprint.SpecificType.BallisticAmmo:
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                    case CriticalBlueprint.SpecificType.BulletCannon:
                    case CriticalBlueprint.SpecificType.GaussCannon:
                        ls.Add(i, kvn);
                        i++;
                        break;

                    default:
                        break;
                }
            }

            // The integer overload of `Random.Range` excludes its upper bound, so `i` is always a
            // valid key when the list is non-empty.
            i = UnityEngine.Random.Range(0, ls.Count);

            kv = ls[i];

            Add(v, Main.vault.stockpile[kv.Key], part, false);
            // Ammo-using picks also get three bins of their first listed ammo type in the same
            // part, without a space check.
            if (kv.Value.canSometimesUseAmmo)
            {
                if (kv.Value.ammoTypesUsed != null)
                {
                    if (kv.Value.ammoTypesUsed.Count > 0)
                    {
                        Add(v, kv.Value.ammoTypesUsed.First.Value, part, false);
                        Add(v, kv.Value.ammoTypesUsed.First.Value, part, false);
                        Add(v, kv.Value.ammoTypesUsed.First.Value, part, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates and attaches a critical, or returns null. Checks run in order: single-instance
    /// types, per-part types, heat sink space rules, modular replacement and caps, then slot space
    /// and `CriticalAllowed`. On success `blueprint` and `mechPart` are set before `owner`, because
    /// the owner setter reads both.
    /// </summary>
    public static Critical Add(Variant v, CriticalBlueprint bp, MechPart part = MechPart.AutoFixed, bool spaceCheck = true)
    {
        Critical returnCrit = null;

        if (v != null)
        {
            if (bp != null)
            {
                // Fixed and semi-fixed items ignore the requested part; their parts come from the
                // blueprint's per-part counts later.
                switch (bp.placementType)
                {
                    case CriticalBlueprint.PlacementType.SemiFixed:
                    case CriticalBlueprint.PlacementType.Fixed:
                        part = MechPart.AutoFixed;
                        break;
                }

                // One per variant for these types; any existing item of the same type blocks the
                // add.
                switch (bp.specificType)
                {
                    //Loc restricted, single criticals.
                    case CriticalBlueprint.SpecificType.Engine:
                    case CriticalBlueprint.SpecificType.Gyro:
                    case CriticalBlueprint.SpecificType.Cockpit:
                    case CriticalBlueprint.SpecificType.LifeSupport:
                    case CriticalBlueprint.SpecificType.Sensor:
                    case CriticalBlueprint.SpecificType.TargetingComputer:
                    case CriticalBlueprint.SpecificType.BAP:
                    case CriticalBlueprint.SpecificType.ECM:
                    case CriticalBlueprint.SpecificType.C3Master:
                    case CriticalBlueprint.SpecificType.C3Slave:
                    case CriticalBlueprint.SpecificType.MASC:
                        {
                            foreach (Critical c in v.criticals)
                            {
                                if (c.blueprint.specificType == bp.specificType)
                                {
                                    return null;
                                }
                            }
                            break;
                        }
                    // One per part: an existing item of the same type whose `mechPart` equals the
                    // requested part blocks the add.
                    case CriticalBlueprint.SpecificType.ArtemisFCS:
                    case CriticalBlueprint.SpecificType.CASE:
                        {
                            //same, but multiple is able to be assigned amongst limbs
                            foreach (Critical c in v.criticals)
                            {
                                if (c.mechPart == part)
                                {
                                    if (c.blueprint.specificType == bp.specificType)
                                    {
                                        return null;
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }

                // Type-specific adjustments that can disable the space check, replace existing
                // items or refuse the add.
                switch (bp.specificType)
                {
                    case CriticalBlueprint.SpecificType.HeatSink:
                        {
                            //Import: engine heatsinks can be lost as you foul up the mech's engine rating

                            switch (part)
                            {
                                case MechPart.TorsoC:
                                case MechPart.TorsoR:
                                case MechPart.TorsoL:
                                    // A free-placement heat sink in a torso section skips the slot
                                    // check while the variant still has extra engine heat sink
                                    // space.
                                    if (bp.placementType == CriticalBlueprint.PlacementType.Free && v.extraEngineHeatSinkSpaceAvailable > 0)
                                    {
                                        spaceCheck = false;
                                    }
                                    break;
                            }
                            break;
                        }
                    // Items of the same type but a different blueprint are detached so the new one
                    // replaces them. Without replacements, a split blueprint already present
                    // `critsAny` times or more is refused.
                    case CriticalBlueprint.SpecificType.ModularArmor:
                    case CriticalBlueprint.SpecificType.ModularInternal:
                        {
                            LinkedList<Critical> shouldReplaceCrits = null;

                            int existing = 0;

                            foreach (Critical c in v.criticals)
                            {
                                if (c.blueprint.specificType == bp.specificType)
                                {
                                    if (c.blueprint == bp)
                                    {
                                        if (bp.isSplitModularCustomizable)
                                        {
                                            existing = existing + 1;
                                        }
                                    }
                                    else
                                    {
                                        if (shouldReplaceCrits == null) shouldReplaceCrits = new LinkedList<Critical>();
                                        shouldReplaceCrits.AddLast(c);
                                    }
                                }
                            }

                            // When anything was replaced, the count cap is not checked.
                            if (shouldReplaceCrits != null)
                            {
                                foreach (Critical c in shouldReplaceCrits)
                                {
                                    c.owner = null;
                                }
                            }
                            else
                            {
                                if (existing != 0)
                                {
                                    if (existing >= bp.critsAny)
                                    {
                                        return null;
                                    }
                                }
                            }

                            break;
                        }
                }


                //If bp is addressable with the specific part, otherwise its fixed to whatever will make it fit.
                switch (bp.placementType)
                {
                    // Free items need a concrete part; AutoFixed gives no critical.
                    case CriticalBlueprint.PlacementType.Free:
                        if (part != MechPart.AutoFixed)
                        {
                            //Single crit section.
                            int risen = Mathf.Min(10, bp.CriticalsNeeded(part, v));
                            // The slot need is capped at 10, and split items need at most one.
                            // When the check is off, `availSpace` stays 12 and is not compared.
                            if (bp.isSplitModularCustomizable)
                            {
                                risen = Mathf.Min(1, bp.critsAny);
                            }
                            int availSpace = 12;
                            if (spaceCheck)
                            {
                                availSpace = AvailableCriticalSpaceOnPart(v, part);
                            }
                            if (spaceCheck == false || (risen <= availSpace))
                            {
                                bool AllowCrit = true;

                                if (AllowCrit)
                                {
                                    // Weapons are never placed in either leg.
                                    if (bp.criticalType == CriticalBlueprint.CriticalType.Weapon)
                                    {
                                        if ((part & MechPart.LegL) != 0)
                                        {
                                            AllowCrit = false;
                                        }
                                        else if ((part & MechPart.LegR) != 0)
                                        {
                                            AllowCrit = false;
                                        }
                                    }
                                }

                                // Object initialization order matters: the owner setter mounts
                                // weapons by `mechPart` and registers engine, gyro and MASC.
                                if (CriticalAllowed(v, bp, part) && AllowCrit)
                                {
                                    returnCrit = new Critical();
                                    returnCrit.blueprint = bp;
                                    returnCrit.mechPart = part;
                                    returnCrit.owner = v;
                                }
                            }
                        }
                        break;

                    // Checks each part the blueprint needs slots in, in the order CT, LT, RT, LA,
                    // RA, head, LL, RL. The first part without room stops the chain. Passing parts
                    // are ORed into `opt`, which already carries AutoFixed. Example: 6 CT slots
                    // and 3 LT slots give AutoFixed|TorsoC|TorsoL.
                    case CriticalBlueprint.PlacementType.SemiFixed:
                    case CriticalBlueprint.PlacementType.Fixed:
                        {
                            //size restricted, multi, Critical off parts or engine stuffs
                            //Default, TorsoCenter, TorsoLeft, TorsoRight, Arm Left, Arm Right
                            bool passed = true;
                            MechPart opt = part;
                            //Check for part selection
                            if (bp.critsCT > 0)
                            {
                                // This first check sets `passed` directly; every later one runs
                                // only while everything before it has passed.
                                passed = Critical.CanStoreCriticals(v, bp, MechPart.TorsoC);
                                if (passed)
                                {
                                    opt = opt | MechPart.TorsoC;
                                }
                            }
                            if (bp.critsLT > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.TorsoL);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.TorsoL;
                                    }
                                }
                            }
                            if (bp.critsRT > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.TorsoR);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.TorsoR;
                                    }
                                }
                            }
                            if (bp.critsLA > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.ArmL);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.ArmL;
                                    }
                                }
                            }
                            if (bp.critsRA > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.ArmR);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.ArmR;
                                    }
                                }
                            }
                            if (bp.critsHd > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.Head);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.Head;
                                    }
                                }
                            }
                            if (bp.critsLL > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.LegL);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.LegL;
                                    }
                                }
                            }
                            if (bp.critsRL > 0)
                            {
                                if (passed)
                                {
                                    passed = Critical.CanStoreCriticals(v, bp, MechPart.LegR);
                                    if (passed)
                                    {
                                        opt = opt | MechPart.LegR;
                                    }
                                }
                            }

                            // A weapon needing slots in either leg is refused, even when there is
                            // room.
                            if (passed && bp.criticalType == CriticalBlueprint.CriticalType.Weapon)
                            {
                                //Check for leg weaponry implus
                                if ((opt & MechPart.LegL) != 0)
                                {
                                    passed = false;
                                }
                                else if ((opt & MechPart.LegR) != 0)
                                {
                                    passed = false;
                                }
                            }

                            // `CriticalAllowed` receives the combined value, so the actuator part
                            // match is made against all of these bits.
                            passed = passed && Critical.CriticalAllowed(v, bp, opt);

                            if (passed)
                            {
                                returnCrit = new Critical();
                                returnCrit.blueprint = bp;
                                returnCrit.mechPart = opt;
                                returnCrit.owner = v;
                            }
                        }
                        break;
                }
            }
        }

        return returnCrit;
    }

    /// <summary>
    /// True when the slots needed on the part fit the space left there. A null variant or blueprint
    /// gives false.
    /// </summary>
    public static bool CanStoreCriticals(Variant m, CriticalBlueprint bp, MechPart part)
    {
        bool harbors = false;

        int space = AvailableCriticalSpaceOnPart(m, part);

        if (m != null && bp != null)
        {
            //Only count
            harbors = (bp.CriticalsNeeded(part, m) <= space);
        }

        return harbors;
    }

    /// <summary>
    /// Starts from the part's default size and subtracts what every critical touching that part
    /// uses there. Multi-part items subtract only their own share for this part. The result can go
    /// negative, and AutoFixed or a null variant gives 0. Example: center torso 12 minus an engine
    /// using 6 and a gyro using 4 leaves 2.
    /// </summary>
    public static int AvailableCriticalSpaceOnPart(Variant m, MechPart part)
    {
        int space = 0;

        if (m != null && part != MechPart.AutoFixed)
        {
            space = Critical.DefaultCriticalSpace(part, m);

            foreach (Critical c in m.criticals)
            {
                // A bit test rather than equality, so fixed items spanning several parts count
                // against each part they include.
                if ((c.mechPart & part) != 0)
                {
                    //the overload checkin needed
                    space = space - c.CriticalsUsedOnPart(part);
                }
            }
        }

        return space;
    }

    /// <summary>
    /// Center torso has 12 slots; head, legs and any other value have 6. Side torsos and arms start
    /// at 12 but can lend space to their partner (a torso to its arm, an arm to its torso) when the
    /// partner is overfull because of one oversized item.
    /// </summary>
    public static int DefaultCriticalSpace(MechPart p, Variant fromVariant = null)
    {
        switch (p)
        {
            case MechPart.TorsoC:
                return 12;
            case MechPart.TorsoL:
            case MechPart.TorsoR:
            case MechPart.ArmL:
            case MechPart.ArmR:
                // Without a variant the plain 12 is returned. The partner lookup below relies on
                // this to avoid recursing again.
                int crts = 12;

                if (fromVariant != null)
                {
                    MechPart strErr = MechPart.None;

                    // Each side torso is paired with its arm and each arm with its side torso.
                    switch (p)
                    {
                        case MechPart.TorsoL:
                            strErr = MechPart.ArmL;
                            break;
                        case MechPart.TorsoR:
                            strErr = MechPart.ArmR;
                            break;
                        case MechPart.ArmL:
                            strErr = MechPart.TorsoL;
                            break;
                        case MechPart.ArmR:
                            strErr = MechPart.TorsoR;
                            break;
                        default:
                            break;
                    }

                    // Called without a variant, so the partner's base size is a plain 12 with no
                    // further borrowing.
                    int availD = Critical.DefaultCriticalSpace(strErr);

                    //Rudimentary use: what happens if its used one too mnay criticals?
                    //Borrow spaces available of future greater spaced stuffs
                    Critical cnt = null;
                    int gk = 0;

                    // Counts what the partner uses and how many items there use more than 10
                    // slots.
                    foreach (Critical c in fromVariant.criticals)
                    {
                        if ((c.mechPart & strErr) != 0)
                        {
                            int cn = c.CriticalsUsedOnPart(strErr);
                            availD -= cn;

                            if (cn > 10)
                            {
                                cnt = c;
                                gk++;
                            }
                        }
                    }

                    // Borrowing happens only when the partner is over its 12 and exactly one item
                    // there uses more than 10. Example: an item using 14 in ArmL leaves `availD`
                    // at -2, so TorsoL offers 10 slots.
                    if (availD < 0 && cnt != null && gk == 1)
                    {
                        crts += availD;
                    }
                }

                return crts;
            default:
                return 6;
        }
    }

    /// <summary>
    /// Copies the blueprint ID, the part bits as an int, the custom fields and the group; a null
    /// critical gives null. Hits, `blownOff`, `runtimeBoolean1`, `ammoRounds` and the owner are not
    /// copied. The blueprint must be non-null.
    /// </summary>
    public static implicit operator CriticalMini(Critical c)
    {
        if (c != null)
        {
            CriticalMini k = new CriticalMini() { id = c.blueprint.id, mechPart = (int)c.mechPart, customFlag1 = c.customFlag1, customFlag2 = c.customFlag2, customFlag3 = c.customFlag3, customInt1 = c.customInt1, customFloat1 = c.customFloat1, customFloat2 = c.customFloat2, group = c.group };
            return k;
        }
        return null;
    }
}
