/*
 * Describes one kind of item that can fill a mech's critical slots, with its serializable pair
 * helpers. Nearly every typed property is derived from specificType, and several of them reuse the
 * generic customFloat, customInt, complexInt and data1 slots with a meaning that depends on that
 * type. For weapons, weight and crit counts come from the ZBallistic object held in data1, picked
 * by tech, unless that object is marked as coming from a custom sheet. Placement follows a fixed
 * order: placementType is worked out from critsAny and the per-part counts, then AllowedInPart and
 * CriticalsNeeded use it. When a Variant is supplied, they also check what that mech already
 * holds. ammoTypesUsed lazily turns the id list in complexInt1 into ammo blueprints through
 * Main.vault and caches the result.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CriticalBlueprint
{ 
    public enum EngineFamily
    { 
        Std, XL, Light, Comp, ICE, Fis, XXL, Cell, None
    }

    public enum GyroFamily
    {
        Std, XL, Comp, HDuty, None
    }

    public enum AmmoType
    { 
        None, Ballistic, Missile, Liquid
    }

    public enum SpecificType
    {
        None,

        //Energy
        Laser,

        //Particle
        ParticleCannon,

        //Plasma
        PlasmaCannon,

        //Gauss
        GaussCannon,

        //Projectile means bullets
        BulletCannon,

        //Missiles
        MissileLauncher,

        //Engine
        Engine,

        //Gyro
        Gyro,

        //Structure & equipment
        Cockpit,
        LifeSupport,
        Sensor,
        Actuator,
        JumpJet,
        HeatSink,
        
        TargetingComputer,
        BAP,
        ECM,
        C3Master,
        C3Slave,
        ArtemisFCS,
        MASC,
        CASE,
        AMS,

        //Ammo
        BallisticAmmo,
        MissileAmmo,
        PlasmaAmmo,
        AMSAmmo,

        //Other
        ModularInternal,
        ModularArmor,
        NARC,
        TAG,
        Special,

        //Missile ammo with full recoil per salvo (Weapon.recoil); kept last so the values above keep their numbers
        MissilePolyAmmo
    }

    public enum CriticalType
    {
        Equipment, Weapon, Ammo
    }

    public enum WeaponType
    {
        None, Energy, Plasma, Ballistic, Missile
    }

    public enum EquipmentType
    {
        None, Electronic, Engine, Gyro
    }

    /// <summary>
    /// Each value is its own bit, so a mech lab filter can OR several categories together; the
    /// filter property below sets at most one bit per item.
    /// </summary>
    [Flags]
    public enum Filter
    {
        None         = 0,
        Energy       = 1 << 0,
        Ballistic    = 1 << 1,
        Missile      = 1 << 2,
        Engine       = 1 << 3,
        Plasma       = 1 << 4,
        BallisticAmmo= 1 << 5,
        MissileAmmo  = 1 << 6,
        Gyro         = 1 << 7,
        Structural   = 1 << 8,
        Equipment    = 1 << 9,
        Armor        = 1 << 10,
        PlasmaAmmo   = 1 << 11,
    }

    public enum Tech
    {
        Sphere, Clan, Both
    }

    public enum PlacementType
    {
        Free, SemiFixed, Fixed
    }


    /// <summary>
    /// The main discriminator: filter, criticalType, weaponType, ammoType and most typed accessors
    /// switch on it, so changing it changes how the generic slots are read.
    /// </summary>
    public SpecificType specificType;
    public string name;
    /// <summary>
    /// Stays -1 until assigned; ammoTypesUsed keys its sorted list on it, and AllowedInPart
    /// compares it with a life support's customInt1.
    /// </summary>
    public int id = -1;
    private float _weight;                                                      //Wight of an item is sometimes custom for this blueprint, so use weight property.
    private int _critsAny;                                                      //Fixed crits if all crit data are same (8,8,8,8,8,8,8,8), otherwise use critsTotal.

    public int critsHd, critsCT, critsLT, critsRT, critsLA, critsRA, critsLL, critsRL;  //Fixed crits for those parts. If 0, mech can be place anywhere.

    
    public Tech tech;

    /// <summary>
    /// Generic slots read through typed properties: customFloat1 is damage, ammoDamage or
    /// armorTonMultiplier; customFloat2 is heat or, for heat sinks, coolingValue; customFloat3 is
    /// heatInflict; customFloat4 is ammoRange and the 120 threshold in CriticalsNeeded;
    /// customFloat5 recycle type; customFloat6 velocity; customFloat7 acceleration; customFloat12
    /// fireDelta.
    /// </summary>
    public float customFloat1, customFloat2, customFloat3, customFloat4, customFloat5, customFloat6, customFloat7, customFloat8, customFloat9, customFloat10, customFloat11, customFloat12;
    public float recoil;                                                        //Additional TT recoil
    public float impactForce;                                                   //Hitting force
    public float splashRad;

    private LinkedList<CriticalBlueprint> _ammoTypesUsed;                       //What ammo does it needs to operate, if it needs one.
    /// <summary>
    /// Also set when complexInt1 yields no valid ammo, and once true it stops ammoTypesUsed from
    /// parsing again.
    /// </summary>
    private bool _unlimitedAmmo;                                                //True if it can be used by any ammo type e.g: AMS
    /// <summary>
    /// Holds ';'-separated ammo blueprint ids, read once by ammoTypesUsed.
    /// </summary>
    public string complexInt1;                                                  //!!!Be careful - String cells are a deprecated ways of storing special parameters.
    /// <summary>
    /// complexInt2 holds a hex colour without the leading '#' for lasers and plasma items, parsed
    /// once by weaponColor.
    /// </summary>
    public string complexInt2, complexInt5;                                     //This is still used a lot because it can be easily dropped in excel.
    public string ingameNotes;                                                  //Notes.
    public string displayName;                                                  //If differs from name, its used for this.

    /// <summary>
    /// customInt1 is engine family, gyro family, or for life support the id of the cockpit it pairs
    /// with; customInt2 is engineHeatsinkCount and projectilesPerShot.
    /// </summary>
    public int customInt1, customInt2, customInt3, customInt4, customInt5, customInt6;
    public int date;
    public int version;
    /// <summary>
    /// weaponDfn only hands this back for Weapon or Ammo items and only when it actually is a
    /// ZBallistic.
    /// </summary>
    public object data1;                                                        //ZBallistic weapon object for weapon crits.


    public Filter filter                                                        //Used for mech lab filter.
    {
        get
        {
            Filter f = Filter.None;

            // Every specificType except None maps to exactly one bit, so None is the only type
            // with an empty filter; NARC filters as Missile and AMSAmmo as BallisticAmmo, while
            // AMS itself is Equipment.
            switch (specificType)
            {
                case SpecificType.Laser:
                case SpecificType.ParticleCannon:
                    f |= Filter.Energy;
                    break;

                case SpecificType.MissileLauncher:
                case SpecificType.NARC:
                    f |= Filter.Missile;
                    break;

                case SpecificType.MissileAmmo:
                case SpecificType.MissilePolyAmmo:
                    f |= Filter.MissileAmmo;
                    break;

                case SpecificType.GaussCannon:
                case SpecificType.BulletCannon:
                    f |= Filter.Ballistic;
                    break;

                case SpecificType.BallisticAmmo:
                case SpecificType.AMSAmmo:
                    f |= Filter.BallisticAmmo;
                    break;

                case SpecificType.Actuator:
                case SpecificType.ModularInternal:
                    f |= Filter.Structural;
                    break;

                case SpecificType.ModularArmor:
                    f |= Filter.Armor;
                    break;

                case SpecificType.Engine:
                    f |= Filter.Engine;
                    break;

                case SpecificType.Gyro:
                    f |= Filter.Gyro;
                    break;

                case SpecificType.PlasmaCannon:
                    f |= Filter.Plasma;
                    break;

                case SpecificType.PlasmaAmmo:
                    f |= Filter.PlasmaAmmo;
                    break;

                case SpecificType.Cockpit:
                case SpecificType.LifeSupport:
                case SpecificType.Sensor:
                case SpecificType.JumpJet:
                case SpecificType.HeatSink:
                case SpecificType.TargetingComputer:
                case SpecificType.C3Master:
                case SpecificType.C3Slave:
                case SpecificType.ArtemisFCS:
                case SpecificType.BAP:
                case SpecificType.ECM:
                case SpecificType.Special:
                case SpecificType.MASC:
                case SpecificType.CASE:
                case SpecificType.AMS:
                case SpecificType.TAG:
                    f |= Filter.Equipment;
                    break;
            }


            return f;
        }
    }

    public CriticalType criticalType                                             //Category objects by critical types.
    {
        get
        {
            // Anything not listed falls to Weapon: the six weapon kinds and also
            // SpecificType.None, so an untyped blueprint passes weapon checks such as the leg rule
            // in AllowedInPart.
            switch (specificType)
            {
                case SpecificType.Engine:
                case SpecificType.Gyro:
                case SpecificType.Cockpit:
                case SpecificType.LifeSupport:
                case SpecificType.Sensor:
                case SpecificType.Actuator:
                case SpecificType.JumpJet:
                case SpecificType.HeatSink:
                case SpecificType.TargetingComputer:
                case SpecificType.C3Master:
                case SpecificType.C3Slave:
                case SpecificType.ArtemisFCS:
                case SpecificType.BAP:
                case SpecificType.ECM:
                case SpecificType.Special:
                case SpecificType.MASC:
                case SpecificType.CASE:
                case SpecificType.AMS:
                case SpecificType.ModularInternal:
                case SpecificType.ModularArmor:
                case SpecificType.NARC:
                case SpecificType.TAG:
                    return CriticalType.Equipment;

                case SpecificType.BallisticAmmo:
                case SpecificType.MissileAmmo:
                case SpecificType.PlasmaAmmo:
                case SpecificType.AMSAmmo:
                case SpecificType.MissilePolyAmmo:
                    return CriticalType.Ammo;

                default:
                    return CriticalType.Weapon;
            }
        }
    }

    public MainUI.MechLab.ItemDisplayType mechlabItemType                       //For mechlab display type.
    {
        get
        {
            // Checked before criticalType because None would otherwise be reported as a Weapon.
            if (specificType == SpecificType.None)
                return MainUI.MechLab.ItemDisplayType.Generic;

            switch (criticalType)
            {
                case CriticalType.Ammo:
                    return MainUI.MechLab.ItemDisplayType.Ammo;
                    
                case CriticalType.Equipment:
                    // Modular armor is Equipment by critical type but gets its own display type,
                    // which also makes equipmentType return None for it.
                    if (specificType == SpecificType.ModularArmor)
                        return MainUI.MechLab.ItemDisplayType.Armor;

                    return MainUI.MechLab.ItemDisplayType.Equipment;
                    
                case CriticalType.Weapon:
                    return MainUI.MechLab.ItemDisplayType.Weapon;
            }

            return MainUI.MechLab.ItemDisplayType.Generic;

        }
    }

    public WeaponType weaponType
    {
        get
        {
            // Only the six weapon kinds give a value; None passes the Weapon test but matches no
            // case.
            if (criticalType == CriticalType.Weapon)
            {
                switch (specificType)
                {
                    case SpecificType.Laser:
                    case SpecificType.ParticleCannon:
                        return WeaponType.Energy;

                    case SpecificType.GaussCannon:
                    case SpecificType.BulletCannon:
                        return WeaponType.Ballistic;

                    case SpecificType.PlasmaCannon:
                        return WeaponType.Plasma;

                    case SpecificType.MissileLauncher:
                        return WeaponType.Missile;
                }
            }

            return WeaponType.None;
        }
    }

    public EquipmentType equipmentType
    {
        get
        {
            // Goes through mechlabItemType, so every Equipment item except modular armor counts
            // here; anything that is not Engine or Gyro, including NARC, TAG and ModularInternal,
            // becomes Electronic.
            if (mechlabItemType == MainUI.MechLab.ItemDisplayType.Equipment)
            {
                switch (specificType)
                {
                    case SpecificType.Engine:
                        return EquipmentType.Engine;

                    case SpecificType.Gyro:
                        return EquipmentType.Gyro;

                    default:
                        return EquipmentType.Electronic;
                }
            }

            return EquipmentType.None;
        }
    }

    public float weight                                                         //Its a weird property for a lot of ways, but ZBallistic object gets weird output depending which tech used
    {                                                                           //So when getting value, we use ZBallistic object based on tech, but if ZBallistic defined on a custom/user defined weapon
        get                                                                     //we use the direct _weight field.
        {
            if (criticalType == CriticalType.Weapon)
            {
                // Only a weapon with an attached definition not taken from a custom sheet reads
                // its mass per tech; example: tech Sphere returns mass.sphere.ton whatever _weight
                // holds.
                if(weaponDfn!=null)
                {
                    if (!weaponDfn.fromCustomSheet)
                    {
                        switch (tech)
                        {
                            case Tech.Sphere:
                                return weaponDfn.mass.sphere.ton;

                            case Tech.Clan:
                                return weaponDfn.mass.clan.ton;

                                //trust the value in Variant critical parameter
                            default:
                                // Tech.Both has no single mass entry, so the stored value is used.
                                return _weight;
                        }
                    }
                    else return _weight;

                }
                else return _weight;
                
            }
            else return _weight;
        }
        // A write is dropped for a weapon whose definition is not from a custom sheet; in every
        // other case it goes into _weight.
        set
        {
            if (criticalType == CriticalType.Weapon)
            {
                if (weaponDfn != null)
                {
                    if (weaponDfn.fromCustomSheet)
                        _weight = value;
                }
                else
                    _weight = value;
                
            }
            else
                _weight = value;
        }
    }

    public int critsAny
    {
        get
        {
            if (criticalType == CriticalType.Weapon)
            {
                if (weaponDfn != null)
                {
                    // Same routing as weight: Sphere or Clan read the definition's crits for that
                    // tech, and Both falls back to the stored field.
                    if (!weaponDfn.fromCustomSheet)
                    {
                        switch (tech)
                        {
                            case Tech.Sphere:
                                return weaponDfn.mass.sphere.crits;

                            case Tech.Clan:
                                return weaponDfn.mass.clan.crits;

                            //trust the value in Variant critical parameter
                            default:
                                return _critsAny;
                        }
                    }
                    else return _critsAny;

                }
                else
                    return _critsAny;
            }
            else
                return _critsAny;
        }
        // Writes follow the weight setter: they are ignored for weapons with a non-custom
        // definition.
        set
        {
            if (criticalType == CriticalType.Weapon)
            {
                if (weaponDfn != null)
                {
                    if (weaponDfn.fromCustomSheet)
                        _critsAny = value;
                }
                else
                    _critsAny = value;
            }
            else
                _critsAny = value;
        }
    }


    public int  critsTotal                //If zero, its a free spot.
    {
        // Fixed items sum all eight per-part counts, e.g. critsLT 2 and critsRT 2 give 4; Free and
        // SemiFixed items report critsAny and ignore the per-part fields.
        get { if (placementType == PlacementType.Fixed) return critsHd + critsCT + critsLT + critsRT + critsLL + critsRL + critsRA + critsLA; else return critsAny; }
    }

    /// <summary>
    /// Rules are applied in order, and each can only clear the flag. First, weapons are barred from
    /// legs and jump jets from the head and arms. Next, with a mech, pairing and single-instance
    /// checks run. Last, Fixed items must need at least one crit in the part and, with a mech, must
    /// not duplicate an existing one.
    /// </summary>
    public bool AllowedInPart(Critical.MechPart p, Variant m = null)
    {
        bool allowed = true;

        if (criticalType == CriticalType.Weapon)                    //No weapons on legs.
            if (p == Critical.MechPart.LegL || p == Critical.MechPart.LegR)
                allowed = false;

        if (specificType == SpecificType.JumpJet)                   //No JJ in arms and head.
            switch (p)
            {
                case Critical.MechPart.Head:
                case Critical.MechPart.ArmL:
                case Critical.MechPart.ArmR:
                    allowed = false;
                    break;
            }

        // Without a Variant only the leg and jump jet rules and the fixed per-part count apply.
        if (m != null)
        switch (specificType)                                       //This singles need unique placement, so only one allowed.
        {
            // These types have no single-instance rule here and keep the flag as it is.
            case SpecificType.Sensor:
            case SpecificType.JumpJet:
            case SpecificType.HeatSink:
            case SpecificType.TargetingComputer:
                break;

            case SpecificType.LifeSupport:
                // Life support stores its cockpit's id in customInt1; example: customInt1 5 with
                // an installed cockpit of id 7 is refused.
                if(m.cockpit != null && m.cockpit.blueprint.id != customInt1)
                    allowed = false;
                break;

            case SpecificType.Cockpit:
                // The mirror of the life support rule: the installed life support must name this
                // cockpit's id.
                if (m.lifeSupport != null && m.lifeSupport.blueprint.customInt1 != id)
                    allowed = false;
                break;

            case SpecificType.Actuator:
                // Refused when the mech already returns an actuator list for this blueprint.
                if (m.GetActuatorListFromBP(this) != null)
                    allowed = false;
                break;

            case SpecificType.MASC:
                // These assign the flag directly, so they are allowed only while the mech has none
                // of that item yet.
                allowed = m.masc == null;
                break;

            case SpecificType.BAP:
                allowed = m.activeProbe == null;
                break;

            case SpecificType.Gyro:
                allowed = m.gyro == null;
                break;
        }

        if (allowed)
        {
            if (placementType == PlacementType.Fixed)
            {
                // Passing no mech means TargetingComputer returns 1 and MASC returns 0, so a Fixed
                // MASC is refused here; other types use their per-part count, e.g. an item with
                // only critsCT set fits only TorsoC.
                allowed = CriticalsNeeded(p, null) > 0;

                if (allowed&&m!=null)
                    switch(specificType)
                    {
                        case SpecificType.Cockpit:
                        case SpecificType.LifeSupport:
                        case SpecificType.Sensor:
                            // Any existing critical of the same type blocks placement, whatever
                            // part it sits in.
                            foreach(Critical c2 in m.criticals)
                            {
                                if(c2.blueprint.specificType == specificType)
                                {
                                    allowed = false;
                                    break;
                                }
                            }
                                break;
                        case SpecificType.Actuator:
                            foreach (Critical c2 in m.criticals)
                            {
                                // Actuators are checked per part, so the same actuator blueprint
                                // may sit in other parts.
                                if (c2.blueprint == this&&c2.mechPart == p)
                                {
                                    allowed = false;
                                    break;
                                }
                            }
                            break;
                    }


            }
            else
                allowed = true;
        }


        return allowed;
    }


    /// <summary>
    /// Returns the slot count for this item in part p. Targeting computers and MASC are sized from
    /// the mech, and every other type reads its per-part or general crit count.
    /// </summary>
    public int CriticalsNeeded(Critical.MechPart p, Variant mech)
    {
        switch (specificType)
        {
            case SpecificType.TargetingComputer:
                if (mech != null)
                {
                    float t = 0;

                    // Lasers always count. Particle, plasma, gauss and bullet weapons count only
                    // when customFloat4 is above 120. Missile launchers and non-weapons never
                    // count.
                    foreach(Critical c in mech.criticals)
                    {
                        switch (c.blueprint.specificType)
                        {
                            case SpecificType.Laser:
                                t += c.weight;
                                break;

                            case SpecificType.ParticleCannon:
                            case SpecificType.PlasmaCannon:
                            case SpecificType.GaussCannon:
                                if (c.blueprint.customFloat4 > 120f)
                                    t += c.weight;
                                break;

                            case SpecificType.BulletCannon:
                                if (c.blueprint.customFloat4 > 120f)
                                    t += c.weight;
                                break;

                            case SpecificType.MissileLauncher:
                                break;
                        }
                    }

                    if (t > 0)                                                          //Extra weight from other weapons.
                    {
                        // Example: 7 counted tons give 7/4 = 1.75, rounded up to 2, for Sphere,
                        // and 7/5 = 1.4, also 2, for Clan.
                        if (tech == Tech.Clan)
                        {
                            t = t / 5;
                        }
                        else
                        {
                            t = t / 4;
                        }

                        t = Mathf.Ceil(t);

                        return Mathf.RoundToInt(t);
                    }

                    // With no counted weight, or with no mech, the computer needs one slot.
                    return 1;
                }
                    return 1;


            case SpecificType.MASC:
                if(mech!=null)
                {
                    // Tonnage is rounded first, and only exact table values hit the small cases;
                    // example: Sphere 55 tons gives 3, but 52.4 rounds to 52, matches no case and
                    // gives 5.
                    int t = Mathf.RoundToInt(mech.tonnage);
                    switch (tech)
                    {
                        case Tech.Sphere:
                            switch (t)
                            {
                                //10-20
                                case 10:
                                case 15:
                                case 20:
                                    return 1;

                                //25-40
                                case 25:
                                case 30:
                                case 35:
                                case 40:
                                    return 2;

                                //45-60
                                case 45:
                                case 50:
                                case 55:
                                case 60:
                                    return 3;

                                //65-80
                                case 65:
                                case 70:
                                case 75:
                                case 80:
                                    return 4;

                                //85-100
                                default:
                                    return 5;
                            }

                        case Tech.Clan:
                            switch (t)
                            {
                                //10-25
                                case 10:
                                case 15:
                                case 20:
                                case 25:
                                    return 1;

                                //30-50
                                case 30:
                                case 35:
                                case 40:
                                case 45:
                                case 50:
                                    return 2;

                                //55-75
                                case 55:
                                case 60:
                                case 65:
                                case 70:
                                case 75:
                                    return 3;

                                //80-100
                                default:
                                    return 4;
                            }

                    }

                    // Reached only for Tech.Both, which neither table covers.
                    return 1000;
                }
                else
                    return 0;


            default:
                if (placementType == PlacementType.Fixed)
                {
                    // Parts missing from this list fall back to critsAny, which for a Fixed item
                    // is zero or less.
                    switch (p)
                    {
                        case Critical.MechPart.Head:
                            return critsHd;
                        case Critical.MechPart.TorsoC:
                            return critsCT;
                        case Critical.MechPart.TorsoL:
                            return critsLT;
                        case Critical.MechPart.TorsoR:
                            return critsRT;
                        case Critical.MechPart.ArmL:
                            return critsLA;
                        case Critical.MechPart.ArmR:
                            return critsRA;
                        case Critical.MechPart.LegL:
                            return critsLL;
                        case Critical.MechPart.LegR:
                            return critsRL;
                        default:
                            return critsAny;
                    }
                }
                else
                    return critsAny;
        }
    }

    public PlacementType placementType                                           //Because only Endo, ferro and handles crit placement, naming is a bit off. But Endo is "fixed" to torso type.
    {
        get
        {
            PlacementType t = PlacementType.Free;
            // Example: critsAny 0 with critsLT 2 and critsRT 2 is Fixed, critsAny 14 with no part
            // counts is Free, and critsAny 2 with part counts is SemiFixed; critsAny may come from
            // the weapon definition.
            int tot = critsHd + critsCT + critsLT + critsRT + critsLA + critsRA + critsLL + critsRL;

            if (critsAny <= 0 && tot > 0)
                t = PlacementType.Fixed;
            else if (critsAny > 0 && tot > 0)
                t = PlacementType.SemiFixed;

            return t;
        }
    }


    public Color weaponColor
    {
        get
        {
            switch (specificType)
            {
                case SpecificType.Laser:
                case SpecificType.PlasmaCannon:
                case SpecificType.PlasmaAmmo:
                    // Parsed once and cached through _weaponColorFetched, so later edits to
                    // complexInt2 are not picked up; other types always get red.
                    if (!_weaponColorFetched)
                    {
                        ColorUtility.TryParseHtmlString("#" + complexInt2, out _weaponColor);
                        _weaponColorFetched = true;
                    }
                    return _weaponColor;
            }

            return Color.red;
        }
    }
    private Color _weaponColor = Color.red;


    /// <summary>
    /// This and the next few accessors map straight onto generic slots with no type check, unlike
    /// damage and heat.
    /// </summary>
    public float fireDelta
    {
        get
        {
            return customFloat12;
        }
    }

    public float velocity
    {
        get
        {
            return customFloat6;
        }
        set
        {
            customFloat6 = value;
        }
    }

    public float acceleration
    {
        get
        {
            return customFloat7;
        }
        set
        {
            customFloat7 = value;
        }
    }

    public float projectileBasedRecycleType
    {
        get { return customFloat5; }
    }


    public int projectilesPerShot
    {
        get
        {
            return customInt2;
        }
    }

    

    public AmmoType ammoType
    {
        get
        {
            // AMSAmmo is not listed, so it reports None here even though it is Ammo by critical
            // type.
            switch(specificType)
            {
                case SpecificType.BallisticAmmo:
                    return AmmoType.Ballistic;

                case SpecificType.MissileAmmo:
                case SpecificType.MissilePolyAmmo:
                    return AmmoType.Missile;

                case SpecificType.PlasmaAmmo:
                    return AmmoType.Liquid;
            }

            return AmmoType.None;
        }
    }

    public float damage
    {
        get
        {
            // Reads give 0 and writes are ignored for non-weapons; SpecificType.None still counts
            // as a weapon here.
            if (criticalType == CriticalType.Weapon)
                return customFloat1;
            else
                return 0;
        }
        set
        {
            if (criticalType == CriticalType.Weapon)
                customFloat1 = value;
        }
    }

    public float heat
    {
        get
        {
            // Shares customFloat2 with coolingValue; the two do not clash because heat sinks are
            // Equipment, which heat never reads.
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
                return customFloat2;
            else
                return 0;
        }
        set
        {
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
                customFloat2 = value;
        }
    }

    public float heatInflict
    {
        get
        {
            if (criticalType == CriticalType.Weapon||criticalType == CriticalType.Ammo)
                return customFloat3;
            else
                return 0;
        }
        set
        {
            if (criticalType == CriticalType.Weapon || criticalType == CriticalType.Ammo)
                customFloat3 = value;
        }

    }


    /// <summary>
    /// Same slot as damage, but read without a type check.
    /// </summary>
    public float ammoDamage
    {
        get
        {
            return customFloat1;
        }
    }

    /// <summary>
    /// Same slot compared with 120 when sizing a targeting computer.
    /// </summary>
    public float ammoRange
    {
        get
        {
            return customFloat4;
        }
    }

    /// <summary>
    /// A null result means either the item cannot use ammo or it accepts any ammo;
    /// canSometimesUseAmmo tells the two apart.
    /// </summary>
    public LinkedList<CriticalBlueprint> ammoTypesUsed
    {
        get
        {
            // For types that cannot use ammo, any cached list is dropped and null is returned.
            if (canSometimesUseAmmo)
            {
                // Parsed only on the first call, and the result is never rebuilt, so later changes
                // to complexInt1 are ignored.
                if (_ammoTypesUsed == null && !_unlimitedAmmo)
                {
                    if (String.IsNullOrEmpty(complexInt1))
                    {
                        _unlimitedAmmo = true;      //This item can be operated by any kind of ammo.
                    }
                    else
                    {
                        SortedList<int, CriticalBlueprint> handlerDic = null;
                        char[] separator = { ';' };
                        string[] ids = complexInt1.Split(separator);                        //The allowed ammo type ids are stored in a list separated by ';' character.
                        if (ids.Length > 0)
                        {
                            foreach (string s in ids)
                            {
                                int p_id = 0;
                                // Unparsable entries leave p_id at 0 and are skipped with real
                                // zeros.
                                int.TryParse(s, out p_id);
                                if (p_id != 0)
                                {
                                    CriticalBlueprint cB = Main.vault.GetFromID(p_id);
                                    if (cB != null)
                                    {
                                        // Ids that resolve to non-ammo blueprints are skipped.
                                        switch (cB.specificType)
                                        {
                                            case CriticalBlueprint.SpecificType.BallisticAmmo:
                                            case CriticalBlueprint.SpecificType.AMSAmmo:

                                            case CriticalBlueprint.SpecificType.MissileAmmo:
                                            case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                                            case CriticalBlueprint.SpecificType.PlasmaAmmo:
                                                if (handlerDic == null)                 //So we have somekind of ammo, first create the list object.
                                                    handlerDic = new SortedList<int, CriticalBlueprint>();
                                                try
                                                {
                                                    // SortedList.Add throws on a repeated key, and the
                                                    // empty catch discards it, so duplicates are
                                                    // dropped; example: "12;7;12;abc" gives ids 12, 7,
                                                    // 12 and 0 and ends as [7, 12].
                                                    handlerDic.Add(cB.id, cB);
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                                
                                        }

                                    }
                                }
                            }
                        }

                        if (handlerDic != null) //Create the list item, does not happen if _unlimited ammo became true also.
                        {
                            // Rebuilt in ascending id order, whatever order the ids had in
                            // complexInt1.
                            _ammoTypesUsed = new LinkedList<CriticalBlueprint>();

                            foreach (KeyValuePair<int, CriticalBlueprint> kvp in handlerDic)
                            {
                                _ammoTypesUsed.AddLast(kvp.Value);
                            }
                        }

                    }

                    // When no id survived, the item is treated as taking any ammo.
                    if (_ammoTypesUsed == null)
                        _unlimitedAmmo = true;
                }
            }
            else
            {
                if (_ammoTypesUsed != null)
                    _ammoTypesUsed = null;
            }


            return _ammoTypesUsed;
        }
    }


    public bool canSometimesUseAmmo                                              //Is the critical able to use ammo? Used to determine if ammo blueprint is valid for it, but not only.
    {
        get
        {
            switch (specificType)
            {
                // AMS is Equipment by critical type but still listed, while lasers and particle
                // cannons are not.
                case SpecificType.BulletCannon:
                case SpecificType.MissileLauncher:
                case SpecificType.PlasmaCannon:
                case SpecificType.GaussCannon:
                case SpecificType.AMS:
                    return true;

                default:
                    return false;
            }
        }
    }

    private bool _weaponColorFetched = false;

    internal string betty;



    public ZBallistic weaponDfn                                                     //As weapons has multiple different tech configuration, so we store the crit profile as ZBallistic class.
    {                                                                               //This object also stores if its a custom Weapon.
        get
        {
            // Getter and setter only act for Weapon or Ammo types, so specificType must be set
            // before assigning; otherwise the write is dropped.
            switch (criticalType)
            {
                case CriticalType.Weapon:
                case CriticalType.Ammo:
                    if (data1 != null)
                    {
                        if (data1 is ZBallistic)
                            return data1 as ZBallistic;
                        else
                            return null;
                    }
                    else
                        return null;
            }

            return null;
        }
        set
        {
            switch (criticalType)
            {
                case CriticalType.Weapon:
                case CriticalType.Ammo:
                    data1 = value;
                    break;

            }
        }
    }

    /// <summary>
    /// Size suffixes are replaced before the plain underscore pass, or "_Large" would turn into "
    /// Large"; example: "Pulse_Laser_Small" becomes "Pulse Laser (S)".
    /// </summary>
    public void NameFromWeaponDefCodename()             //Because Weapon codenames names where in an xml with underscores and stuff like that.
    {
        if(weaponDfn!=null)
        {
            name = weaponDfn.codename;
            name = name.Replace("_Large", " (L)");
            name = name.Replace("_Medium", " (M)");
            name = name.Replace("_Small", " (S)");

            name = name.Replace("_", " ");
        }
    }

    public float coolingValue
    {
        get
        {
            // Same slot as heat, used only for heat sinks.
            if (specificType == SpecificType.HeatSink)
                return customFloat2;
            else
                return 0;
        }
        set
        {
            if (specificType == SpecificType.HeatSink)
                customFloat2 = value;
        }
    }

    public EngineFamily engineFamily
    {
        get
        {
            // Shares customInt1 with gyroFamily and the life support cockpit id; the cast does not
            // check range, so an out-of-range number comes back as an unnamed enum value.
            if (specificType == SpecificType.Engine)
                return (EngineFamily)customInt1;
            else
                return EngineFamily.None;
        }
        set
        {
            if (specificType == SpecificType.Engine)
                customInt1 = (int)value;
        }
    }

    public int engineHeatsinkCount
    {
        get
        {
            // Same slot as projectilesPerShot, returned only for engines.
            if (specificType == SpecificType.Engine)
                return customInt2;
            else
                return 0;

        }
    }

    public GyroFamily gyroFamily
    {
        get
        {
            // Reads the same customInt1 slot as engineFamily, only for gyros.
            if (specificType == SpecificType.Gyro)
                return (GyroFamily)customInt1;
            else
                return GyroFamily.None;
        }
        set
        {
            if (specificType == SpecificType.Gyro)
                customInt1 = (int)value;
        }
    }

    public bool isSplitModularCustomizable
    {
        get
        {
            switch(specificType)
            {
                case SpecificType.ModularInternal:
                case SpecificType.ModularArmor:
                    // True only when no per-part counts are set, so the item can be spread freely.
                    return placementType == PlacementType.Free;
            }

            return false;
        }
    }

    public float armorTonMultiplier
    {
        get
        {
            // Same slot as damage and ammoDamage, returned only for modular armor.
            if (specificType == SpecificType.ModularArmor)
                return customFloat1;
            else
                return 0;
        }
    }
}



/// <summary>
/// Pairs a total with an amount of damage taken against it.
/// </summary>
[Serializable]
public class IntergerPair
{
    public int total;
    public int damage;
    /// <summary>
    /// Kept out of serialization, so it is 0 again after loading.
    /// </summary>
    [NonSerialized]
    private float _internalDamage_smallDosage;

    /// <summary>
    /// Damage defaults to 0, giving an undamaged pair.
    /// </summary>
    public IntergerPair(int a,int b=0)
    {
        total = a;
        damage = b;
    }

    public void Set (int a,int b)
    {
        total = a;
        damage = b;
    }

    public float internalDamage_smallDosage
    {
        get { return _internalDamage_smallDosage; }
        set { _internalDamage_smallDosage = value; }
    }
}

[Serializable]
public class FloatPair
{
    public float total;
    public float damage;

    public FloatPair(float a, float b = 0f)
    {
        total = a;
        damage = b;
    }

    public void Set(float a, float b)
    {
        total = a;
        damage = b;
    }

    /// <summary>
    /// Returns a new instance, so changes to the copy leave the original unchanged.
    /// </summary>
    public FloatPair Copy()
    {
        return new FloatPair(total,damage);
    }
}
