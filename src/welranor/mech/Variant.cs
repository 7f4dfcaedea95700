/*
 * Models one mech loadout: a linked list of Critical components, plus armor per location and
 * internal structure per part, each stored as a total/damage pair. Weight, critical-slot, jump-jet
 * and heat-sink figures are recomputed by scanning the criticals list on every read. Vital
 * components (sensors, cockpit, life support, C3, probe, armor type) are cached by FetchBasics and
 * re-scanned when a cached entry turns out to belong to another variant. Combat damage enters
 * through AddArmor_Damage, which fills armor, spills the overflow into internal structure or a
 * neighbouring location, and rolls two six-sided dice for random critical hits. Destroyed parts go
 * through PartCriticalStrip and PartBlowOff. The constructor must set internals before armor,
 * because armor caps are derived from internal structure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mutable loadout state. The criticals list is the source that most derived values rescan. The
/// armor and internals dictionaries keep a total and a damage figure per location or part; the
/// armor key None holds the pool of points not yet placed on any location.
/// </summary>
public class Variant
{
	public string name;
    public string description;
    public bool readOnly;
    /// <summary>
    /// Limb blown-off flags, read by PartBlownOff. PartBlowOff sets them, and only while a mech is
    /// attached and the flag is still false.
    /// </summary>
    public bool armLblownOff;
    public bool armRblownOff;
    public bool legRblownOff;
    public bool legLblownOff;
	/// <summary>
	/// Backing field for mechUser. While it is null, PartBlowOff does nothing, the C3 comms objects
	/// are not created, and FetchBasics keeps rescanning on every cache miss.
	/// </summary>
	private Mech _mechUser;
    /// <summary>
    /// Tonnage minus usedWeight. With a tonnage of 50 and a used weight of 47.5, this gives 2.5. It
    /// goes negative when the loadout is over weight.
    /// </summary>
    public float availWeight
    {
        get
        {
            float num = this.usedWeight;
            return (float)this.tonnage - num;
        }
    }
    /// <summary>
    /// Sums critical weights in one pass over the list, then adds armorTons.
    /// </summary>
    public float usedWeight
    {
        get
        {
            float num = 0f;
            bool flag = false;
            LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.ModularInternal)
                    {
                        // Only the first ModularInternal critical met in list order adds its
                        // weight; any further entries of that type add nothing.
                        if (!flag)
                        {
                            num += critical.weight;
                            flag = true;
                        }
                    }
                    else if (critical.blueprint.specificType != CriticalBlueprint.SpecificType.ModularArmor)
                    {
                        // Heat sinks flagged as engine-stored or as foul engine heat sinks add no
                        // weight. Every other non-armor critical adds its full weight.
                        if (!critical.engineStoredHeatsink && !critical.foulEngineHeatSink)
                        {
                            num += critical.weight;
                        }
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            // Armor mass comes only from armorTons; the loop skips ModularArmor criticals' own
            // weight. Example: criticals of 30 t plus 8 armor tons give 38.
            num += this.armorTons;
            return num;
        }
    }
    /// <summary>
    /// Only the four limbs have flags; the head and torsos always report false. The switch matches
    /// exact values, so a part value that combines several bits falls to the default case and also
    /// reports false.
    /// </summary>
    public bool PartBlownOff(Critical.MechPart p)
    {
        switch (p)
        {
        case Critical.MechPart.ArmL:
            return this.armLblownOff;
        case Critical.MechPart.ArmR:
            return this.armRblownOff;
        case Critical.MechPart.LegL:
            return this.legLblownOff;
        case Critical.MechPart.LegR:
            return this.legRblownOff;
        default:
            return false;
        }
    }
    /// <summary>
    /// Removes a limb from an attached mech. An arm gets a shockwave effect and a limb-loss sound
    /// at the arm's position, its colliders are removed and its object is hidden. A leg only gets
    /// its flag set. Each limb is handled once, because the flag check turns later calls into
    /// no-ops.
    /// </summary>
    public void PartBlowOff(Critical.MechPart p)
    {
        if (this.mechUser != null)
        {
            bool flag = false;
            switch (p)
            {
            case Critical.MechPart.ArmL:
            {
                if (!this.armLblownOff)
                {
                    GameObject gameObject = ParticleMachine.QuickShockwave1(true);
                    gameObject.transform.position = this.mechUser.larm.position;
                    // The clip is played at the effect's position, using the global sound-volume
                    // setting.
                    AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, gameObject.transform.position, Main.reader.quickSettings.soundVolume);
                    // Colliders are removed before the arm object is deactivated.
                    this.mechUser.unitColliderManager.RemovePart(p);
                    this.mechUser.larm.gameObject.SetActive(false);
                    flag = true;
                    this.armLblownOff = true;
                }
                break;
            }
            case Critical.MechPart.ArmR:
            {
                if (!this.armRblownOff)
                {
                    GameObject gameObject2 = ParticleMachine.QuickShockwave1(true);
                    gameObject2.transform.position = this.mechUser.rarm.position;
                    AudioSource.PlayClipAtPoint(ParticleMachine.snd_limbLoss.clip, gameObject2.transform.position, Main.reader.quickSettings.soundVolume);
                    this.mechUser.unitColliderManager.RemovePart(p);
                    this.mechUser.rarm.gameObject.SetActive(false);
                    flag = true;
                    this.armRblownOff = true;
                }
                break;
            }
            case Critical.MechPart.LegL:
            {
                if (!this.legLblownOff)
                {
                    this.legLblownOff = true;
                }
                break;
            }
            case Critical.MechPart.LegR:
            {
                if (!this.legRblownOff)
                {
                    this.legRblownOff = true;
                }
                break;
            }
            }
            // Only arm loss sets flag, so leg loss and repeat calls send nothing. Only the mech
            // owned by the local networked player broadcasts the LimbLoss packet, carrying the
            // part as an int.
            if (flag && this.mechUser.networkedLocalPlayer)
            {
                NetBenchPacket p2 = this.mechUser.Network_IntPacket(NetWrapper.DataType.LimbLoss, (int)p, -2);
                this.mechUser.netBench.SendReliableFile(p2, 1);
            }
        }
    }
    /// <summary>
    /// A different value always sets _fetchBasics so the next lookup rescans. The field itself is
    /// assigned only while it is still null, so after the first attachment, later assignments
    /// (including null) leave the first mech in place.
    /// </summary>
    public Mech mechUser
    {
        get
        {
            return this._mechUser;
        }
        set
        {
            if (value != this._mechUser)
            {
                this._fetchBasics = true;
                if (this._mechUser == null)
                {
                    this._mechUser = value;
                }
            }
        }
    }
    /// <summary>
    /// Returns the definition's max_mass, except for the Puma chassis, which is fixed at 35. With
    /// no definition assigned, it logs an error and returns 0.
    /// </summary>
    public float mechWeight
    {
        get
        {
            if (this.mechDefinition != null)
            {
                if (this.chassis == Mech.Chassis.Puma)
                {
                    return 35f;
                }
                return this.mechDefinition.max_mass;
            }
            else
            {
                Debug.LogError("ERROR: Attempting to get mech tonnage without assiging a mech definition.");
                return 0f;
            }
        }
    }
    /// <summary>
    /// floor(engineRate / mechWeight). A 250-rated engine gives 5 on a 50-ton mech and floor(7.14)
    /// = 7 on the 35-ton Puma. It returns 0 when there is no engine.
    /// </summary>
    public int maxAllowedJumpJets
    {
        get
        {
            if (this.engine != null)
            {
                return (int)Mathf.Floor((float)this.engine.engineRate / this.mechWeight);
            }
            return 0;
        }
    }
    /// <summary>
    /// Counts only JumpJet criticals that are still functional, so a damaged jet lowers the count.
    /// Compare it with maxAllowedJumpJets.
    /// </summary>
    public int jumpjetCount
    {
        get
        {
            int num = 0;
            LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet && critical.functional)
                    {
                        num++;
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            return num;
        }
    }
    /// <summary>
    /// Cached-lookup pattern shared by the vital-component getters. A cached critical whose
    /// ownerVariant is no longer this variant is dropped and a rescan is requested. On a null
    /// cache, FetchBasics runs, but it only scans while _fetchBasics is true, so the result can
    /// stay null. The setter stores the value directly without touching the flag.
    /// </summary>
    public Critical lifeSupport
    {
        get
        {
            if (this._lifeSupport != null && this._lifeSupport.ownerVariant != this)
            {
                this._lifeSupport = null;
                this._fetchBasics = true;
            }
            if (this._lifeSupport == null)
            {
                this.FetchBasics();
            }
            return this._lifeSupport;
        }
        set
        {
            if (this._lifeSupport != value)
            {
                this._lifeSupport = value;
            }
        }
    }
    /// <summary>
    /// Sensor critical, cached with the same pattern as lifeSupport.
    /// </summary>
    public Critical sensors
    {
        get
        {
            if (this._sensors != null && this._sensors.ownerVariant != this)
            {
                this._sensors = null;
                this._fetchBasics = true;
            }
            if (this._sensors == null)
            {
                this.FetchBasics();
            }
            return this._sensors;
        }
    }
    /// <summary>
    /// Cockpit critical, cached with the same pattern as lifeSupport.
    /// </summary>
    public Critical cockpit
    {
        get
        {
            if (this._cockpit != null && this._cockpit.ownerVariant != this)
            {
                this._cockpit = null;
                this._fetchBasics = true;
            }
            if (this._cockpit == null)
            {
                this.FetchBasics();
            }
            return this._cockpit;
        }
    }
    /// <summary>
    /// ModularArmor critical cached by FetchBasics. CurrentArmorType does not use this cache; it
    /// scans the list directly, and armorPoints and the armorTons setter rely on that scan.
    /// </summary>
    public Critical armorType
    {
        get
        {
            if (this._armorType != null && this._armorType.ownerVariant != this)
            {
                this._armorType = null;
                this._fetchBasics = false;
            }
            if (this._armorType == null)
            {
                this.FetchBasics();
            }
            return this._armorType;
        }
    }
    /// <summary>
    /// Rescans the criticals list, but only while _fetchBasics is set. Each matching critical
    /// overwrites its cache field, so if several criticals share a type, the last one in list order
    /// wins. Fields whose type is not found keep whatever they held before.
    /// </summary>
    private void FetchBasics()
    {
        if (this._fetchBasics)
        {
            LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    // Criticals that list another variant as their owner are ignored, which keeps
                    // the caches consistent with the ownership check in the getters.
                    if (critical.ownerVariant == this)
                    {
                        switch (critical.blueprint.specificType)
                        {
                        // These types are not cached here; actuators live in the per-limb
                        // dictionaries, and jump jets and heat sinks are counted by scanning.
                        case CriticalBlueprint.SpecificType.Actuator:
                        case CriticalBlueprint.SpecificType.JumpJet:
                        case CriticalBlueprint.SpecificType.HeatSink:
                        case CriticalBlueprint.SpecificType.TargetingComputer:
                        case CriticalBlueprint.SpecificType.ECM:
                            continue;
                        case CriticalBlueprint.SpecificType.Sensor:
                            this._sensors = critical;
                            continue;
                        case CriticalBlueprint.SpecificType.LifeSupport:
                            this._lifeSupport = critical;
                            continue;
                        case CriticalBlueprint.SpecificType.C3Master:
                            this._c3Master = critical;
                            continue;
                        case CriticalBlueprint.SpecificType.C3Slave:
                            this._c3Slave = critical;
                            continue;
                        case CriticalBlueprint.SpecificType.BAP:
                            this._activeProbe = critical;
                            continue;
                        case CriticalBlueprint.SpecificType.Cockpit:
                            this._cockpit = critical;
                            continue;
                        default:
                            // ModularArmor is handled in the default branch. Every other unlisted
                            // type is skipped.
                            if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                            {
                                this._armorType = critical;
                                continue;
                            }
                            continue;
                        }
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            // The flag is cleared only when a mech is attached. A variant being edited without a
            // mech therefore rescans on every getter call that finds a null cache.
            if (this.mechUser != null)
            {
                this._fetchBasics = false;
            }
        }
    }
    /// <summary>
    /// C3 slave critical. A stale entry is dropped, but unlike lifeSupport no rescan is requested,
    /// so FetchBasics refills the cache only if _fetchBasics is already set.
    /// </summary>
    public Critical c3Slave
    {
        get
        {
            if (this._c3Slave != null && this._c3Slave.ownerVariant != this)
            {
                this._c3Slave = null;
            }
            if (this._c3Slave == null)
            {
                this.FetchBasics();
            }
            return this._c3Slave;
        }
    }
    /// <summary>
    /// C3 master critical; it follows the same rules as c3Slave.
    /// </summary>
    public Critical c3Master
    {
        get
        {
            if (this._c3Master != null && this._c3Master.ownerVariant != this)
            {
                this._c3Master = null;
            }
            if (this._c3Master == null)
            {
                this.FetchBasics();
            }
            return this._c3Master;
        }
    }
    /// <summary>
    /// Lazily creates a hidden GameObject carrying a master-type C3Coms component. This happens
    /// only when the master critical exists, is functional and a mech is attached. If the critical
    /// later reads null, the object is destroyed and the field cleared. A critical that merely
    /// stops being functional keeps its existing object.
    /// </summary>
    public C3Coms c3MasterComs
    {
        get
        {
            Critical critical = this.c3Master;
            if (this._c3MasterComs == null)
            {
                if (critical != null && critical.functional && this.mechUser != null)
                {
                    this._c3MasterComs = new GameObject().AddComponent<C3Coms>();
                    this._c3MasterComs.owner = critical;
                    this._c3MasterComs.c3Type = C3Coms.C3Type.Master;
                }
            }
            else if (critical == null)
            {
                UnityEngine.Object.Destroy(this._c3MasterComs.gameObject);
                this._c3MasterComs = null;
            }
            return this._c3MasterComs;
        }
    }
    /// <summary>
    /// Slave counterpart of c3MasterComs, with the same create and destroy rules, using the C3
    /// slave critical and the Slave type.
    /// </summary>
    public C3Coms c3SlaveComs
    {
        get
        {
            Critical critical = this.c3Slave;
            if (this._c3SlaveComs == null)
            {
                if (critical != null && critical.functional && this.mechUser != null)
                {
                    this._c3SlaveComs = new GameObject().AddComponent<C3Coms>();
                    this._c3SlaveComs.owner = critical;
                    this._c3SlaveComs.c3Type = C3Coms.C3Type.Slave;
                }
            }
            else if (critical == null)
            {
                UnityEngine.Object.Destroy(this._c3SlaveComs.gameObject);
                this._c3SlaveComs = null;
            }
            return this._c3SlaveComs;
        }
    }
    /// <summary>
    /// Active-probe (BAP) critical, cached with the c3Slave rules: a stale entry is dropped without
    /// requesting a rescan.
    /// </summary>
    public Critical activeProbe
    {
        get
        {
            if (this._activeProbe != null && this._activeProbe.ownerVariant != this)
            {
                this._activeProbe = null;
            }
            if (this._activeProbe == null)
            {
                this.FetchBasics();
            }
            return this._activeProbe;
        }
    }
    /// <summary>
    /// FetchBasics never looks for the engine, so this field changes only through the setter. The
    /// getter returns null once the stored critical belongs to another variant, and the drop is
    /// permanent until the setter is used again.
    /// </summary>
    public Critical engine
    {
        get
        {
            if (this._engine != null && this._engine.ownerVariant != this)
            {
                this._engine = null;
            }
            return this._engine;
        }
        set
        {
            if (this._engine != value)
            {
                this._engine = value;
            }
        }
    }
	private Critical _lifeSupport;
	private Critical _sensors;
	private Critical _cockpit;
	private Critical _armorType;
    private Critical _c3Slave;
    private Critical _c3Master;
    private C3Coms _c3MasterComs;
    private C3Coms _c3SlaveComs;
    private Critical _activeProbe;
    private Critical _engine;
    public Critical gyro;
    public Critical masc;
    /// <summary>
    /// Actuators of each limb, keyed by blueprint id, so a limb holds at most one actuator per
    /// blueprint. The properties below create empty dictionaries on first access.
    /// </summary>
    private Dictionary<int, Critical> _actuatorsLA;
    private Dictionary<int, Critical> _actuatorsRA;
    private Dictionary<int, Critical> _actuatorsLL;
    private Dictionary<int, Critical> _actuatorsRL;
    /// <summary>
    /// Rebuilds all four actuator dictionaries from the criticals list. The fields are nulled first
    /// so the properties hand AddActuatorToLists fresh empty dictionaries; without that, actuators
    /// that were removed would linger.
    /// </summary>
    public void ActuatorsReset()
    {
        this._actuatorsLA = null;
        this._actuatorsRA = null;
        this._actuatorsLL = null;
        this._actuatorsRL = null;
        LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Critical critical = enumerator.Current;
                if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
                {
                    this.AddActuatorToLists(critical);
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
    }
    /// <summary>
    /// Removes by blueprint id, not by instance: any entry sharing the critical's blueprint id is
    /// removed. A null dictionary or a null critical is ignored.
    /// </summary>
    public static void RemoveFromDictionary(Critical crit, Dictionary<int, Critical> dict)
    {
        if (dict != null && crit != null && dict.ContainsKey(crit.blueprint.id))
        {
            dict.Remove(crit.blueprint.id);
        }
    }
    /// <summary>
    /// Tries all four limbs because the actuator's own part is not consulted. Reading the
    /// properties creates empty dictionaries for limbs that had none.
    /// </summary>
    public void RemoveActuatorFromLists(Critical actuator)
    {
        if (actuator != null && actuator.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
        {
            Variant.RemoveFromDictionary(actuator, this.actuatorsLA);
            Variant.RemoveFromDictionary(actuator, this.actuatorsRA);
            Variant.RemoveFromDictionary(actuator, this.actuatorsLL);
            Variant.RemoveFromDictionary(actuator, this.actuatorsRL);
        }
    }
    /// <summary>
    /// Files an actuator under its limb. Criticals that are not actuators are ignored.
    /// </summary>
    public void AddActuatorToLists(Critical actuator)
    {
        if (actuator != null && actuator.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator)
        {
            Dictionary<int, Critical> dictionary = null;
            Critical.MechPart mechPart = actuator.mechPart;
            // The 256 bit is cleared from mechPart before matching, so an actuator whose part
            // carries that bit still reaches its limb. Head and torso parts match no case, leave
            // dictionary null, and are dropped.
            switch (mechPart & ~(Critical.MechPart)256)
            {
            case Critical.MechPart.ArmL:
                dictionary = this.actuatorsLA;
                break;
            case Critical.MechPart.ArmR:
                dictionary = this.actuatorsRA;
                break;
            case Critical.MechPart.LegL:
                dictionary = this.actuatorsLL;
                break;
            case Critical.MechPart.LegR:
                dictionary = this.actuatorsRL;
                break;
            }
            // If the limb already holds this blueprint id, the first actuator stays and the new
            // one is ignored.
            if (dictionary != null && !dictionary.ContainsKey(actuator.blueprint.id))
            {
                dictionary.Add(actuator.blueprint.id, actuator);
            }
        }
    }
    /// <summary>
    /// Looks up the limb dictionaries in the fixed order LA, RA, LL, RL and returns the first one
    /// holding the blueprint id. An entry stored with a null value counts as absent. Returns null
    /// for a null blueprint or when no limb matches.
    /// </summary>
    public Dictionary<int, Critical> GetActuatorListFromBP(CriticalBlueprint cr)
    {
        if (cr != null)
        {
            Critical value;
            this.actuatorsLA.TryGetValue(cr.id, out value);
            if (value != null)
            {
                return this.actuatorsLA;
            }
            this.actuatorsRA.TryGetValue(cr.id, out value);
            if (value != null)
            {
                return this.actuatorsRA;
            }
            this.actuatorsLL.TryGetValue(cr.id, out value);
            if (value != null)
            {
                return this.actuatorsLL;
            }
            this.actuatorsRL.TryGetValue(cr.id, out value);
            if (value != null)
            {
                return this.actuatorsRL;
            }
            return null;
        }
        return null;
    }
    /// <summary>
    /// Each of the four limb properties creates its dictionary lazily, so callers never see null.
    /// </summary>
    public Dictionary<int, Critical> actuatorsLA
    {
        get
        {
            if (this._actuatorsLA == null)
            {
                this._actuatorsLA = new Dictionary<int, Critical>();
            }
            return this._actuatorsLA;
        }
    }
    public Dictionary<int, Critical> actuatorsRA
    {
        get
        {
            if (this._actuatorsRA == null)
            {
                this._actuatorsRA = new Dictionary<int, Critical>();
            }
            return this._actuatorsRA;
        }
    }
    public Dictionary<int, Critical> actuatorsLL
    {
        get
        {
            if (this._actuatorsLL == null)
            {
                this._actuatorsLL = new Dictionary<int, Critical>();
            }
            return this._actuatorsLL;
        }
    }
    public Dictionary<int, Critical> actuatorsRL
    {
        get
        {
            if (this._actuatorsRL == null)
            {
                this._actuatorsRL = new Dictionary<int, Critical>();
            }
            return this._actuatorsRL;
        }
    }
    /// <summary>
    /// Counts the functional actuators in one leg. Example: four leg actuators with one destroyed
    /// give 3. Arm or torso parts select no dictionary and return 0.
    /// </summary>
    public int WorkingLegActuators(Critical.MechPart part)
    {
        Dictionary<int, Critical> dictionary = null;
        switch (part)
        {
        case Critical.MechPart.LegL:
            dictionary = this.actuatorsLL;
            break;
        case Critical.MechPart.LegR:
            dictionary = this.actuatorsRL;
            break;
        }
        if (dictionary != null)
        {
            int num = 0;
            Dictionary<int, Critical>.ValueCollection.Enumerator enumerator = dictionary.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    if (critical.functional)
                    {
                        num++;
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            return num;
        }
        return 0;
    }
    /// <summary>
    /// Each ModularInternal critical adds min(1, critsAny): 1 when its blueprint occupies one or
    /// more slots, and critsAny itself (0) when it occupies none. The result counts occupying
    /// entries, not slots.
    /// </summary>
    public int internalCriticalCount
    {
        get
        {
            int num = 0;
            LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.ModularInternal)
                    {
                        num += Mathf.Min(1, critical.blueprint.critsAny);
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            return num;
        }
    }
    /// <summary>
    /// Same counting rule as internalCriticalCount, applied to ModularArmor criticals.
    /// </summary>
    public int armorCriticalCount
    {
        get
        {
            int num = 0;
            LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                    {
                        num += Mathf.Min(1, critical.blueprint.critsAny);
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            return num;
        }
    }
    /// <summary>
    /// Checks whether any part is over-filled. Each part's capacity is taken from
    /// DefaultCriticalSpace; the head and legs are queried without the variant, while torsos and
    /// arms are queried with it. Each critical then deducts its usage from every part whose bit it
    /// carries, and the property returns true as soon as any capacity drops below zero.
    /// </summary>
    public bool irregularCriticals
    {
        get
        {
            int num = Critical.DefaultCriticalSpace(Critical.MechPart.Head, null);
            int num2 = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoC, this);
            int num3 = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoL, this);
            int num4 = Critical.DefaultCriticalSpace(Critical.MechPart.TorsoR, this);
            int num5 = Critical.DefaultCriticalSpace(Critical.MechPart.ArmR, this);
            int num6 = Critical.DefaultCriticalSpace(Critical.MechPart.ArmL, this);
            int num7 = Critical.DefaultCriticalSpace(Critical.MechPart.LegL, null);
            int num8 = Critical.DefaultCriticalSpace(Critical.MechPart.LegR, null);
            LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Critical critical = enumerator.Current;
                    if ((critical.mechPart & Critical.MechPart.Head) != Critical.MechPart.None)
                    {
                        num -= critical.CriticalsUsedOnPart(Critical.MechPart.Head);
                        if (num < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.TorsoC) != Critical.MechPart.None)
                    {
                        num2 -= critical.CriticalsUsedOnPart(Critical.MechPart.TorsoC);
                        if (num2 < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.TorsoL) != Critical.MechPart.None)
                    {
                        // For side torsos and arms, one critical can deduct at most 10 slots. The
                        // head, centre torso and legs deduct uncapped. Example: with an arm
                        // capacity of 12, usages of 8 and 5 reach -1 and return true.
                        num3 -= Mathf.Min(10, critical.CriticalsUsedOnPart(Critical.MechPart.TorsoL));
                        if (num3 < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.TorsoR) != Critical.MechPart.None)
                    {
                        num4 -= Mathf.Min(10, critical.CriticalsUsedOnPart(Critical.MechPart.TorsoR));
                        if (num4 < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.ArmR) != Critical.MechPart.None)
                    {
                        num5 -= Mathf.Min(10, critical.CriticalsUsedOnPart(Critical.MechPart.ArmR));
                        if (num5 < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.ArmL) != Critical.MechPart.None)
                    {
                        num6 -= Mathf.Min(10, critical.CriticalsUsedOnPart(Critical.MechPart.ArmL));
                        if (num6 < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.LegL) != Critical.MechPart.None)
                    {
                        num7 -= critical.CriticalsUsedOnPart(Critical.MechPart.LegL);
                        if (num7 < 0)
                        {
                            return true;
                        }
                    }
                    if ((critical.mechPart & Critical.MechPart.LegR) != Critical.MechPart.None)
                    {
                        num8 -= critical.CriticalsUsedOnPart(Critical.MechPart.LegR);
                        if (num8 < 0)
                        {
                            return true;
                        }
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            if (num < 0)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Total of AvailableCriticalSpaceOnPart over all eight parts.
    /// </summary>
    public int freeCriticalSpace
    {
        get
        {
            int num = 0;
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.Head);
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoC);
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoR);
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.TorsoL);
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.ArmL);
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.ArmR);
            num += Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.LegL);
            return num + Critical.AvailableCriticalSpaceOnPart(this, Critical.MechPart.LegR);
        }
    }
    /// <summary>
    /// Extra heat-sink room inside the engine. It is EngineHeatsinksMax minus the blueprint's
    /// built-in count, less each HeatSink flagged extraEngineHeatsink. Example: a max of 12 and 10
    /// built in leave 2; with three flagged sinks the result is -1. Returns 0 without an engine.
    /// </summary>
    public int extraEngineHeatSinkSpaceAvailable
    {
        get
        {
            if (this.engine != null)
            {
                int num = Critical.EngineHeatsinksMax(this.engine.engineRate, this.engine.blueprint.engineHeatsinkCount) - this.engine.blueprint.engineHeatsinkCount;
                // Flagged sinks are subtracted only when there is positive room. With no room, the
                // non-positive difference is returned as is.
                if (num > 0)
                {
                    LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            Critical critical = enumerator.Current;
                            if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink && critical.extraEngineHeatsink)
                            {
                                num--;
                            }
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }
                }
                return num;
            }
            return 0;
        }
    }
    private Dictionary<int, Weapon> _weapons;
    /// <summary>
    /// Weapons keyed by an int index. The dictionary is created on first access.
    /// </summary>
    public Dictionary<int, Weapon> weapons
    {
        get
        {
            if (this._weapons == null)
            {
                this._weapons = new Dictionary<int, Weapon>();
            }
            return this._weapons;
        }
    }
    private Weapon _currentWeapon;
    /// <summary>
    /// When nothing has been selected and weapons exist, the getter falls back to the weapon under
    /// key 0 and remembers it. The setter accepts null, which makes the next read fall back again.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            if (this._currentWeapon == null && this.weapons != null && this.weapons.Count > 0)
            {
                this._currentWeapon = this.weapons[0];
            }
            return this._currentWeapon;
        }
        set
        {
            this._currentWeapon = value;
        }
    }
    private int _tonnage;
    private bool _tonnageSet;
    /// <summary>
    /// Computed once from TonnageFromDFN, rounded to an int, then cached. While no definition is
    /// assigned it returns 0 and retries on the next read. Changing chassis or mechDefinition after
    /// the first successful read does not update it.
    /// </summary>
    public int tonnage
    {
        get
        {
            if (!this._tonnageSet && this.mechDefinition != null)
            {
                this._tonnage = Mathf.RoundToInt(Mech.TonnageFromDFN(this.chassis, this.mechDefinition));
                this._tonnageSet = true;
            }
            return this._tonnage;
        }
    }
    /// <summary>
    /// Definition looked up from the chassis in the constructor; mechWeight and tonnage read from
    /// it.
    /// </summary>
    public ZMechDFN mechDefinition;
    public Mech.Chassis chassis;
    /// <summary>
    /// Starts true so the first vital-component lookup scans the list.
    /// </summary>
    private bool _fetchBasics = true;
    /// <summary>
    /// Builds a default loadout. The chassis and definition come first because tonnage, and with it
    /// the default internals, depend on them. Internals must exist before any armor is placed,
    /// because SetArmor_Total rejects amounts above the internal-based caps. With
    /// autoVitalCriticals false, only the internals are set up.
    /// </summary>
    public Variant(Mech.Chassis chas, bool autoVitalCriticals = true)
    {
        this.chassis = chas;
        this.mechDefinition = Mech.GetMechDFN(this.chassis);
        if (autoVitalCriticals)
        {
            // This critical is added to TorsoC before the internals are set; the remaining
            // defaults are added afterwards to AutoFixed slots.
            Critical.Add(this, Main.vault.GetFromID(611), Critical.MechPart.TorsoC, true);
        }
        Critical.MechPart mechPart = Critical.MechPart.Head;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.TorsoC;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.TorsoL;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.TorsoR;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.ArmL;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.ArmR;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.LegL;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        mechPart = Critical.MechPart.LegR;
        this.SetInternals_Total(mechPart, Mech.Internals_Defaults(this.tonnage, mechPart));
        if (autoVitalCriticals)
        {
            Critical.Add(this, Main.vault.GetFromID(513), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(507), Critical.MechPart.AutoFixed, true);
            // engine must be non-null here, or this assignment throws. In this class only the
            // engine setter stores it.
            this.engine.engineRate = 250;
            // Adds each id from 522 through 537 except 528 and 529, which is 14 criticals.
            for (int i = 522; i < 538; i++)
            {
                if (i != 528 && i != 529)
                {
                    Critical.Add(this, Main.vault.GetFromID(i), Critical.MechPart.AutoFixed, true);
                }
            }
            Critical.Add(this, Main.vault.GetFromID(517), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(518), Critical.MechPart.AutoFixed, true);
            Critical.Add(this, Main.vault.GetFromID(519), Critical.MechPart.AutoFixed, true);
            Critical.ArmorInternalCriticalInstall(Main.vault.GetFromID(602), this);
            // armorTons is assigned after the install call because the setter ignores the value
            // while CurrentArmorType finds no ModularArmor critical. The points that assignment
            // creates land in the None pool and are then spread by AutoDistributeArmorPoints.
            this.armorTons = 8f;
            this.AutoDistributeArmorPoints();
        }
    }
    /// <summary>
    /// Maps a torso armor location to its opposite facing, front to rear and rear to front.
    /// Non-torso locations give None.
    /// </summary>
    public static Critical.ArmorPointLocation WhichRearFrontTorso(Critical.ArmorPointLocation torso)
    {
        switch (torso)
        {
        case Critical.ArmorPointLocation.TorsoC:
            return Critical.ArmorPointLocation.TorsoC_B;
        case Critical.ArmorPointLocation.TorsoC_B:
            return Critical.ArmorPointLocation.TorsoC;
        case Critical.ArmorPointLocation.TorsoL:
            return Critical.ArmorPointLocation.TorsoL_B;
        case Critical.ArmorPointLocation.TorsoR:
            return Critical.ArmorPointLocation.TorsoR_B;
        case Critical.ArmorPointLocation.TorsoL_B:
            return Critical.ArmorPointLocation.TorsoL;
        case Critical.ArmorPointLocation.TorsoR_B:
            return Critical.ArmorPointLocation.TorsoR;
        default:
            return Critical.ArmorPointLocation.None;
        }
    }
    /// <summary>
    /// Sets all eleven placed locations to 0 and puts the whole armorPoints pool into None. This
    /// also guarantees every location has an entry, which the indexers in AddArmor_Damage and the
    /// VariantMini conversion rely on. The Set call keeps existing damage values.
    /// </summary>
    public void ResetArmorPoints()
    {
        this.SetArmor_Total(Critical.ArmorPointLocation.Head, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.TorsoC, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.TorsoL, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.TorsoR, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.ArmL, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.ArmR, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.LegL, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.LegR, 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.None, (float)this.armorPoints);
    }
    /// <summary>
    /// Round-robin fill. Each pass gives one point to every front location still below its cap,
    /// skipping None and the rear torsos, until the pool is empty or a pass places nothing.
    /// Example: 16 points over the 8 front locations take two passes and give each location 2. Any
    /// leftover points return to None.
    /// </summary>
    public void AutoDistributeArmorPoints()
    {
        this.ResetArmorPoints();
        float num = this.armor[Critical.ArmorPointLocation.None].total;
        bool flag;
        do
        {
            flag = false;
            Dictionary<Critical.ArmorPointLocation, FloatPair>.Enumerator enumerator = this.armor.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Critical.ArmorPointLocation, FloatPair> keyValuePair = enumerator.Current;
                    switch (keyValuePair.Key)
                    {
                    case Critical.ArmorPointLocation.None:
                    case Critical.ArmorPointLocation.TorsoL_B:
                    case Critical.ArmorPointLocation.TorsoC_B:
                    case Critical.ArmorPointLocation.TorsoR_B:
                        continue;
                    }
                    // Points are taken in dictionary enumeration order, so when the pool runs out
                    // mid-pass, the locations enumerated first get the extra point.
                    if (num > 0f && (float)this.MaxAllowedArmorPoints(keyValuePair.Key) > keyValuePair.Value.total)
                    {
                        keyValuePair.Value.total += 1f;
                        num -= 1f;
                        flag = true;
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
        }
        while (flag && num > 0f);
        this.SetArmor_Total(Critical.ArmorPointLocation.None, num);
    }
    /// <summary>
    /// floor(2 × armorTons × the armor blueprint's multiplier). For 8 tons, a multiplier of 1.0
    /// gives 16 and a multiplier of 1.12 gives floor(17.92) = 17. Without a ModularArmor critical
    /// it returns 0.
    /// </summary>
    public int armorPoints
    {
        get
        {
            CriticalBlueprint criticalBlueprint = this.CurrentArmorType();
            if (criticalBlueprint != null)
            {
                float armorTonMultiplier = criticalBlueprint.armorTonMultiplier;
                return Mathf.FloorToInt(2f * this.armorTons * armorTonMultiplier);
            }
            return 0;
        }
    }
    private float _armorTons;
    /// <summary>
    /// The setter ignores an unchanged value, a negative value, and any value while no armor type
    /// is installed; in that last case _armorTons keeps its old value. After a change it refreshes
    /// the mech-lab armor sliders if that UI exists.
    /// </summary>
    public float armorTons
    {
        get
        {
            return this._armorTons;
        }
        set
        {
            if (value != this._armorTons && value >= 0f)
            {
                CriticalBlueprint criticalBlueprint = this.CurrentArmorType();
                if (criticalBlueprint != null)
                {
                    float armorTonMultiplier = criticalBlueprint.armorTonMultiplier;
                    int num = Mathf.FloorToInt(2f * value * armorTonMultiplier);
                    int num2 = Mathf.FloorToInt(2f * this._armorTons * armorTonMultiplier);
                    if (value > this._armorTons)
                    {
                        // An increase adds the point difference to the None pool and leaves the
                        // placed locations alone. Example: 8 to 9 tons at a multiplier of 1 adds 2
                        // points to the pool.
                        this.SetArmor_Total(Critical.ArmorPointLocation.None, this.GetArmor_Total(Critical.ArmorPointLocation.None) + (float)(num - num2));
                    }
                    else
                    {
                        // A decrease removes points one at a time: from the None pool while it is
                        // positive, then, once the pool reads empty at the start of a pass, one
                        // point from each location that still has points, in dictionary order.
                        // Example: 16 to 14 points with 1 in the pool takes that 1 from None, then
                        // 1 from the first location with armor.
                        int num3 = num2 - num;
                        bool flag;
                        do
                        {
                            if (num3 <= 0)
                            {
                                break;
                            }
                            float armor_Total = this.GetArmor_Total(Critical.ArmorPointLocation.None);
                            flag = false;
                            foreach (KeyValuePair<Critical.ArmorPointLocation, FloatPair> current in this.armor)
                            {
                                // armor_Total is read once per pass, so while the pool has points,
                                // a pass touches only the None entry.
                                if ((armor_Total > 0f && current.Key == Critical.ArmorPointLocation.None) || armor_Total <= 0f)
                                {
                                    if (num3 > 0 && current.Value.total > 0f)
                                    {
                                        current.Value.total -= 1f;
                                        num3--;
                                        flag = true;
                                    }
                                }
                            }
                        }
                        while (flag);
                    }
                    this._armorTons = value;
                    if (MainUI.mainUI.mechLab != null && MainUI.mainUI.mechLab.armorUI != null)
                    {
                        MainUI.mainUI.mechLab.armorUI.RefreshPointsSliders();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the blueprint of the first ModularArmor critical in list order, or null when there
    /// is none.
    /// </summary>
    public CriticalBlueprint CurrentArmorType()
    {
        LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Critical critical = enumerator.Current;
                if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                {
                    return critical.blueprint;
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        return null;
    }
    private Dictionary<Critical.ArmorPointLocation, FloatPair> _armor;
    public Dictionary<Critical.ArmorPointLocation, FloatPair> armor
    {
        get
        {
            if (this._armor == null)
            {
                this._armor = new Dictionary<Critical.ArmorPointLocation, FloatPair>();
            }
            return this._armor;
        }
    }
    /// <summary>
    /// Amounts above MaxAllowedArmorPoints are silently ignored. Example: an arm with 10 internal
    /// points accepts up to 20 and rejects 21. Existing damage is kept, and None accepts any
    /// amount.
    /// </summary>
    public void SetArmor_Total(Critical.ArmorPointLocation part, float amount)
    {
        if ((float)this.MaxAllowedArmorPoints(part) >= amount)
        {
            if (!this.armor.ContainsKey(part))
            {
                this.armor.Add(part, new FloatPair(amount, 0f));
            }
            else
            {
                this.armor[part].Set(amount, this.armor[part].damage);
            }
        }
    }
    /// <summary>
    /// Reading a missing location inserts a zero entry for it as a side effect.
    /// </summary>
    public float GetArmor_Total(Critical.ArmorPointLocation part)
    {
        if (!this.armor.ContainsKey(part))
        {
            this.armor.Add(part, new FloatPair(0f, 0f));
        }
        return this.armor[part].total;
    }
    /// <summary>
    /// Same side effect as GetArmor_Total: a missing location gets a zero entry.
    /// </summary>
    public float GetDamage_Total(Critical.ArmorPointLocation part)
    {
        if (!this.armor.ContainsKey(part))
        {
            this.armor.Add(part, new FloatPair(0f, 0f));
        }
        return this.armor[part].damage;
    }
    /// <summary>
    /// Does nothing for a missing location and does not clamp the amount against the total.
    /// </summary>
    public void SetArmor_Damage(Critical.ArmorPointLocation part, float amount)
    {
        if (this.armor.ContainsKey(part))
        {
            this.armor[part].Set(this.armor[part].total, amount);
        }
    }
    /// <summary>
    /// Applies a hit to one armor location. The part of the amount that the armor could not absorb
    /// goes to the internals, is passed to a neighbouring location, or is lost. The method then may
    /// roll for critical hits. A location with no entry ignores the hit entirely.
    /// </summary>
    public void AddArmor_Damage(Critical.ArmorPointLocation part, float amount, bool overflowToInternals = true)
    {
        // In networked play, only the local player's mech strips parts and rolls criticals.
        // Offline, or without a mech, both always happen. Armor and internal damage numbers are
        // applied either way.
        bool flag = true;
        if (this.mechUser != null && Main.reader.networked)
        {
            flag = this.mechUser.networkedLocalPlayer;
        }
        if (this.armor.ContainsKey(part))
        {
            FloatPair floatPair = this.armor[part];
            float damage = floatPair.damage;
            // Armor takes damage only while some remains, clamped to [0, total]. An amount
            // arriving after the armor is already gone is treated entirely as overflow.
            if (floatPair.damage < floatPair.total)
            {
                floatPair.damage += amount;
                floatPair.damage = Mathf.Clamp(floatPair.damage, 0f, floatPair.total);
            }
            float num = floatPair.damage - damage;
            // num is the overflow, amount minus what the armor absorbed. Example: total 10, damage
            // 7 and an amount of 5 absorb 3 and leave 2.
            num = amount - num;
            if (num > 0f)
            {
                bool flag2 = false;
                Critical.MechPart mechpart = Variant.ArmorPointToMechpart(part);
                // With overflowToInternals set, the overflow hits this part's internal structure
                // while any remains; once that structure is gone, the overflow is passed on
                // instead.
                if (overflowToInternals)
                {
                    if (this.GetInternals_Damage(mechpart) < this.GetInternals_Total(mechpart))
                    {
                        int num2 = 0;
                        // An overflow of 0.5 or more is rounded directly. Smaller amounts build up
                        // in internalDamage_smallDosage until they reach 0.5. Example: 0.3 + 0.3 =
                        // 0.6 becomes 1 point. Mathf.RoundToInt rounds halves to even, so exactly
                        // 0.5 yields 0 and 1.5 yields 2.
                        if (num >= 0.5f)
                        {
                            num2 = Mathf.RoundToInt(num);
                        }
                        else
                        {
                            float num3 = this.internals[mechpart].internalDamage_smallDosage;
                            num3 += num;
                            if (num3 >= 0.5f)
                            {
                                num2 = Mathf.RoundToInt(num3);
                                this.internals[mechpart].internalDamage_smallDosage = 0f;
                            }
                            else
                            {
                                this.internals[mechpart].internalDamage_smallDosage = num3;
                            }
                        }
                        // Clamped to the structure left, so internal damage never exceeds its
                        // total.
                        int num4 = Mathf.Clamp(num2, 0, this.internals[mechpart].total - this.internals[mechpart].damage);
                        this.internals[mechpart].damage += num4;
                        // When the structure is destroyed, every critical in the part is stripped
                        // with forced hits. Losing a side torso also strips the arm on that side,
                        // without forced hits.
                        if (this.GetInternals_Damage(mechpart) >= this.GetInternals_Total(mechpart) && flag)
                        {
                            this.PartCriticalStrip(mechpart, true);
                            if (mechpart == Critical.MechPart.TorsoL)
                            {
                                this.PartCriticalStrip(Critical.MechPart.ArmL, false);
                            }
                            else if (mechpart == Critical.MechPart.TorsoR)
                            {
                                this.PartCriticalStrip(Critical.MechPart.ArmR, false);
                            }
                        }
                    }
                    else
                    {
                        flag2 = true;
                    }
                }
                else
                {
                    // Without internal overflow, the hit passes on by default. For front
                    // locations, a CASE critical anywhere in the same part stops it; rear armor
                    // always passes on.
                    flag2 = true;
                    if (!Variant.BackArmor(part))
                    {
                        LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                Critical critical = enumerator.Current;
                                if ((critical.mechPart & mechpart) != Critical.MechPart.None && critical.blueprint.specificType == CriticalBlueprint.SpecificType.CASE)
                                {
                                    flag2 = false;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }
                    }
                }
                if (flag2)
                {
                    // Transfer targets: the side torsos and the rear centre torso pass to the
                    // centre torso, and the rear side torsos and arms pass to their side torso.
                    // The head, legs and None have no target and go on to the critical roll.
                    Critical.ArmorPointLocation armorPointLocation = Critical.ArmorPointLocation.None;
                    switch (part)
                    {
                    case Critical.ArmorPointLocation.TorsoL:
                    case Critical.ArmorPointLocation.TorsoC_B:
                    case Critical.ArmorPointLocation.TorsoR:
                        armorPointLocation = Critical.ArmorPointLocation.TorsoC;
                        break;
                    case Critical.ArmorPointLocation.TorsoC:
                    {
                        // The centre torso splits its overflow into fifths for the head, both side
                        // torsos and both legs. Example: 10 points give 2 to each of those
                        // locations that still has armor. The method then returns without a
                        // critical roll here.
                        float amount2 = num / 5f;
                        armorPointLocation = Critical.ArmorPointLocation.Head;
                        if (this.armor[armorPointLocation].damage < this.armor[armorPointLocation].total)
                        {
                            this.AddArmor_Damage(armorPointLocation, amount2, overflowToInternals);
                        }
                        armorPointLocation = Critical.ArmorPointLocation.TorsoL;
                        if (this.armor[armorPointLocation].damage < this.armor[armorPointLocation].total)
                        {
                            this.AddArmor_Damage(armorPointLocation, amount2, overflowToInternals);
                        }
                        armorPointLocation = Critical.ArmorPointLocation.TorsoR;
                        if (this.armor[armorPointLocation].damage < this.armor[armorPointLocation].total)
                        {
                            this.AddArmor_Damage(armorPointLocation, amount2, overflowToInternals);
                        }
                        armorPointLocation = Critical.ArmorPointLocation.LegL;
                        if (this.armor[armorPointLocation].damage < this.armor[armorPointLocation].total)
                        {
                            this.AddArmor_Damage(armorPointLocation, amount2, overflowToInternals);
                        }
                        armorPointLocation = Critical.ArmorPointLocation.LegR;
                        if (this.armor[armorPointLocation].damage < this.armor[armorPointLocation].total)
                        {
                            this.AddArmor_Damage(armorPointLocation, amount2, overflowToInternals);
                        }
                        return;
                    }
                    case Critical.ArmorPointLocation.TorsoL_B:
                    case Critical.ArmorPointLocation.ArmL:
                        armorPointLocation = Critical.ArmorPointLocation.TorsoL;
                        break;
                    case Critical.ArmorPointLocation.TorsoR_B:
                    case Critical.ArmorPointLocation.ArmR:
                        armorPointLocation = Critical.ArmorPointLocation.TorsoR;
                        break;
                    }
                    // With a target, the method returns even when the target's armor is already
                    // full of damage; in that case the overflow is dropped and no critical roll
                    // happens at this location.
                    if (armorPointLocation != Critical.ArmorPointLocation.None)
                    {
                        if (this.armor[armorPointLocation].damage < this.armor[armorPointLocation].total)
                        {
                            this.AddArmor_Damage(armorPointLocation, num, overflowToInternals);
                        }
                        return;
                    }
                }
            }
            // Rolls only when this hit added armor damage or the armor was already gone before it.
            // A zero hit on intact armor rolls nothing.
            if ((floatPair.damage > damage && damage < floatPair.total) || damage >= floatPair.total)
            {
                if (flag)
                {
                    // Random.Range with int bounds excludes the upper bound, so each die is 1 to
                    // 6.
                    int num5 = UnityEngine.Random.Range(1, 7);
                    int num6 = UnityEngine.Random.Range(1, 7);
                    if (floatPair.damage < floatPair.total)
                    {
                        // While armor remains, only a roll of 2 (1 chance in 36) causes one
                        // critical.
                        if (num5 + num6 == 2)
                        {
                            this.CriticalHit_Random(part, amount);
                        }
                    }
                    else
                    {
                        // Once armor is breached: 8 or 9 (9 in 36) cause one critical, 10 or 11 (5
                        // in 36) two, and 12 (1 in 36) three, or a full strip for the front side
                        // torsos. A roll of 2 to 7 causes none.
                        switch (num5 + num6)
                        {
                        case 8:
                        case 9:
                            this.CriticalHit_Random(part, amount);
                            break;
                        case 10:
                        case 11:
                            this.CriticalHit_Random(part, amount);
                            this.CriticalHit_Random(part, amount);
                            break;
                        case 12:
                            if (part == Critical.ArmorPointLocation.TorsoL || part == Critical.ArmorPointLocation.TorsoR)
                            {
                                this.PartCriticalStrip(Variant.ArmorPointToMechpart(part), false);
                                return;
                            }
                            this.CriticalHit_Random(part, amount);
                            this.CriticalHit_Random(part, amount);
                            this.CriticalHit_Random(part, amount);
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// True only for the three rear torso locations.
    /// </summary>
    internal static bool BackArmor(Critical.ArmorPointLocation part)
    {
        return part == Critical.ArmorPointLocation.TorsoL_B || part == Critical.ArmorPointLocation.TorsoC_B || part == Critical.ArmorPointLocation.TorsoR_B;
    }
    /// <summary>
    /// Marks every critical carrying the part's bit as blownOff. When doCriticalHits is set, each
    /// one's hits are raised to at least criticalHitMultiplier. PartBlowOff is called from inside
    /// the loop, so an arm with no criticals is not visually removed. For torsos and the head,
    /// PartBlownOff stays false and PartBlowOff is called for each critical, doing nothing for
    /// those parts.
    /// </summary>
    public void PartCriticalStrip(Critical.MechPart part, bool doCriticalHits = false)
    {
        LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Critical critical = enumerator.Current;
                if ((critical.mechPart & part) != Critical.MechPart.None)
                {
                    if (doCriticalHits)
                    {
                        critical.hits = Mathf.Max((float)Critical.criticalHitMultiplier, critical.hits);
                    }
                    critical.blownOff = true;
                    if (!this.PartBlownOff(part))
                    {
                        this.PartBlowOff(part);
                    }
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
    }
    private Dictionary<int, Critical> _orderedCriticals;
    /// <summary>
    /// Snapshot mapping list position to critical, built on the first read while the list is
    /// non-empty, and never rebuilt here. Criticals added or removed later are not reflected in it.
    /// It stays null if first read while the list is empty.
    /// </summary>
    public Dictionary<int, Critical> orderedCriticals
    {
        get
        {
            if (this.criticals != null && this.criticals.Count > 0 && this._orderedCriticals == null)
            {
                this._orderedCriticals = new Dictionary<int, Critical>();
                int num = 0;
                LinkedList<Critical>.Enumerator enumerator = this.criticals.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        Critical critical = enumerator.Current;
                        this._orderedCriticals.Add(num, critical);
                        num++;
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
            }
            return this._orderedCriticals;
        }
    }
    /// <summary>
    /// Gathers the functional criticals whose part matches the armor location (rear torso locations
    /// map to the same torso) and picks one uniformly. The chosen critical gains ceil(damage) hits;
    /// for example, 2.3 adds 3. With no candidates, nothing happens.
    /// </summary>
    public void CriticalHit_Random(Critical.ArmorPointLocation part, float damage)
    {
        List<KeyValuePair<int, Critical>> list = null;
        Dictionary<int, Critical>.Enumerator enumerator = this.orderedCriticals.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, Critical> current = enumerator.Current;
                Critical value = current.Value;
                if ((value.mechPart & Variant.ArmorPointToMechpart(part)) != Critical.MechPart.None && value.functional)
                {
                    if (list == null)
                    {
                        list = new List<KeyValuePair<int, Critical>>();
                    }
                    list.Add(current);
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        if (list != null)
        {
            int index = UnityEngine.Random.Range(0, list.Count);
            KeyValuePair<int, Critical> keyValuePair = list[index];
            Critical value2 = keyValuePair.Value;
            if (value2 != null)
            {
                value2.hits += (float)Mathf.CeilToInt(damage);
            }
        }
    }
    /// <summary>
    /// None is unlimited. The head allows 3 × its internals, and every other location 2 × the
    /// internals of its part. Front and rear torso are each capped separately. Example: a centre
    /// torso with 16 internals allows up to 32 on the front and up to 32 on the rear.
    /// </summary>
    public int MaxAllowedArmorPoints(Critical.ArmorPointLocation part)
    {
        switch (part)
        {
        case Critical.ArmorPointLocation.None:
            return 2147483647;
        case Critical.ArmorPointLocation.Head:
            return this.GetInternals_Total(Variant.ArmorPointToMechpart(part)) * 3;
        default:
            return this.GetInternals_Total(Variant.ArmorPointToMechpart(part)) * 2;
        }
    }
    /// <summary>
    /// Rear torso locations map to their torso. None and any unlisted value map to Head.
    /// </summary>
    public static Critical.MechPart ArmorPointToMechpart(Critical.ArmorPointLocation part)
    {
        switch (part)
        {
        case Critical.ArmorPointLocation.Head:
            return Critical.MechPart.Head;
        case Critical.ArmorPointLocation.TorsoC:
        case Critical.ArmorPointLocation.TorsoC_B:
            return Critical.MechPart.TorsoC;
        case Critical.ArmorPointLocation.TorsoL:
        case Critical.ArmorPointLocation.TorsoL_B:
            return Critical.MechPart.TorsoL;
        case Critical.ArmorPointLocation.TorsoR:
        case Critical.ArmorPointLocation.TorsoR_B:
            return Critical.MechPart.TorsoR;
        case Critical.ArmorPointLocation.ArmL:
            return Critical.MechPart.ArmL;
        case Critical.ArmorPointLocation.ArmR:
            return Critical.MechPart.ArmR;
        case Critical.ArmorPointLocation.LegL:
            return Critical.MechPart.LegL;
        case Critical.ArmorPointLocation.LegR:
            return Critical.MechPart.LegR;
        default:
            return Critical.MechPart.Head;
        }
    }
    private Dictionary<Critical.MechPart, IntergerPair> _internals;
    /// <summary>
    /// Internal structure per part, as integer total/damage pairs; internalDamage_smallDosage on
    /// each pair holds the leftover fractional overflow.
    /// </summary>
    public Dictionary<Critical.MechPart, IntergerPair> internals
    {
        get
        {
            if (this._internals == null)
            {
                this._internals = new Dictionary<Critical.MechPart, IntergerPair>();
            }
            return this._internals;
        }
    }
    /// <summary>
    /// Creates the entry or replaces its total while keeping its existing damage.
    /// </summary>
    public void SetInternals_Total(Critical.MechPart part, int amount)
    {
        if (!this.internals.ContainsKey(part))
        {
            this.internals.Add(part, new IntergerPair(amount, 0));
        }
        else
        {
            this.internals[part].Set(amount, this.internals[part].damage);
        }
    }
    /// <summary>
    /// Reading a missing part inserts a zero entry, so the total read is 0; MaxAllowedArmorPoints
    /// then caps that part's armor at 0.
    /// </summary>
    public int GetInternals_Total(Critical.MechPart part)
    {
        if (!this.internals.ContainsKey(part))
        {
            this.internals.Add(part, new IntergerPair(0, 0));
        }
        return this.internals[part].total;
    }
    public int GetInternals_Damage(Critical.MechPart part)
    {
        if (!this.internals.ContainsKey(part))
        {
            this.internals.Add(part, new IntergerPair(0, 0));
        }
        return this.internals[part].damage;
    }
    /// <summary>
    /// Does nothing for a missing part and does not clamp against the total.
    /// </summary>
    public void SetInternals_Damage(Critical.MechPart part, int amount)
    {
        if (this.internals.ContainsKey(part))
        {
            this.internals[part].Set(this.internals[part].total, amount);
        }
    }
    private LinkedList<Critical> _criticals;
    /// <summary>
    /// Created on first access. The scans throughout this class iterate it in insertion order.
    /// </summary>
    public LinkedList<Critical> criticals
    {
        get
        {
            if (this._criticals == null)
            {
                this._criticals = new LinkedList<Critical>();
            }
            return this._criticals;
        }
    }
    /// <summary>
    /// Converts to VariantMini. It copies the name, description and chassis, the criticals
    /// converted one by one in list order, armorTons, and the twelve armor entries. All twelve
    /// armor locations must already have entries (ResetArmorPoints creates them), because they are
    /// read with the indexer. Internals, weapons and blown-off flags are not carried over. A null
    /// variant gives null.
    /// </summary>
    public static implicit operator VariantMini (Variant v)
    {
        if (v != null)
        {
            VariantMini newMini = new VariantMini();
            newMini.name = v.name;
            newMini.description = v.description;
            newMini.criticals = new CriticalMini[v.criticals.Count];
            newMini.chassis = v.chassis;
            int arrayPos = 0;
            foreach (Critical crit in v.criticals)
            {
                newMini.criticals[arrayPos] = (CriticalMini)crit;
                arrayPos++;
            }
            newMini.armorTons = v.armorTons;
            if (v.armor != null)
            {
                // Each armor entry is taken through Copy() instead of being assigned directly.
                newMini.armorNone = v.armor[Critical.ArmorPointLocation.None].Copy();
                newMini.armorHead = v.armor[Critical.ArmorPointLocation.Head].Copy();
                newMini.armorTorsoC = v.armor[Critical.ArmorPointLocation.TorsoC].Copy();
                newMini.armorTorsoC_B = v.armor[Critical.ArmorPointLocation.TorsoC_B].Copy();
                newMini.armorTorsoL = v.armor[Critical.ArmorPointLocation.TorsoL].Copy();
                newMini.armorTorsoL_B = v.armor[Critical.ArmorPointLocation.TorsoL_B].Copy();
                newMini.armorTorsoR = v.armor[Critical.ArmorPointLocation.TorsoR].Copy();
                newMini.armorTorsoR_B = v.armor[Critical.ArmorPointLocation.TorsoR_B].Copy();
                newMini.armorArmL = v.armor[Critical.ArmorPointLocation.ArmL].Copy();
                newMini.armorLegL = v.armor[Critical.ArmorPointLocation.LegL].Copy();
                newMini.armorArmR = v.armor[Critical.ArmorPointLocation.ArmR].Copy();
                newMini.armorLegR = v.armor[Critical.ArmorPointLocation.LegR].Copy();
            }
            else
            {
                newMini.armorNone = new FloatPair(0,0);
                newMini.armorHead = new FloatPair(0, 0);
                newMini.armorTorsoC = new FloatPair(0, 0);
                newMini.armorTorsoC_B = new FloatPair(0, 0);
                newMini.armorTorsoL = new FloatPair(0, 0);
                newMini.armorTorsoL_B = new FloatPair(0, 0);
                newMini.armorTorsoR = new FloatPair(0, 0);
                newMini.armorTorsoR_B = new FloatPair(0, 0);
                newMini.armorArmL = new FloatPair(0, 0);
                newMini.armorLegL = new FloatPair(0, 0);
                newMini.armorArmR = new FloatPair(0, 0);
                newMini.armorLegR = new FloatPair(0, 0);
            }
            return newMini;
        }
        return null;
    }
}
