/*
 * Receives hits on one mech collider piece, turns them into armor damage at a location on the
 * owning mech, and batches them for network sending. Damage first scales the damage by the global
 * multiplier and by the armor's reactive type, then adds heat. It picks the armor location from
 * onPart; for the centre torso, it uses the slice and half of the piece's bounds that hold the
 * point. It then applies the damage and the impact force. Hits to broadcast are summed per weapon
 * and location in accumulatedHits, which FixedUpdate flushes to the network every ninth fixed step
 * and then clears.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitColliderPart : MonoBehaviour
{
    /// <summary>
    /// Set by UnitColliderManager.PreparePiece: the body transform this piece follows and the
    /// manager that built it.
    /// </summary>
    public Transform referencedTransform;
    public UnitColliderManager owner;
    /// <summary>
    /// part is set by the manager after creation. The bounds below stay default except on the torso
    /// piece, where the manager's Start fills them with the three slices of the torso collider in
    /// local space.
    /// </summary>
    public Critical.MechPart part;

    //Bounds which help us determine where we hit
    public Bounds left;
    public Bounds center;
    public Bounds right;

    /// <summary>
    /// Resolved through the manager on each access and null when no manager is set; Damage relies
    /// on it being non-null.
    /// </summary>
    public Mech mechOwner
    {
        get
        {
            if (owner != null)
            {
                return owner.mechOwner;
            }
            return null;
        }
    }

    /// <summary>
    /// Damage the torso with this localized point, which will determine where armor is lost
    /// </summary>
    public void Damage(Weapon fromWeapon, float damage, float heat, Vector3 knockVector, Critical.MechPart onPart, Vector3 localizedPoint, bool broadcast = true, bool overflowToInternals = true)
    {
        // realLocation stays None unless a location is chosen below, and None later suppresses
        // both the impact force and broadcasting.
        Critical.ArmorPointLocation realLocation = Critical.ArmorPointLocation.None;
        damage *= Main.damageMultiplier;

        Critical pole = mechOwner.variant.armorType;

        // Reactive reduction applies only when the mech has an armor type and the hit comes from a
        // weapon with a crit; the armor blueprint's customInt2 picks the kind. Example: damage 10,
        // multiplier 1, customInt2 1 and a laser give 5; customInt2 3 halves every such hit
        // regardless of weapon type.
        if (pole != null && fromWeapon != null && fromWeapon.crit != null)
        {
            switch (pole.blueprint.customInt2) //non vanilla but customargs
            {
                case 1:
                    {
                        if (fromWeapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser)
                            damage *= 0.5f; //0.5x damage from lasers, light reactive armor
                    }
                    break;
                case 2:
                    {
                        if (fromWeapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.GaussCannon ||
                            fromWeapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.BulletCannon ||
                            fromWeapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileAmmo)
                            damage *= 0.5f; //0.5x damage from gun or ammo, ballistic reactive armor
                    }
                    break;
                case 3:
                    {
                        //0.5x damage from all reactive armor
                        damage *= 0.5f;
                    }
                    break;
                default:
                    break;
            }
        }

        // Heat is added before the location is resolved, so it still applies when a centre-torso
        // hit misses all three slices.
        mechOwner.heat += heat * Main.heatMultiplier;

        switch (onPart)
        {
            case Critical.MechPart.TorsoC:
                {
                    // Slices are tested left, center, right, so a point in an overlap goes to the
                    // first match, and a point in none leaves realLocation at None with no armor
                    // damage. Within a slice, the rear location is chosen when the point also lies
                    // in that slice's RearBounds.
                    if (left.Contains(localizedPoint))
                    {
                        if (RearContains(left, localizedPoint))
                            realLocation = Critical.ArmorPointLocation.TorsoL_B;
                        else
                            realLocation = Critical.ArmorPointLocation.TorsoL;
                        mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                    }
                    else if (center.Contains(localizedPoint))
                    {
                        if (RearContains(center, localizedPoint))
                            realLocation = Critical.ArmorPointLocation.TorsoC_B;
                        else
                            realLocation = Critical.ArmorPointLocation.TorsoC;
                        mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                    }
                    else if (right.Contains(localizedPoint))
                    {
                        if (RearContains(right, localizedPoint))
                            realLocation = Critical.ArmorPointLocation.TorsoR_B;
                        else
                            realLocation = Critical.ArmorPointLocation.TorsoR;
                        mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                    }
                }
                break;
            case Critical.MechPart.TorsoL:
                realLocation = Critical.ArmorPointLocation.TorsoL;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            case Critical.MechPart.TorsoR:
                realLocation = Critical.ArmorPointLocation.TorsoR;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            case Critical.MechPart.LegL:
                realLocation = Critical.ArmorPointLocation.LegL;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            case Critical.MechPart.LegR:
                realLocation = Critical.ArmorPointLocation.LegR;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            case Critical.MechPart.ArmL:
                realLocation = Critical.ArmorPointLocation.ArmL;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            case Critical.MechPart.ArmR:
                realLocation = Critical.ArmorPointLocation.ArmR;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            case Critical.MechPart.Head:
                realLocation = Critical.ArmorPointLocation.Head;
                mechOwner.variant.AddArmor_Damage(realLocation, damage, overflowToInternals);
                break;
            // Any other part leaves realLocation at None, so the hit only adds heat.
            default:
                break;
        }

        if (realLocation != Critical.ArmorPointLocation.None)
        {
            //impact force, only when valid location
            Vector3 translatedPoint = this.transform.TransformPoint(localizedPoint); 
            // The point has just been moved from this piece's local space to world space. When
            // networked, impact force is applied here only to a mech flagged
            // remoteAIorOnlinePlayer; offline it always applies.
            if (Main.reader.networked)
            {
                if (mechOwner.remoteAIorOnlinePlayer)
                {
                    mechOwner.ImpactForceApply(translatedPoint, knockVector);
                }
            }
            else
            {
                mechOwner.ImpactForceApply(translatedPoint, knockVector);
            }

            //send damage

            if (broadcast && mechOwner.remoteAIorOnlinePlayer)
            {
                // Hits are batched per weapon and then per location rather than sent at once. The
                // damage stored here already includes the multiplier and the armor reduction,
                // while the heat is the raw argument.
                Dictionary<Critical.ArmorPointLocation, WeaponHitInfo> outstandingWeapons = null;

                accumulatedHits.TryGetValue(fromWeapon, out outstandingWeapons);

                if (outstandingWeapons == null)
                {
                    outstandingWeapons = new Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>();

                    outstandingWeapons.Add(realLocation, new WeaponHitInfo()
                    {
                        part = realLocation,
                        damage = damage,
                        heatInflicted = heat,
                        knockBack = knockVector,
                        localizedPoint = translatedPoint,
                        weapon = fromWeapon
                    });

                    accumulatedHits.Add(fromWeapon, outstandingWeapons);
                }
                else
                {
                    WeaponHitInfo hitInfo = null;

                    outstandingWeapons.TryGetValue(realLocation, out hitInfo);

                    if (hitInfo == null)
                    {
                        hitInfo = new WeaponHitInfo()
                        {
                            part = realLocation,
                            damage = damage,
                            heatInflicted = heat,
                            knockBack = knockVector,
                            localizedPoint = translatedPoint,
                            weapon = fromWeapon
                        };
                        outstandingWeapons.Add(realLocation, hitInfo);
                    }
                    else
                    {
                        // A repeat hit on the same weapon and location adds to the totals and
                        // counts itself in stack, so FixedUpdate can average the summed points.
                        // Example: points (0,1,0) and (0,3,0) sum to (0,4,0) with stack 2, which
                        // is sent as (0,2,0).
                        hitInfo.stack++;
                        hitInfo.damage += damage;
                        hitInfo.heatInflicted += heat;
                        hitInfo.knockBack += knockVector;
                        hitInfo.localizedPoint += translatedPoint;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tests only the shifted box. Callers have already checked the original bounds, so the two
    /// checks together select the +z half of the slice.
    /// </summary>
    static bool RearContains(Bounds entire, Vector3 localizedPoint)
    {
        return RearBounds(entire).Contains(localizedPoint);
    }

    /// <summary>
    /// Moves the box by half its depth along +z. Example: center z 0 and size z 2 give a box
    /// spanning z 0 to 2, which overlaps the original on z 0 to 1.
    /// </summary>
    static Bounds RearBounds(Bounds entire)
    {
        var cp = entire;
        cp.center += new Vector3(0, 0, cp.extents.z);
        cp.size = new Vector3(cp.size.x, cp.size.y, cp.size.z);
        return cp;
    }

    /// <summary>
    /// Outstanding hits keyed by weapon and then by armor location; Damage fills it and FixedUpdate
    /// empties it. It is created lazily.
    /// </summary>
    Dictionary<Weapon, Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>> _accumulatedHits;

    public Dictionary<Weapon, Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>> accumulatedHits
    {
        get
        {
            if (_accumulatedHits == null) { _accumulatedHits = new Dictionary<Weapon, Dictionary<Critical.ArmorPointLocation, WeaponHitInfo>>(); }
            return _accumulatedHits;
        }
    }

    /// <summary>
    /// One batched entry holding totals for damage, heat, knockback and world hit points. stack
    /// starts at 1 because creating the entry records the first hit.
    /// </summary>
    public class WeaponHitInfo
    {
        public Weapon weapon;
        public Critical.ArmorPointLocation part;
        public float damage; //true total
        public float heatInflicted; //total on this cycle
        public Vector3 knockBack; //total
        public Vector3 localizedPoint; //accumulated
        public int stack = 1;
    }


    int netTimer;

    /// <summary>
    /// netTimer counts fixed steps while networked and resets after sending once it exceeds 7:
    /// eight increments, then a send on the ninth call. Offline, accumulated hits are neither sent
    /// nor cleared.
    /// </summary>
    void FixedUpdate()
    {
        if (Main.reader != null && Main.reader.networked)
        {
            if (netTimer > 7)
            {
                foreach (var wpnHistory in accumulatedHits.Values)
                    foreach (var toSend in wpnHistory.Values)
                    {
                        // Dividing the summed point by stack gives the mean hit point; heat is
                        // sent only when it is non-zero.
                        mechOwner.Network_DamageSend(toSend.damage, toSend.knockBack, toSend.part, toSend.localizedPoint / toSend.stack, -2);

                        if (toSend.heatInflicted != 0)
                        {
                            mechOwner.Network_InflictedHeatSend(toSend.heatInflicted, -2);
                        }
                    }

                // Clears after the loop so the next window starts with no sent batches left over.
                accumulatedHits.Clear();

                netTimer = 0;
            }
            else
            {
                netTimer++;
            }
        }
    }
}
