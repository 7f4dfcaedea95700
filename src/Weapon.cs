/*
 * Runs a mounted weapon and every shot it fires. Fire checks that the weapon works, is recharged
 * and has ammo. It then either spawns one projectile through ProjectileDef.Shoot or queues a
 * BurstFireTask for salvo and beam weapons. Weapon.Update must be called each frame: it advances
 * recharge and missile lock-on, steps every live projectile and burst task, and only after those
 * loops removes the items that queued themselves in projectileDeletionPool or burstFireTasksDel,
 * so no list changes while it is being enumerated. Projectiles move by raycasting one frame ahead,
 * and Collide sends damage to mech parts or to health-bearing animation definitions up the
 * transform hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// Not derived from any Unity component, so nothing runs on its own: Fire and Update take effect
/// only when other code calls them, and Mount is the factory that binds it to a Critical and a
/// Firepoint.
/// </summary>
public class Weapon
{
    /// <summary>
    /// One shot in flight. A beam is re-aimed from the muzzle every frame; other shots travel along
    /// their local negative z axis and raycast ahead. It keeps per-shot state (distance traveled,
    /// sway phase, homing target) and reads every stat through the Weapon in owner.
    /// </summary>
    public class ProjectileDef
    {
        /// <summary>
        /// Shader property IDs are looked up once so the per-frame SetFloat and SetColor calls in
        /// Update avoid string lookups.
        /// </summary>
        public static int shaderParameter_LaserThickness = Shader.PropertyToID("_Thickness");
        public static int shaderParameter_LaserExtinction = Shader.PropertyToID("_Extinct");
        public static int shaderParameter_LaserColor = Shader.PropertyToID("_TintColor");
        /// <summary>
        /// Template pair built lazily by defaultLaserMaterials. In this file it is only cloned,
        /// never assigned to a renderer, so edits to a beam's own copy do not reach it.
        /// </summary>
        public static Material[] _defaultlaserMaterials;
        /// <summary>
        /// Pool of material pairs handed back by BurstFireTask.Update when a beam ends.
        /// DefaultLaserMaterials_InstantCopy takes from the front while pairs are returned to the
        /// back, so the oldest returned pair is reused first.
        /// </summary>
        static LinkedList<Material[]> _cachedLaserMaterials;
        /// <summary>
        /// This beam's own materials: index 0 is the beam and index 1 the spark, following the
        /// names set on the templates. Update writes thickness, extinction and color into them each
        /// frame. It stays null for a beam built from the bare cube.
        /// </summary>
        public Material[] myLaserMaterials;
        MeshRenderer _laserBeamMesh;

        /// <summary>
        /// Built on first access. The first material reads Main.reader.world.manifestTextures, so
        /// that world data must be loaded before any beam is fired.
        /// </summary>
        public static Material[] defaultLaserMaterials
        {
            get
            {
                if (_defaultlaserMaterials == null)
                {
                    _defaultlaserMaterials = new Material[2];
                    _defaultlaserMaterials[0] = new Material(Shader.Find("UnMech3/Effects/Lasers"));
                    // The clone is taken before any name, float or texture is set on material 0,
                    // so material 1 starts as a plain copy and gets its own name and texture
                    // below.
                    _defaultlaserMaterials[1] = UnityEngine.Object.Instantiate(_defaultlaserMaterials[0]);
                    _defaultlaserMaterials[0].name = "Beam";
                    _defaultlaserMaterials[1].name = "Spark";
                    _defaultlaserMaterials[0].SetFloat(shaderParameter_LaserThickness, 1f);
                    _defaultlaserMaterials[0].SetFloat(shaderParameter_LaserExtinction, 1f);
                    _defaultlaserMaterials[1].SetFloat(shaderParameter_LaserThickness, 1f);
                    _defaultlaserMaterials[1].SetFloat(shaderParameter_LaserExtinction, 1f);
                    _defaultlaserMaterials[0].SetTexture("_MainTex", ZTexture.GetTexture(Main.reader.world.manifestTextures, "BEAMRED"));
                    _defaultlaserMaterials[1].SetTexture("_MainTex", ZTexture.GetTexture(Main.reader.world.manifestTextures, "laser_impact_red"));
                }
                return _defaultlaserMaterials;
            }
        }


        public static LinkedList<Material[]> cachedLaserMaterials
        {
            get
            {
                if (_cachedLaserMaterials == null)
                {
                    _cachedLaserMaterials = new LinkedList<Material[]>();
                }
                return _cachedLaserMaterials;
            }
        }

        /// <summary>
        /// Gives each beam its own pair because Update sets per-weapon color and thickness on it. A
        /// shared material would make every beam look alike. A pooled pair is reused when one
        /// exists; otherwise both templates are cloned. Only indices 0 and 1 are filled.
        /// </summary>
        public static Material[] DefaultLaserMaterials_InstantCopy()
        {
            if (cachedLaserMaterials.Count > 0)
            {
                var first = cachedLaserMaterials.First.Value;
                cachedLaserMaterials.RemoveFirst();
                return first;
            }
            // The array length comes from the template, which holds exactly two entries, matching
            // the two clones below.
            Material[] mats = new Material[defaultLaserMaterials.Length];
            mats[0] = UnityEngine.Object.Instantiate(defaultLaserMaterials[0]);
            mats[1] = UnityEngine.Object.Instantiate(defaultLaserMaterials[1]);
            return mats;
        }

        /// <summary>
        /// Set by Shoot only when the beam uses a model. BurstFireTask.Update checks it before
        /// returning the materials to the pool.
        /// </summary>
        public MeshRenderer laserBeamMesh
        {
            get { return _laserBeamMesh; }
            set
            {
                _laserBeamMesh = value;
            }
        }

        /// <summary>
        /// The weapon that fired. Every stat lookup (def, crit, firePoint, velocity, range) goes
        /// through it, so it must be set before Update runs.
        /// </summary>
        public Weapon owner;
        public Transform bullet;
        /// <summary>
        /// Starts at 1; Shoot replaces it with the ammo blueprint's customFloat11 for missile
        /// launchers that have ammo in use.
        /// </summary>
        public float life = 1f;
        /// <summary>
        /// Set by Shoot for missile launchers whose lockOn has reached the lock threshold; while it
        /// is null, Update skips homing and the shot flies straight.
        /// </summary>
        public Transform trackedTarget;
        public float turnSuspendTime;
        /// <summary>
        /// Only the z component is used. It is the forward speed, ramped toward owner.velocity in
        /// Update.
        /// </summary>
        Vector3 speed;
        /// <summary>
        /// Total distance flown. It sets how strongly the shot homes and ends the shot once it
        /// reaches owner.actualRange.
        /// </summary>
        float traveled;
        /// <summary>
        /// Set when the shot is queued in the owner's deletion pool; the removal itself happens in
        /// Weapon.Update.
        /// </summary>
        public bool deleted;
        /// <summary>
        /// Amplitude of the missile's side-to-side offset, in local units.
        /// </summary>
        public float maxSway = 1f;
        /// <summary>
        /// Multiplier on how fast the sway phases advance, which is 180 degrees per second at 1.
        /// </summary>
        public float swaySpeed = 1f;
        /// <summary>
        /// Two sway phase angles in degrees, kept inside 0..360. Shoot gives each missile random
        /// starting phases.
        /// </summary>
        public Vector2 sway;
        /// <summary>
        /// The lateral offset applied last frame. Update subtracts it before moving and adds the
        /// new one afterward, so the sway never builds up in the real position.
        /// </summary>
        public Vector2 swayVec;

        /// <summary>
        /// Passes through to owner.ownerMech, so reading it throws if owner is null.
        /// </summary>
        public Mech mechOwner
        {
            get
            {
                return owner.ownerMech;
            }
        }

        /// <summary>
        /// Steps the shot once. For a beam, it recomputes the ray from the muzzle, deals damage
        /// scaled to this frame's time, and stretches the beam object to the hit point. For a
        /// projectile, it updates speed, sway and homing, raycasts one frame of travel, and either
        /// moves the shot or resolves a hit. A hit, or reaching range, resolves splash and impact
        /// effects and queues the shot for deletion.
        /// </summary>
        public void Update()
        {
            if (owner.def.beam != null)
            {
                if (mechOwner != null)
                {
                    if (bullet != null)
                    {
                        // The aim point is limited to customFloat4 units from the muzzle along the
                        // same direction. For example, an aim point 500 units away with
                        // customFloat4 at 300 gives a point 300 units out. ClampFinalPoint then
                        // keeps that point within 90 degrees of the gun's firing axis.
                        Vector3 fullHit = owner.firePoint.gun.position + Vector3.ClampMagnitude(mechOwner.aimPoint.position - owner.firePoint.gun.position, owner.crit.blueprint.customFloat4);
                        fullHit = owner.ClampFinalPoint(fullHit, 90);
                        RaycastHit ht;

                        // The ray runs one unit past the limited point, so a surface lying at that
                        // end point is still found.
                        bool rayHit = Physics.Raycast(owner.firePoint.gun.position, (fullHit - owner.firePoint.gun.position).normalized, out ht, (fullHit - owner.firePoint.gun.position).magnitude + 1f, Main.layer_WeaponCollidees);
                        if (rayHit)
                        {
                            fullHit = ht.point;
                            // Damage and heat are spread over laserFireTime. A beam held on a
                            // target for its whole fire time deals def.damage in total: with
                            // damage 10, fire time 2 s and a frame of 1/60 s, each frame deals 10
                            // / 2 / 60, about 0.083. The knockback passed here is the zero vector.
                            Collide(ht.collider.gameObject, owner.def.damage / owner.laserFireTime * Time.deltaTime, owner.crit.blueprint.heatInflict / owner.laserFireTime * Time.deltaTime, Vector3.zero * owner.impactForce, ht.point, mechOwner, owner);
                        }

                        // The beam object is reset to the muzzle every frame, so it follows the
                        // gun even when nothing is hit.
                        bullet.position = owner.firePoint.gun.position;
                        bullet.rotation = owner.firePoint.gun.rotation;
                        bullet.LookAt(fullHit);
                        // After LookAt, the half-turn makes the object's local negative z face the
                        // hit point; the z scale set below stretches it along that axis.
                        bullet.Rotate(0f, 180f, 0f, Space.Self);

                        // The spark emitter is moved to the hit point and restarted only when it
                        // has stopped, so constant contact does not restart it every frame. Its
                        // color follows the weapon color.
                        if (rayHit)
                        {
                            collVisual.transform.position = fullHit;
                            if (collVisualParticles.isStopped)
                            {
                                collVisualParticles.Play();
                            }
                            ParticleSystem.MainModule sparkMain = collVisualParticles.main;
                            sparkMain.startColor = owner.crit.blueprint.weaponColor;
                        }
                        else
                        {
                            DisableParticles();
                        }

                        // Width is 4 on its own. While a burst task exists, the width blends from
                        // 0.5 up to 4 by the share of laserFireTime still left on the first task.
                        // With half the time left the width is 0.5 + 3.5 × 0.5 = 2.25, so the beam
                        // thins as it runs out.
                        float scaleMultiplier = 4f;
                        if (owner.burstFireTasks.Count > 0)
                        {
                            scaleMultiplier = Mathf.Lerp(0.5f, scaleMultiplier, owner.burstFireTasks.First.Value.timer / owner.laserFireTime);
                        }
                        bullet.localScale = new Vector3(scaleMultiplier, scaleMultiplier, Vector3.Distance(bullet.position, fullHit));

                        if (myLaserMaterials != null)
                        {
                            // Main.Remap takes the weapon damage from the range 2..16 onto
                            // thickness 0.25..1.75; beam and spark share this thickness.
                            float mapTo = Main.Remap(owner.def.damage, 2, 16, 0.25f, 1.75f);
                            myLaserMaterials[0].SetFloat(shaderParameter_LaserThickness, mapTo);
                            // Extinction is drawn again every frame, from 0.5..1 for the beam and
                            // 0.75..1.5 for the spark.
                            myLaserMaterials[0].SetFloat(shaderParameter_LaserExtinction, Random.Range(0.5f, 1));
                            myLaserMaterials[0].SetColor(shaderParameter_LaserColor, owner.crit.blueprint.weaponColor);
                            myLaserMaterials[1].SetFloat(shaderParameter_LaserThickness, mapTo);
                            myLaserMaterials[1].SetFloat(shaderParameter_LaserExtinction, Random.Range(0.75f, 1.5f));
                            myLaserMaterials[1].SetColor(shaderParameter_LaserColor, owner.crit.blueprint.weaponColor);
                        }

                    }
                }
            }
            else
            {
                // Only launcher and missile-ammo blueprints get the sway motion below.
                bool isMissile = false;
                switch (owner.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                        isMissile = true;
                        break;
                }

                // With zero acceleration the shot flies at full speed at once. Otherwise the speed
                // climbs at acceleration units per second: velocity 100 with acceleration 50
                // reaches full speed after 2 s.
                if (owner.acceleration != 0f)
                {
                    speed.z = Mathf.MoveTowards(speed.z, owner.velocity, Time.deltaTime * owner.acceleration);
                }
                else
                {
                    speed.z = owner.velocity;
                }

                if (isMissile)
                {
                    // Takes back last frame's sway offset before homing and forward motion, so
                    // those steps work from the true flight path.
                    bullet.Translate(-swayVec, Space.Self);
                }

                if (trackedTarget != null)
                {
                    // Homing strength is 0 for the first 15 units flown and reaches full strength
                    // at 45. Main.Remap does the mapping, and Clamp01 holds the result inside
                    // 0..1.
                    float homingFactor = Mathf.Clamp01(Main.Remap(traveled, 15, 45, 0, 1));

                    if (owner.ammoDef != null)
                    {
                        if (owner.ammoDef.turn_rate > 0f)
                        {
                            // First steering pass: the target is projected into the shot's local
                            // horizontal plane (y set to 0) and the shot turns toward it. The turn
                            // is capped at turn_rate × 60 degrees per second times the homing
                            // strength, so turn_rate 2 gives at most 120 degrees per second once
                            // homing is full.
                            Quaternion prevRot = bullet.rotation;
                            Vector3 localPoint = bullet.InverseTransformPoint(trackedTarget.position);
                            localPoint.y = 0f;
                            localPoint = bullet.TransformPoint(localPoint.normalized);
                            bullet.LookAt(localPoint, bullet.up);
                            // The half-turn after LookAt keeps the shot's local negative z, its
                            // direction of travel, pointing at the target.
                            bullet.Rotate(0f, 180f, 0f, Space.Self);
                            bullet.rotation = Quaternion.RotateTowards(prevRot, bullet.rotation, owner.ammoDef.turn_rate * 60 * Time.deltaTime * homingFactor);
                        }
                        // Second steering pass: it zeroes x instead of y, so it corrects the
                        // vertical part with the same rate cap. Its half-turn runs the other way
                        // round.
                        if (owner.ammoDef.turn_rate > 0f)
                        {
                            Quaternion prevRot = bullet.rotation;
                            Vector3 localPoint = bullet.InverseTransformPoint(trackedTarget.position);
                            localPoint.x = 0f;
                            localPoint = bullet.TransformPoint(localPoint.normalized);
                            bullet.LookAt(localPoint, bullet.up);
                            bullet.Rotate(0f, -180f, 0f, Space.Self);
                            bullet.rotation = Quaternion.RotateTowards(prevRot, bullet.rotation, owner.ammoDef.turn_rate * 60 * Time.deltaTime * homingFactor);
                        }
                    }
                }

                if (isMissile)
                {
                    // Both phases advance by 180 × swaySpeed degrees per second and wrap at 360.
                    // The offset is sin of one phase and cos of the other, each times maxSway.
                    // Because the phases differ by a fixed amount, the path is an ellipse inside a
                    // maxSway square; equal phases would trace a circle.
                    float timeUse = Time.deltaTime * 180;
                    float newSwayX = sway.x;
                    newSwayX += timeUse * swaySpeed;
                    newSwayX = Mathf.Repeat(newSwayX, 360);
                    float newSwayY = sway.y;
                    newSwayY += timeUse * swaySpeed;
                    newSwayY = Mathf.Repeat(newSwayY, 360);

                    sway = new Vector2(newSwayX, newSwayY);

                    swayVec = new Vector2(Mathf.Sin(newSwayX * Mathf.Deg2Rad) * maxSway, Mathf.Cos(newSwayY * Mathf.Deg2Rad) * maxSway);

                    bullet.Translate(swayVec, Space.Self);
                }


                // Distance is added before the hit test, so a shot can expire by range on the same
                // frame it hits.
                traveled += (speed.magnitude * Time.deltaTime);

                // This frame's movement in local space, along negative z, the direction every
                // aiming step in this class points forward.
                var hitSpeed = -speed * Time.deltaTime;

                bool didPhysHit = false;
                bool didHit = false;
                GameObject hitObject = null;
                // If no surface is hit, the current position becomes the centre of the splash when
                // range runs out.
                Vector3 hitPoint = bullet.position;

                // Weapon damage and crit heat are the defaults. Only a direct hit with ammo in use
                // swaps in the ammo values, so splash at range expiry uses these.
                float useDmg = owner.def.damage;
                float useHeat = owner.crit.blueprint.heatInflict;

                // The ray covers one frame of travel plus one unit, along the direction of motion,
                // so a fast shot cannot pass through a thin collider between frames. It is cast
                // only when the shot has an owning mech.
                if (mechOwner != null && Physics.Raycast(bullet.position, -bullet.forward, out RaycastHit hit, hitSpeed.magnitude + 1f, Main.layer_WeaponCollidees))
                {
                    bool cancelSelfHit = false;
                    GameObject seenCollider = hit.collider.gameObject;
                    // Colliders on layer 10 whose UnitColliderPart belongs to the firing mech are
                    // ignored, so a shot leaving the gun cannot hit its own mech.
                    if (seenCollider.layer == 10)
                    {
                        UnitColliderPart part = seenCollider.GetComponent<UnitColliderPart>();
                        if (part != null && part.mechOwner == mechOwner)
                        {
                            cancelSelfHit = true;
                        }
                    }
                    if (!cancelSelfHit)
                    {
                        didPhysHit = true;
                        hitObject = hit.collider.gameObject;
                        hitPoint = hit.point;
                        // The shot snaps to the hit point and skips its normal move below, so the
                        // impact effects appear at the surface.
                        bullet.transform.position = hit.point;

                        float impactMulti = 1f;

                        if (owner.ammoDef != null)
                        {
                            switch (owner.crit.blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.BallisticAmmo:
                                case CriticalBlueprint.SpecificType.BulletCannon:
                                    // Ballistic ammo damage and heat are split across the pellets
                                    // of one shot: ammo damage 20 with 10 pellets gives 2 per
                                    // pellet. Other ammo applies its full values to each
                                    // projectile.
                                    useDmg = owner.ammoDef.blueprint.ammoDamage / owner.shellCount;
                                    useHeat = owner.ammoDef.blueprint.heatInflict / owner.shellCount;
                                    break;
                                default:
                                    useDmg = owner.ammoDef.blueprint.ammoDamage;
                                    useHeat = owner.ammoDef.blueprint.heatInflict;
                                    break;
                            }
                        }

                        // Knockback points along the shot's motion and shrinks with pellet count;
                        // Mathf.Max keeps the divisor at least 1 when shellCount is 0. didHit is
                        // true only if Collide actually damaged something.
                        didHit = Collide(hit.collider.gameObject, useDmg, useHeat, hitSpeed.normalized * (owner.impactForce / Mathf.Max(1, owner.shellCount)) * impactMulti, hit.point, mechOwner, owner);
                    }
                }
                if (!didPhysHit)
                {
                    bullet.Translate(hitSpeed, Space.Self);
                }

                // A shot ends on a physics hit or once it has flown actualRange. Either way it
                // gets splash handling and is queued for deletion this frame.
                if (traveled >= owner.actualRange || didPhysHit)
                {
                    // Splash happens only when nothing took direct damage. Damage, heat and
                    // knockback are split evenly over every collider in the radius, including ones
                    // that cannot take damage: 12 damage over 3 colliders gives 4 each, even if
                    // only one is a mech part.
                    if (!didHit)
                    {
                        float splashRad = owner.crit.blueprint.splashRad;
                        if (owner.ammoDef != null)
                        {
                            splashRad = owner.ammoDef.blueprint.splashRad;
                        }
                        // A splash radius of zero still returns colliders that touch the point
                        // itself.
                        Collider[] splashHit = Physics.OverlapSphere(hitPoint, splashRad, Main.layer_WeaponCollidees);
                        if (splashHit.Length > 0)
                        {
                            float eachDmg = useDmg / splashHit.Length;
                            float eachHeat = useHeat / splashHit.Length;
                            foreach (var cols in splashHit)
                            {
                                DamageOnPossibleMech(cols.gameObject, eachDmg, eachHeat, hitSpeed.normalized * (owner.impactForce / Mathf.Max(1, owner.shellCount) / splashHit.Length), hitPoint, mechOwner, owner);
                            }
                        }
                    }
                    if (didPhysHit)
                    {
                        // Effects depend on weapon type. The missile and particle cannon cases
                        // leave their effect in impactVisual to be placed after the switch; the
                        // others place their own effects.
                        GameObject impactVisual = null;
                        switch (owner.crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.MissileLauncher:
                                impactVisual = ParticleMachine.QuickExplosion();
                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_lrmHit.clip, bullet.transform.position, Main.reader.quickSettings.soundVolume);
                                break;
                            case CriticalBlueprint.SpecificType.BulletCannon:
                                // The impact sound is chosen by bulletSize. At 0.25 or below, a
                                // random integer from 0 to 8 picks a ricochet clip; the next tiers
                                // stop at 0.5, 0.75, 1 and 1.5. Above 1.5 no clip is chosen.
                                float bulletSize = owner.bulletSize;
                                AudioClip impactSound = null;
                                if (bulletSize <= 0.25f)
                                {

                                    switch (Random.Range(0, 9))
                                    {
                                        case 0:
                                            impactSound = ParticleMachine.snd_wep_ricochet1.clip;
                                            break;
                                        case 2:
                                            impactSound = ParticleMachine.snd_wep_ricochet2.clip;
                                            break;
                                        case 3:
                                            impactSound = ParticleMachine.snd_wep_ricochet3.clip;
                                            break;
                                        case 4:
                                            impactSound = ParticleMachine.snd_wep_ricochet4.clip;
                                            break;
                                        case 5:
                                            impactSound = ParticleMachine.snd_wep_ricochet5.clip;
                                            break;
                                        case 6:
                                            impactSound = ParticleMachine.snd_wep_ricochet6.clip;
                                            break;
                                        case 7:
                                            impactSound = ParticleMachine.snd_wep_ricochet7.clip;
                                            break;
                                        default:
                                            impactSound = ParticleMachine.snd_wep_ricochet8.clip;
                                            break;
                                    }
                                }
                                else
                                {
                                    if (bulletSize <= 0.5f)
                                    {
                                        impactSound = ParticleMachine.snd_ac2_hit.clip;
                                    }
                                    else
                                    {
                                        if (bulletSize <= 0.75f)
                                        {
                                            impactSound = ParticleMachine.snd_ac5_hit.clip;
                                        }
                                        else
                                        {
                                            if (bulletSize <= 1f)
                                            {
                                                impactSound = ParticleMachine.snd_ac10_hit.clip;
                                            }
                                            else
                                            {
                                                if (bulletSize <= 1.5f)
                                                {
                                                    impactSound = ParticleMachine.snd_ac20_hit.clip;
                                                }
                                            }
                                        }
                                    }
                                }
                                ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                ParticleMachine.QuickRicochet().transform.position = bullet.transform.position;
                                AudioSource.PlayClipAtPoint(impactSound, bullet.transform.position, Main.reader.quickSettings.soundVolume);
                                break;
                            case CriticalBlueprint.SpecificType.GaussCannon:
                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_gaussHit.clip, bullet.transform.position, Main.reader.quickSettings.soundVolume);
                                ParticleMachine.QuickGaussHit().transform.position = bullet.transform.position;
                                ParticleMachine.QuickLarcochet().transform.position = bullet.transform.position;
                                ParticleMachine.QuickLarcochet().transform.position = bullet.transform.position;
                                break;
                            case CriticalBlueprint.SpecificType.ParticleCannon:
                                impactVisual = ParticleMachine.QuickPPCHit();
                                AudioSource.PlayClipAtPoint(ParticleMachine.snd_ppcHit.clip, bullet.transform.position, Main.reader.quickSettings.soundVolume);
                                // The sizzle effect needs a known hit object and full graphics,
                                // and it is skipped when the hit is within 5 units of the main
                                // camera. It is parented to the hit object so it moves with it,
                                // and it is destroyed after 20 s.
                                if (hitObject != null && ParticleMachine.fullGraphics)
                                {
                                    bool above15 = false;

                                    if (Vector3.Distance(hitPoint, Camera.main.transform.position) < 5f)
                                    {
                                        above15 = true;
                                    }

                                    if (!above15)
                                    {
                                        GameObject sizzled = ParticleMachine.QuickSizzle();
                                        sizzled.transform.position = hitPoint;
                                        sizzled.transform.SetParent(hitObject.transform);
                                        UnityEngine.Object.Destroy(sizzled, 20f);
                                    }
                                }
                                break;
                        }

                        if (impactVisual != null)
                        {
                            impactVisual.transform.position = bullet.transform.position;
                        }
                    }
                    // The shot is queued rather than removed, because Weapon.Update is enumerating
                    // projectiles while this runs. The actual removal and disposal happen after
                    // that loop.
                    owner.projectileDeletionPool.AddLast(this);
                    deleted = true;
                }
            }
        }

        /// <summary>
        /// Deals damage only when the object has a UnitColliderPart bound to a mech. The hit point
        /// is converted into the part's local space before Damage is called, and the damaged mech's
        /// threat toward the shooter goes up by the damage. When the shooter is the player, its
        /// per-weapon damage total grows and its dump timer resets to 1. Returns false when no mech
        /// part is hit. On a hit it reads owner and fromWeapon, so neither can be null then.
        /// </summary>
        static bool DamageOnPossibleMech(GameObject otherObject, float damage, float heat, Vector3 knockback, Vector3 collisionPoint, Mech owner, Weapon fromWeapon = null)
        {
            UnitColliderPart part = otherObject.GetComponent<UnitColliderPart>();


            if (part != null && part.mechOwner != null)
            {
                Vector3 localPos = part.transform.InverseTransformPoint(collisionPoint);
                part.Damage(fromWeapon, damage, heat, knockback, part.part, localPos, true);
                part.mechOwner.Threat(fromWeapon.ownerMech, damage);
                if (owner.controlMode == Mech.ControlMode.Player)
                {
                    // The first hit from a weapon adds its entry; later hits add to the running
                    // total.
                    if (owner.accumulatedDamage.ContainsKey(fromWeapon))
                    {
                        owner.accumulatedDamage[fromWeapon] += damage;
                    }
                    else
                    {
                        owner.accumulatedDamage.Add(fromWeapon, damage);
                    }
                    owner.accumulatedDamageDumpTimer = 1f;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether any damage landed. A shooter flagged remoteAIorOnlinePlayer deals
        /// nothing here, though a null shooter can. A mech part takes priority and ends the search.
        /// Otherwise health-bearing animation instances on the object are worn down, but that alone
        /// does not count as a hit. Reference nodes then damage their parent definitions and do
        /// count. With no counted hit, the search climbs to the nearest ancestor that has reference
        /// nodes, stopping when RecAnimUp returns null.
        /// </summary>
        public static bool Collide(GameObject otherObject, float damage, float heat, Vector3 knockback, Vector3 collisionPoint, Mech owner, Weapon fromWeapon = null)
        {
            bool didHit = false;

            if (otherObject != null)
            {
                bool canAttack = true;
                if (owner != null)
                {
                    if (owner.remoteAIorOnlinePlayer)
                    {
                        canAttack = false;
                    }
                }
                if (canAttack)
                {
                    if (DamageOnPossibleMech(otherObject, damage, heat, knockback, collisionPoint, owner, fromWeapon))
                    {
                        return true;
                    }

                    var otherAnim = otherObject.GetComponents<ZAnimDefInstance>();
                    if (otherAnim != null)
                    {
                        foreach (var oa in otherAnim)
                        {
                            if (oa.def != null)
                            {
                                switch (oa.def.activation)
                                {
                                    case AnimDef.AnimActivation.WeaponHit:
                                    case AnimDef.AnimActivation.CollideHit:
                                    case AnimDef.AnimActivation.WeaponOrCollideHit:
                                        // MoveTowards stops at zero: health 5 hit for 8 becomes 0,
                                        // not -3. Definitions already at zero are skipped.
                                        if (oa.def.health > 0f)
                                        {
                                            oa.def.SetHealthProcess(Mathf.MoveTowards(oa.def.health, 0f, damage));
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    var otherRef = otherObject.GetComponents<ZAnimDefRefNode>();
                    bool hasAnim = false;
                    if (otherRef != null)
                    {
                        if (otherRef.Length > 0)
                        {
                            hasAnim = true;
                        }
                    }

                    if (hasAnim)
                    {
                        foreach (var or in otherRef)
                        {
                            if (or.parentAnimDef != null)
                            {
                                switch (or.parentAnimDef.activation)
                                {
                                    case AnimDef.AnimActivation.WeaponHit:
                                    case AnimDef.AnimActivation.CollideHit:
                                    case AnimDef.AnimActivation.WeaponOrCollideHit:
                                        if (or.parentAnimDef.health > 0f)
                                        {
                                            or.parentAnimDef.SetHealthProcess(Mathf.MoveTowards(or.parentAnimDef.health, 0f, damage));
                                            didHit = true;
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    if (!didHit)
                    {
                        // Retries on the nearest ancestor that carries ZAnimDefRefNode; the
                        // recursion ends when RecAnimUp returns null, which Collide treats as no
                        // hit.
                        didHit = Collide(RecAnimUp(otherObject.transform.parent), damage, heat, knockback, collisionPoint, owner, fromWeapon);
                    }
                }
            }

            return didHit;
        }

        /// <summary>
        /// Damages only definitions whose activation equals triggerType exactly, and returns
        /// through zDef an instance on this object whose health reached zero on this call. If
        /// several do, the last one wins. If none on this object did and no reference node took
        /// damage, zDef falls back to what the ancestor climb reports. An instance already at zero
        /// is never reported again.
        /// </summary>
        public static void Collide(GameObject otherObject, float damage, AnimDef.AnimActivation triggerType, out ZAnimDefInstance zDef)
        {
            zDef = null;
            if (otherObject != null)
            {
                var otherAnim = otherObject.GetComponents<ZAnimDefInstance>();
                if (otherAnim != null)
                {
                    foreach (var oa in otherAnim)
                    {
                        if (oa.def != null && oa.def.activation == triggerType)
                        {
                            if (oa.def.health > 0f)
                            {
                                oa.def.SetHealthProcess(Mathf.MoveTowards(oa.def.health, 0f, damage));
                                if (oa.def.health <= 0f)
                                {
                                    zDef = oa;
                                }
                            }
                        }
                    }
                }

                var otherRef = otherObject.GetComponents<ZAnimDefRefNode>();
                bool hasAnim = false;
                if (otherRef != null)
                {
                    if (otherRef.Length > 0)
                    {
                        hasAnim = true;
                    }
                }


                bool didHit = false;
                if (hasAnim)
                {
                    foreach (var or in otherRef)
                    {
                        if (or.parentAnimDef != null && or.parentAnimDef.activation == triggerType)
                        {
                            if (or.parentAnimDef.health > 0f)
                            {
                                or.parentAnimDef.SetHealthProcess(Mathf.MoveTowards(or.parentAnimDef.health, 0f, damage));
                                didHit = true;
                            }
                        }
                    }
                }

                if (!didHit)
                {
                    Collide(RecAnimUp(otherObject.transform.parent), damage, triggerType, out ZAnimDefInstance parentDef);
                    if (zDef == null)
                    {
                        zDef = parentDef;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at tr itself and walks up the parents, returning the first GameObject with a
        /// ZAnimDefRefNode, or null once it passes the root. Collide passes the parent of the
        /// object it hit, so that object is never the result.
        /// </summary>
        public static GameObject RecAnimUp(Transform tr)
        {
            GameObject go = null;
            if (tr != null)
            {
                ZAnimDefRefNode[] others = tr.gameObject.GetComponents<ZAnimDefRefNode>();
                if (others != null && others.Length > 0)
                {
                    go = tr.gameObject;
                }
                if (go == null)
                {
                    go = RecAnimUp(tr.parent);
                }
            }
            return go;
        }

        /// <summary>
        /// Builds and launches one shot, returning null when there is no weapon or fire point. Beam
        /// shots are not added to own.projectiles; the caller keeps them as soloBeam and drives
        /// their Update. Other shots are aimed, given type-specific trails and effects, charged
        /// recoil and heat to the owning mech, and added to the list that Weapon.Update steps.
        /// </summary>
        public static ProjectileDef Shoot(Weapon own, bool firingSound = true)
        {
            ProjectileDef pj = null;

            if (own != null)
            {
                Mech use = own.ownerMech;
                if (own.firePoint == null)
                {
                    return null;
                }

                pj = new ProjectileDef();
                pj.owner = own;

                GameObject useModel = null;
                // A flyout model is used only by types other than laser, missile launcher and
                // bullet cannon; those three build their own visuals further down.
                if (pj.owner.def.flyout != null)
                {
                    switch (pj.owner.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.Laser:
                        case CriticalBlueprint.SpecificType.MissileLauncher:
                        case CriticalBlueprint.SpecificType.BulletCannon:
                            break;
                        default:
                            useModel = pj.owner.def.flyout.mainModel;
                            GameObject trail = pj.owner.def.flyout.trail;
                            break;
                    }
                }


                if (pj.owner.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                {
                    if (pj.mechOwner != null)
                    {
                        // A missile homes only if the weapon's lock has reached customFloat9 when
                        // the shot leaves; the target is whatever the mech has selected at that
                        // moment.
                        if (pj.owner.lockOn >= pj.owner.crit.blueprint.customFloat9)
                        {
                            pj.trackedTarget = pj.mechOwner.targetMainBody;
                        }
                        else
                        {
                            pj.trackedTarget = null;
                        }
                    }
                }

                if (pj.owner.def.beam != null)
                {
                    if (useModel == null)
                    {
                        // With no model, the beam is a bare cube with its collider removed, so the
                        // weapon raycasts in Update cannot hit the beam itself. It gets no
                        // materials from the pool.
                        pj.bullet = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                        UnityEngine.Object.Destroy(pj.bullet.gameObject.GetComponent<BoxCollider>());
                    }
                    else
                    {
                        pj.bullet = UnityEngine.Object.Instantiate(useModel).transform;
                        // A beam model needs a MeshRenderer on its first child. That renderer gets
                        // the beam's own material pair, pooled or freshly cloned.
                        pj.laserBeamMesh = pj.bullet.GetChild(0).GetComponent<MeshRenderer>();
                        pj.myLaserMaterials = DefaultLaserMaterials_InstantCopy();
                        pj.laserBeamMesh.materials = pj.myLaserMaterials;
                    }

                    pj.CollVisualSetup();

                    pj.bullet.position = pj.owner.firePoint.gun.position;
                    pj.bullet.rotation = pj.owner.firePoint.gun.rotation;
                    // Layer 2 is Unity's built-in Ignore Raycast layer, applied to the whole
                    // object tree so the shot's own parts stay out of every weapon raycast.
                    Main.SetLayerRecursively(pj.bullet.gameObject, 2);
                    if (use != null)
                    {
                        pj.bullet.LookAt(own.ClampFinalPoint(use.aimPoint.position, 90));
                    }
                    if (own.muzzleLight != null)
                    {
                        own.muzzleLight.color = own.crit.blueprint.weaponColor;
                        own.muzzleLight.intensity = 1f;
                    }
                }
                else
                {
                    if (useModel == null)
                    {
                        switch (pj.owner.crit.blueprint.specificType)
                        {
                            case CriticalBlueprint.SpecificType.Laser:
                            case CriticalBlueprint.SpecificType.MissileLauncher:
                            case CriticalBlueprint.SpecificType.BulletCannon:
                                // These types get an empty object and add their visuals below;
                                // other types take a bullet from ParticleMachine, scaled by
                                // bulletSize.
                                pj.bullet = new GameObject("ShinyProjectile").transform;
                                break;
                            default:
                                pj.bullet = ParticleMachine.NewBullet().transform;
                                pj.bullet.localScale = Vector3.one * own.bulletSize;
                                break;
                        }
                    }
                    else
                    {
                        pj.bullet = UnityEngine.Object.Instantiate(useModel).transform;
                    }
                    pj.bullet.position = pj.owner.firePoint.gun.position;
                    pj.bullet.rotation = pj.owner.firePoint.gun.rotation;
                    switch (pj.owner.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.PlasmaCannon:
                            // The flame is tinted with the ammo color when ammo is in use,
                            // otherwise with the weapon color. It is parented at zero offset so it
                            // rides with the shot.
                            Color flameTint = own.crit.blueprint.weaponColor;
                            if (own.ammoDef != null)
                            {
                                flameTint = own.ammoDef.blueprint.weaponColor;
                            }
                            GameObject flamerFx = ParticleMachine.QuickFLamer(flameTint, float.PositiveInfinity);
                            flamerFx.transform.SetParent(pj.bullet);
                            flamerFx.transform.localRotation = Quaternion.identity;
                            flamerFx.transform.localPosition = Vector3.zero;
                            break;
                        case CriticalBlueprint.SpecificType.GaussCannon:
                            GameObject trailLilG = new GameObject();
                            trailLilG.transform.SetParent(pj.bullet);
                            trailLilG.transform.localRotation = Quaternion.identity;
                            trailLilG.transform.localPosition = Vector3.zero;
                            TrailRenderer tRenG = trailLilG.AddComponent<TrailRenderer>();
                            tRenG.startWidth = 2f;
                            tRenG.endWidth = 0f;
                            tRenG.time = 0.5f;
                            tRenG.textureMode = LineTextureMode.Tile;
                            tRenG.alignment = LineAlignment.View;
                            // The trail material is created once and shared by every gauss shot.
                            // The texture is optional, and tiling along the trail is 1/32 per
                            // unit.
                            if (material_gaussTrail == null)
                            {
                                material_gaussTrail = new Material(Shader.Find(ParticleMachine.m3shader_Add));
                                ZTexture useTexture = null;
                                Main.reader.world.manifestTextures.TryGetValue("gaustrail", out useTexture);
                                if (useTexture != null)
                                {
                                    material_gaussTrail.SetTexture("_MainTex", useTexture.texture);
                                }
                                material_gaussTrail.SetTextureScale("_MainTex", new Vector2(0.03125f, 1f));
                                material_gaussTrail.SetColor("_TintColor", Color.white);
                            }
                            tRenG.material = material_gaussTrail;
                            tRenG.colorGradient = Weapon.gradient_ppcTrail;
                            break;
                        case CriticalBlueprint.SpecificType.ParticleCannon:
                            GameObject fxTrail = ParticleMachine.QuickPPCTrailSparks();
                            fxTrail.transform.SetParent(pj.bullet);
                            fxTrail.transform.localPosition = Vector3.zero;
                            GameObject trailLil = new GameObject();
                            trailLil.transform.SetParent(pj.bullet);
                            trailLil.transform.localRotation = Quaternion.identity;
                            trailLil.transform.localPosition = Vector3.zero;
                            trailLil.transform.localScale = Vector3.one;
                            trailLil.transform.Rotate(0f, 90f, 0f, Space.Self);
                            TrailRenderer tRen = trailLil.AddComponent<TrailRenderer>();
                            tRen.startWidth = 2f;
                            tRen.endWidth = 0.5f;
                            tRen.time = 0.25f;
                            tRen.textureMode = LineTextureMode.Tile;
                            tRen.alignment = LineAlignment.Local;
                            if (material_ppcTrail == null)
                            {
                                material_ppcTrail = new Material(Shader.Find(ParticleMachine.m3shader_Add));
                                ZTexture useTexture = null;
                                Main.reader.world.manifestTextures.TryGetValue("ppc_trail", out useTexture);
                                if (useTexture != null)
                                {
                                    material_ppcTrail.SetTexture("_MainTex", useTexture.texture);
                                }
                                material_ppcTrail.SetTextureScale("_MainTex", new Vector2(0.03125f, 1f));
                                material_ppcTrail.SetColor("_TintColor", Color.white);
                            }
                            tRen.material = material_ppcTrail;
                            tRen.colorGradient = Weapon.gradient_ppcTrail;
                            // The second ribbon is cloned from the first and turned a further 90
                            // degrees about x, so the two cross. Clear drops any trail points
                            // copied over, and the light is added after cloning, so only the first
                            // ribbon carries it.
                            GameObject trailLil2 = UnityEngine.Object.Instantiate(trailLil);
                            trailLil2.transform.SetParent(pj.bullet);
                            trailLil2.transform.localRotation = Quaternion.identity;
                            trailLil2.transform.localPosition = Vector3.zero;
                            trailLil2.transform.localScale = Vector3.one;
                            trailLil2.transform.Rotate(0f, 90f, 0f, Space.Self);
                            trailLil2.transform.Rotate(90f, 0f, 0f, Space.Self);
                            trailLil2.GetComponent<TrailRenderer>().Clear();
                            Light lit = trailLil.AddComponent<Light>();
                            lit.color = Color.blue;
                            lit.range = 30f;
                            lit.intensity = 10f;
                            break;
                    }
                    Main.SetLayerRecursively(pj.bullet.gameObject, 2);
                    if (use != null)
                    {
                        pj.bullet.LookAt(own.ClampFinalPoint(use.aimPoint.position, 90));
                        // The half-turn leaves local negative z facing the aim point, matching the
                        // direction Update moves the shot.
                        pj.bullet.transform.Rotate(0f, 180f, 0f, Space.Self);
                        if (pj.trackedTarget != null)
                        {

                            // The up vector is perpendicular to both the firing direction and the
                            // line to the target, which rolls the missile so the target lies near
                            // its local horizontal plane.
                            Vector3 upVector = Vector3.Cross(-pj.owner.firePoint.gun.forward, pj.trackedTarget.position - pj.bullet.position);
                            pj.bullet.rotation = Quaternion.LookRotation(pj.bullet.forward, upVector);
                        }
                        if (pj.owner.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                        {
                            // When the ammo has no fire spacing, the whole salvo leaves in one
                            // frame. Each missile is shifted by up to one unit sideways and
                            // vertically so they do not stack.
                            if (pj.owner.fireDelta <= 0f)
                            {
                                pj.bullet.transform.Translate(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f, Space.Self); //intensionally imprecise
                            }
                        }
                        // Recoil and heat are charged per projectile. recoil is already divided by
                        // pellet count, so a full pellet shot adds up to the ammo's total recoil.
                        use.TorsoTwistRecoil(pj.owner.firePoint.gun.position, pj.owner.firePoint.gun.forward * pj.owner.recoil, true, false);
                        use.heat += pj.owner.def.vHeat(pj.owner.shellCount);
                    }
                    switch (own.crit.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.BulletCannon:
                            if (own.audStreamSingle != null && firingSound)
                            {
                                AudioSource.PlayClipAtPoint(own.audStreamSingle.clip, pj.bullet.transform.position, Main.reader.quickSettings.soundVolume);
                            }
                            if (own.muzzleLight != null)
                            {
                                own.muzzleLight.intensity = 1f;
                            }
                            break;
                        case CriticalBlueprint.SpecificType.MissileLauncher:
                            // The missile's Projectile component keeps a reference back to this
                            // shot.
                            Projectile missile = pj.bullet.gameObject.AddComponent<Projectile>();
                            missile.pdef = pj;
                            if (own.crit.usingAmmo != null)
                            {
                                pj.life = own.crit.usingAmmo.blueprint.customFloat11;
                            }
                            GameObject missileTrail = ParticleMachine.QuickMissileTrail();
                            missileTrail.transform.SetParent(pj.bullet.transform);
                            missileTrail.transform.localPosition = Vector3.zero;
                            if (own.muzzleLight != null)
                            {
                                own.muzzleLight.intensity = 1f;
                            }
                            pj.sway = new Vector2(Random.Range(0, 360f), Random.Range(0, 360f));
                            break;
                    }
                    // Only non-beam shots enter the list that Weapon.Update steps.
                    own.projectiles.AddLast(pj);
                }
            }

            return pj;
        }

        /// <summary>
        /// Creates the spark emitter once and leaves it stopped; the beam branch of Update places
        /// and plays it.
        /// </summary>
        void CollVisualSetup()
        {
            if (collVisual == null)
            {
                collVisual = ParticleMachine.NewLaserSparkTemplate();
                collVisualParticles = collVisual.gameObject.GetComponent<ParticleSystem>();
                collVisualParticles.Stop();
            }
        }

        /// <summary>
        /// The spark object is destroyed after a 2 s delay and both references are cleared, so a
        /// later CollVisualSetup would build a new emitter.
        /// </summary>
        internal void CollVisualRemove()
        {
            if (collVisual != null)
            {
                UnityEngine.Object.Destroy(collVisual.gameObject, 2f);
            }
            if (collVisualParticles != null)
            {
                if (collVisualParticles.isPlaying)
                {
                    collVisualParticles.Stop();
                }
            }
            collVisual = null;
            collVisualParticles = null;
        }

        /// <summary>
        /// Needs collVisualParticles to be set, which CollVisualSetup does for every beam shot.
        /// </summary>
        internal void DisableParticles()
        {
            if (collVisualParticles.isPlaying)
            {
                collVisualParticles.Stop();
            }
        }

        internal GameObject collVisual;
        internal ParticleSystem collVisualParticles;
    }

    /// <summary>
    /// One trigger pull on a salvo or beam weapon. A salvo releases shellsLeft shells spaced by the
    /// ammo's fire delta. A beam counts its timer down from laserFireTime while soloBeam is kept
    /// alive. The task queues itself in weap.burstFireTasksDel when done.
    /// </summary>
    public class BurstFireTask
    {
        public bool laserFiring = false;
        public float timer;
        public float subtimer;
        public int shellsLeft;
        public Weapon weap;
        public ZBallistic.Salvo salvo
        {
            get
            {
                return weap.def.salvo;
            }
        }

        /// <summary>
        /// A salvo loads one shell per shellCount and drains recharge at once. A beam starts its
        /// timer at laserFireTime. The task is queued even when the weapon has neither a salvo nor
        /// a beam.
        /// </summary>
        public static void BurstFire(Weapon w)
        {
            if (w != null)
            {
                BurstFireTask bf = new BurstFireTask();
                bf.weap = w;
                if (w.def.salvo != null)
                {
                    bf.shellsLeft = w.shellCount;
                    w.recharge = 0f;
                }
                else if (w.def.beam != null)
                {
                    bf.timer = w.laserFireTime;
                    bf.laserFiring = true;
                }
                w.burstFireTasks.AddLast(bf);
            }
        }

        /// <summary>
        /// Salvo timing runs at double speed: after each shell the timer resets to fireDelta and
        /// drops by 2 per second, so a fireDelta of 0.5 spaces shells about 0.25 s apart. The first
        /// shell leaves on the first update because the timer starts at 0. A fireDelta of zero or
        /// less fires the whole salvo in one frame.
        /// </summary>
        public void Update()
        {
            if (weap.def.salvo != null)
            {
                timer = Mathf.MoveTowards(timer, 0, Time.deltaTime * 2);
                if (weap.fireDelta <= 0f && shellsLeft > 0)
                {
                    while (shellsLeft > 0)
                    {
                        FireOne();
                    }
                }
                else
                {
                    if (timer <= 0f && shellsLeft > 0)
                    {
                        FireOne();
                    }
                }
                if (shellsLeft <= 0)
                {
                    // A salvo whose shellCount was 0 ends on its first update without firing.
                    weap.burstFireTasksDel.AddLast(this);
                }
            }
            else
            {
                if (weap.def.beam != null)
                {
                    if (laserFiring)
                    {
                        // The beam counts real time. Heat goes up by vHeat(1) / laserFireTime each
                        // second, so a full beam adds vHeat(1). Cooling is skipped on every frame
                        // the beam is on.
                        timer = Mathf.MoveTowards(timer, 0, Time.deltaTime);
                        if (timer > 0f)
                        {
                            if (weap.soloBeam == null)
                            {
                                weap.soloBeam = ProjectileDef.Shoot(weap);
                            }
                            weap.ownerMech.heat += weap.def.vHeat(1) / weap.laserFireTime * Time.deltaTime;
                            weap.ownerMech.skipCoolingThisCycle = true;
                            weap.soloBeam.bullet.gameObject.SetActive(true);
                            weap.soloBeam.Update();
                        }
                        // MoveTowards lands exactly on 0, so the equality test is met once. The
                        // beam's materials go back to the pool only if it had a model. Its sparks
                        // and object are removed, and waitForFullRecharge with zero recharge makes
                        // Fire wait for a full recharge.
                        if (timer == 0f)
                        {
                            if (weap.soloBeam != null)
                            {
                                if (weap.soloBeam.laserBeamMesh != null && weap.soloBeam.myLaserMaterials != null)
                                {
                                    ProjectileDef.cachedLaserMaterials.AddLast(weap.soloBeam.myLaserMaterials);
                                }
                                weap.soloBeam.DisableParticles();
                                weap.soloBeam.CollVisualRemove();
                                UnityEngine.Object.Destroy(weap.soloBeam.bullet.gameObject);
                                weap.soloBeam.bullet = null;
                                weap.soloBeam = null;
                                weap.waitForFullRecharge = true;
                                weap.recharge = 0f;
                            }
                            weap.burstFireTasksDel.AddLast(this);
                        }
                        if (weap.muzzleLight != null)
                        {
                            weap.muzzleLight.color = weap.crit.blueprint.weaponColor;
                            weap.muzzleLight.intensity = 1f;
                        }
                    }
                    else
                    {
                        // While the task is not firing, the beam object is hidden and its sparks
                        // stopped, but the beam itself is kept.
                        if (weap.soloBeam != null)
                        {
                            weap.soloBeam.bullet.gameObject.SetActive(false);
                            weap.soloBeam.DisableParticles();
                        }
                    }
                }
            }
        }

        void FireOne()
        {
            // The count drops before Shoot, so only the last shell gets firingSound true, and only
            // bullet cannons use that flag: a ten-shell burst plays the single-shot sound once.
            shellsLeft -= 1;
            var projSpawn = ProjectileDef.Shoot(weap, shellsLeft == 0);
            timer = weap.fireDelta;
            weap.ownerMech.skipCoolingThisCycle = true;
            switch (weap.crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.BulletCannon:
                    // A random roll about the firing axis followed by a random pitch up to
                    // clusterSpread degrees spreads the pellets inside a cone of that half-angle.
                    float spray = weap.clusterSpread;
                    projSpawn.bullet.Rotate(0f, 0f, Random.Range(0f, 360f), Space.Self);
                    projSpawn.bullet.Rotate(Random.Range(-spray, spray), 0f, 0f, Space.Self);
                    break;
            }
        }
    }

    /// <summary>
    /// The target last seen by the lock logic; when the mech's selected target changes, Update
    /// resets lockOn.
    /// </summary>
    private Transform target;
    private Light _muzzleLight;
    /// <summary>
    /// Created on first access as a point light under the fire point, starting dark. Firing sets
    /// the intensity to 1 and Update fades it. It stays null while there is no fire point and is
    /// tried again on the next access.
    /// </summary>
    public Light muzzleLight
    {
        get
        {
            if (_muzzleLight == null)
            {
                if (firePoint != null)
                {
                    var gg = new GameObject("Muzzle Light");
                    _muzzleLight = gg.AddComponent<Light>();
                    _muzzleLight.type = LightType.Point;
                    _muzzleLight.range = 120f;
                    _muzzleLight.color = new Color(1f, 0.82f, 0.25f, 1f);
                    _muzzleLight.intensity = 0f;
                    gg.transform.SetParent(firePoint.transform);
                    gg.transform.localPosition = Vector3.zero;
                }
            }
            return _muzzleLight;
        }
    }

    /// <summary>
    /// Trail materials shared by every weapon, each built the first time its trail type is fired.
    /// </summary>
    public static Material material_gaussTrail;
    public static Material material_ppcTrail;
    public static Material material_plasmaTrail;
    static Gradient _gradient_ppcTrail;
    public Critical crit;
    Critical _ammoDef;
    public Firepoint firePoint;
    float burstDelta;
    /// <summary>
    /// Charge fraction from 0 to 1; Fire requires a full 1. Update refills it at recycleSpeed per
    /// second.
    /// </summary>
    public float recharge;
    /// <summary>
    /// Spacing between salvo shells, taken from the ammo. It is 0 with unlimited ammo, so such a
    /// salvo fires all at once.
    /// </summary>
    public float fireDelta
    {
        get
        {
            if (ammoDef != null)
            {
                return ammoDef.ammoFireDelta;
            }
            return 0f;
        }
    }
    /// <summary>
    /// Lock progress in seconds toward customFloat9. Once the cap is reached it jumps to four times
    /// the cap, so a lock outlasts brief loss of alignment.
    /// </summary>
    public float lockOn;
    /// <summary>
    /// Set when a beam finishes; Fire refuses new bursts until Update sees recharge back at 1.
    /// </summary>
    public bool waitForFullRecharge;
    AudioSource audStream;
    /// <summary>
    /// The last one-shot firing sound used. Shoot replays it at each bullet cannon shell that
    /// carries the firing flag.
    /// </summary>
    public ZSound audStreamSingle;
    static ZSound _snd_mgun;
    static ZSound _snd_ac2;
    static ZSound _snd_ac5;
    static ZSound _snd_ac10;
    static ZSound _snd_ac20;
    static ZSound _snd_mortar;
    static ZSound _snd_flamer;
    private AudioSource _recycleSound;
    /// <summary>
    /// The beam being fired. While it exists Fire starts no new burst and only re-arms the existing
    /// tasks.
    /// </summary>
    public ProjectileDef soloBeam;

    /// <summary>
    /// Cone half-angle in degrees for bullet cannon pellets; other types get 0.
    /// </summary>
    public float clusterSpread
    {
        get
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.BulletCannon:
                    return crit.blueprint.customFloat12;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Ballistic ammo size follows damage per pellet: Main.Remap takes it from 0.4..20 onto
    /// 0.25..1.5, and the result is floored at 0.01. The firing and impact sound tiers compare
    /// against this size; all other ammo, and no ammo, gives 1.
    /// </summary>
    private float bulletSize
    {
        get
        {
            float sizeThink = 1f;
            if (ammoDef != null)
            {
                switch (crit.usingAmmo.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.BallisticAmmo:
                        float damageMin = 0.4f;
                        float damageMax = 20f;
                        sizeThink = Main.Remap(ammoDef.blueprint.ammoDamage / shellCount, damageMin, damageMax, 0.25f, 1.5f);
                        sizeThink = Mathf.Clamp(sizeThink, 0.01f, float.PositiveInfinity);
                        break;
                    default:
                        sizeThink = 1f;
                        break;
                }
            }
            return sizeThink;
        }
    }

    /// <summary>
    /// Predicts the mech's heat after one trigger pull: a full shellCount of heat with ammo, or one
    /// unit's worth without.
    /// </summary>
    public float heatIfFired
    {
        get
        {
            if (ammoDef != null)
            {
                return ownerMech.heat + def.vHeat(shellCount);
            }
            else
            {
                return ownerMech.heat + def.vHeat(1);
            }
        }
    }

    /// <summary>
    /// True when the aim point lies within threshold degrees of the gun's firing axis, its local
    /// negative z. It is false when there is no mech or fire point.
    /// </summary>
    public bool GunCentered(float threshold = 5f)
    {
        if (ownerMech != null && firePoint != null)
        {
            Vector3 localAimPoint = firePoint.gun.InverseTransformPoint(ownerMech.aimPoint.position);
            float aimAngle = Vector3.Angle(-Vector3.forward, localAimPoint);
            if (aimAngle <= threshold)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Limits a point to a cone around the gun's firing direction while keeping its distance. The
    /// gun is briefly flipped so its forward is the firing direction, turned toward the point by at
    /// most threshold degrees, and the point is moved onto that new axis at its original distance.
    /// The gun's rotation is then restored. For example, a point 100 units away and 30 degrees
    /// off-axis with threshold 5 becomes a point 100 units away 5 degrees off-axis toward it.
    /// </summary>
    public Vector3 ClampFinalPoint(Vector3 inputCoordinate, float threshold = 5f)
    {
        if (firePoint != null)
        {
            Quaternion storeBefore = firePoint.gun.rotation;

            firePoint.gun.forward = -firePoint.gun.forward;
            Quaternion prevRot = firePoint.gun.rotation;
            firePoint.gun.LookAt(inputCoordinate, firePoint.gun.up);
            Quaternion targetRot = firePoint.gun.rotation;
            firePoint.gun.rotation = Quaternion.RotateTowards(prevRot, targetRot, threshold);

            Vector3 localIn = firePoint.gun.InverseTransformPoint(inputCoordinate);
            float mag = localIn.magnitude;
            localIn.x = 0f;
            localIn.y = 0f;

            localIn = localIn.normalized * mag;

            localIn = firePoint.gun.TransformPoint(localIn);

            // Restoring the stored rotation undoes both the flip and the turn, so the visible gun
            // does not move.
            firePoint.gun.rotation = storeBefore;
            return localIn;
        }
        // Without a fire point the input comes back unchanged.
        return inputCoordinate;
    }

    

    /// <summary>
    /// Shared by gauss and particle cannon trails: white throughout, fading in over the first 1
    /// percent of the trail and out after 75 percent.
    /// </summary>
    public static Gradient gradient_ppcTrail
    {
        get
        {
            if (_gradient_ppcTrail == null)
            {
                _gradient_ppcTrail = new Gradient();
                GradientColorKey[] gckArray = new GradientColorKey[2];
                GradientAlphaKey[] gakArray = new GradientAlphaKey[4];

                gckArray[0].color = Color.white;
                gckArray[0].time = 0f;
                gckArray[1].color = Color.white;
                gckArray[1].time = 1f;

                gakArray[0].alpha = 0.0f;
                gakArray[0].time = 0f;
                gakArray[1].alpha = 1.0f;
                gakArray[1].time = 0.01f;
                gakArray[2].alpha = 1.0f;
                gakArray[2].time = 0.75f;
                gakArray[3].alpha = 0.0f;
                gakArray[3].time = 1f;
                _gradient_ppcTrail.SetKeys(gckArray, gakArray);
            }
            return _gradient_ppcTrail;
        }
    }

    /// <summary>
    /// Null when no Critical is bound; callers such as recycleSpeed and Fire read it without
    /// checking.
    /// </summary>
    public ZBallistic def
    {
        get
        {
            if (crit != null)
            {
                return crit.blueprint.weaponDfn;
            }
            return null;
        }
    }

    /// <summary>
    /// Null with unlimited ammo; every fallback in this class checks it before reading ammo values.
    /// Reading it throws if crit is null.
    /// </summary>
    public Critical ammoDef
    {
        get
        {
            if (!crit.unlimitedAmmo)
            {
                return crit.usingAmmo;
            }
            return null;
        }
    }

    /// <summary>
    /// Missile ammo recoil counts per missile. Other ammo splits recoil across pellets: recoil 10
    /// with 5 pellets gives 2 per pellet, applied five times by Shoot. Without ammo, the weapon
    /// definition's recoil is used.
    /// </summary>
    public float recoil
    {
        get
        {
            if (ammoDef != null)
            {
                switch (ammoDef.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.MissileAmmo:
                    case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                        return ammoDef.blueprint.recoil;
                    default:
                        return ammoDef.blueprint.recoil / Mathf.Max(1, shellCount);
                }
            }
            return def.recoil;
        }
    }

    /// <summary>
    /// Ammo impact force is split across the ammo's projectiles per shot, with a divisor of at
    /// least 1.
    /// </summary>
    public float impactForce
    {
        get
        {
            if (ammoDef != null)
            {
                return ammoDef.blueprint.impactForce / Mathf.Max(1, ammoDef.blueprint.projectilesPerShot);
            }
            return def.impact_force;
        }
    }

    /// <summary>
    /// Missile ammo gives its own speed through customFloat6; everything else uses the weapon
    /// definition. It is 0 with no definition.
    /// </summary>
    public float velocity
    {
        get
        {
            if (def != null)
            {
                if (ammoDef != null)
                {
                    switch (ammoDef.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.MissileAmmo:
                        case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                            return ammoDef.blueprint.customFloat6; //missiles specifically
                        default:
                            break;
                    }
                }
                return def.velocity;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Missile ammo gives its own acceleration through customFloat7; a result of 0 makes
    /// ProjectileDef.Update skip the ramp and fly at full speed.
    /// </summary>
    public float acceleration
    {
        get
        {
            if (def != null)
            {
                if (ammoDef != null)
                {
                    switch (ammoDef.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.MissileAmmo:
                        case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                            return ammoDef.blueprint.customFloat7; //missiles specifically
                        default:
                            break;
                    }
                }
                return def.acceleration;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Projectiles per trigger pull. Bullet cannon and ballistic ammo crits use the ammo's count,
    /// or 0 with unlimited ammo. Missile launchers use their own blueprint's count. Every other
    /// type gives 0, which is why divisions elsewhere guard with Mathf.Max(1, …).
    /// </summary>
    public int shellCount
    {
        get
        {
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.BulletCannon:
                case CriticalBlueprint.SpecificType.BallisticAmmo:
                    {
                        if (ammoDef != null)
                        {
                            return ammoDef.blueprint.projectilesPerShot;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                case CriticalBlueprint.SpecificType.MissileLauncher:
                    {
                        return crit.blueprint.projectilesPerShot;
                    }
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Passes crit.owner through; ownerMech resolves a mech from it when it is a Variant.
    /// </summary>
    public object owner
    {
        get
        {
            if (crit != null)
            {
                return crit.owner;
            }
            return null;
        }
    }

    /// <summary>
    /// Recharge gained per second: a recycle time of 4 s gives 0.25, a full recharge from 0 in 4 s.
    /// Beams use their separate recharge time.
    /// </summary>
    public float recycleSpeed
    {
        get
        {
            if (def.beam != null)
            {
                return 1 / def.u_recharge_time;
            }
            return 1 / def.recycleTime;
        }
    }

    /// <summary>
    /// Non-beam weapons return 1 so the damage and width formulas that divide by it stay finite.
    /// </summary>
    public float laserFireTime
    {
        get
        {
            if (def.beam != null)
            {
                return def.u_fire_time;
            }
            return 1f;
        }
    }

    /// <summary>
    /// Returns null without a Critical. A new weapon starts fully recharged so it can fire at once.
    /// </summary>
    public static Weapon Mount(Critical wcrit, Firepoint nfirePoint)
    {
        Weapon nWep = null;
        if (wcrit != null)
        {
            nWep = new Weapon();
            nWep.crit = wcrit;
            nWep.firePoint = nfirePoint;
            nWep.recharge = 1f;
        }
        return nWep;
    }

    /// <summary>
    /// The four lists are created lazily, so they are never null when read through these
    /// properties.
    /// </summary>
    public LinkedList<ProjectileDef> projectiles
    {
        get
        {
            if (_projectiles == null)
            {
                _projectiles = new LinkedList<ProjectileDef>();
            }
            return _projectiles;
        }
    }

    public LinkedList<ProjectileDef> projectileDeletionPool
    {
        get
        {
            if (_projectileDeletionPool == null)
            {
                _projectileDeletionPool = new LinkedList<ProjectileDef>();
            }
            return _projectileDeletionPool;
        }
    }

    public LinkedList<BurstFireTask> burstFireTasks
    {
        get
        {
            if (_burstFireTasks == null)
            {
                _burstFireTasks = new LinkedList<BurstFireTask>();
            }
            return _burstFireTasks;
        }
    }

    public LinkedList<BurstFireTask> burstFireTasksDel
    {
        get
        {
            if (_burstFireTaskDel == null)
            {
                _burstFireTaskDel = new LinkedList<BurstFireTask>();
            }
            return _burstFireTaskDel;
        }
    }

    LinkedList<ProjectileDef> _projectiles;
    LinkedList<ProjectileDef> _projectileDeletionPool;
    LinkedList<BurstFireTask> _burstFireTasks;
    LinkedList<BurstFireTask> _burstFireTaskDel;
    Mech _mechOwner;

    /// <summary>
    /// Missile ammo replaces the weapon's range with its own. ProjectileDef.Update compares
    /// traveled against this, and the lock logic compares target distance.
    /// </summary>
    private float actualRange
    {
        get
        {
            if (def != null)
            {
                float useRange = def.range;

                if (ammoDef != null)
                {
                    switch (ammoDef.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.MissileAmmo:
                        case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                            useRange = ammoDef.blueprint.ammoRange;
                            break;
                        default:
                            break;
                    }
                }

                return useRange;
            }
            return 0f;
        }
    }

    /// <summary>
    /// A pull needs a working crit, full recharge and a fire point. Salvo and beam weapons start a
    /// BurstFireTask only when no beam is active and no full recharge is pending; with a beam
    /// active, the pull only re-arms the running tasks. Other weapons fire one shot at once and
    /// drain recharge even when out of ammo.
    /// </summary>
    public void Fire()
    {
        if (crit.functional)
        {
            if (recharge >= 1f)
            {
                if (firePoint != null)
                {
                    if (def.salvo != null || def.beam != null)
                    {
                        if (soloBeam == null)
                        {
                            if (!waitForFullRecharge)
                            {
                                bool canFire = false;
                                if (crit.unlimitedAmmo)
                                {
                                    canFire = true;
                                }
                                else if (!crit.unlimitedAmmo)
                                {
                                    if (crit.usingAmmo != null)
                                    {
                                        // Firing needs at least one round left. Missiles then take
                                        // a whole shellCount, so 3 rounds with a six-tube launcher
                                        // still fires and leaves the count at -3.
                                        if (crit.usingAmmo.ammoRounds > 0)
                                        {
                                            canFire = crit.usingAmmo.ammoRounds > 0;
                                            switch (crit.usingAmmo.blueprint.specificType)
                                            {
                                                case CriticalBlueprint.SpecificType.MissileAmmo:
                                                case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                                                    crit.usingAmmo.ammoRounds -= shellCount;
                                                    break;
                                                default:
                                                    crit.usingAmmo.ammoRounds -= 1;
                                                    break;
                                            }
                                        }
                                    }
                                }
                                if (canFire)
                                {
                                    BurstFireTask.BurstFire(this);
                                    MainSound();
                                }
                            }
                        }
                        else
                        {
                            // Re-arms every running task and starts the looped flyout sound once
                            // per task, though StreamSound does nothing while that sound is
                            // already playing.
                            foreach (var burst in burstFireTasks)
                            {
                                burst.laserFiring = true;
                                StreamSound();
                            }
                        }
                    }
                    else
                    {
                        bool canFire = true;
                        if (ammoDef != null)
                        {
                            if (crit.usingAmmo != null)
                            {
                                if (crit.usingAmmo.ammoRounds > 0)
                                {
                                    canFire = crit.usingAmmo.ammoRounds > 0;
                                    // One round is spent per single shot, whatever the pellet
                                    // count.
                                    crit.usingAmmo.ammoRounds -= 1;
                                }
                                else
                                {
                                    canFire = false;
                                }
                            }
                            else
                            {
                                canFire = false;
                            }
                        }
                        if (canFire)
                        {
                            ProjectileDef.Shoot(this);
                            MainSound();
                        }
                        recharge = 0f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The definition's own fire sound is used when present. Otherwise bullet cannons with ammo
    /// pick a tier by bulletSize, and plasma cannons use the flamer sound. Each sound runs on a
    /// temporary object parented to the gun, so it moves with the weapon, and is destroyed half a
    /// second after the clip ends.
    /// </summary>
    void MainSound()
    {
        bool played = false;
        if (def.fire != null)
        {
            if (def.fire.soundCached != null)
            {
                if (firePoint != null)
                {
                    GameObject gg = new GameObject("oneshotAudio");
                    AudioSource useSource = gg.AddComponent<AudioSource>();
                    useSource.rolloffMode = AudioRolloffMode.Logarithmic;
                    useSource.dopplerLevel = 0f;
                    useSource.spatialBlend = 1f;
                    useSource.clip = def.fire.soundCached.clip;
                    gg.transform.position = firePoint.transform.position;
                    gg.transform.SetParent(firePoint.gun);
                    useSource.volume = Main.reader.quickSettings.soundVolume;
                    AudioTool.AddNew(useSource, AudioTool.Feature.BeginningEndClickRemove);
                    useSource.Play();
                    GameObject.Destroy(gg, useSource.clip.length + 0.5f);
                    played = true;
                }
            }
        }
        if (!played)
        {
            if (ammoDef != null)
            {
                switch (crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.BulletCannon:
                        float bulletSz = bulletSize;
                        ZSound useSound = null;
                        // Same size tiers as the impact sounds in ProjectileDef.Update; above 1.5
                        // nothing plays here and audStreamSingle keeps its previous value.
                        if (bulletSz <= 0.25f)
                        {
                            useSound = snd_mgun;
                        }
                        else if (bulletSz <= 0.5f)
                        {
                            useSound = snd_ac2;
                        }
                        else if (bulletSz <= 0.75f)
                        {
                            useSound = snd_ac5;
                        }
                        else if (bulletSz <= 1f)
                        {
                            useSound = snd_ac10;
                        }
                        else if (bulletSz <= 1.5f)
                        {
                            useSound = snd_ac20;
                        }
                        if (useSound != null)
                        {
                            if (firePoint != null)
                            {
                                GameObject gg = new GameObject("oneshotAudio");
                                AudioSource useSource = gg.AddComponent<AudioSource>();
                                useSource.rolloffMode = AudioRolloffMode.Logarithmic;
                                useSource.dopplerLevel = 0f;
                                useSource.spatialBlend = 1f;
                                useSource.volume = Main.reader.quickSettings.soundVolume;
                                useSource.clip = useSound.clip;
                                gg.transform.position = firePoint.transform.position;
                                gg.transform.SetParent(firePoint.gun);
                                useSource.volume = Main.reader.quickSettings.soundVolume;
                                AudioTool.AddNew(useSource, AudioTool.Feature.BeginningEndClickRemove);
                                useSource.Play();
                                GameObject.Destroy(gg, useSource.clip.length + 0.5f);
                                // Remembered so Shoot can replay this clip for later bullet cannon
                                // shells that carry the firing flag.
                                audStreamSingle = useSound;
                            }
                        }
                        break;
                    case CriticalBlueprint.SpecificType.PlasmaCannon:
                        FlamerSoundSetup();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.PlasmaCannon)
                {
                    FlamerSoundSetup();
                }
            }
        }
    }

    /// <summary>
    /// Reads firePoint without a check, so it must only run while the weapon has a fire point,
    /// which Fire ensures before calling MainSound.
    /// </summary>
    void FlamerSoundSetup()
    {
        GameObject gg = new GameObject("oneshotAudio");
        AudioSource useSource = gg.AddComponent<AudioSource>();
        useSource.rolloffMode = AudioRolloffMode.Logarithmic;
        useSource.dopplerLevel = 0f;
        useSource.spatialBlend = 1f;
        useSource.clip = snd_flamer.clip;
        gg.transform.position = firePoint.transform.position;
        gg.transform.SetParent(firePoint.gun);
        useSource.volume = Main.reader.quickSettings.soundVolume;
        AudioTool.AddNew(useSource, AudioTool.Feature.BeginningEndClickRemove);
        useSource.Play();
        GameObject.Destroy(gg, useSource.clip.length + 0.5f);
        audStreamSingle = snd_flamer;
    }

    /// <summary>
    /// Each sound is loaded once by name from the common set through Mech.QuickSoundLoad and then
    /// shared by every weapon.
    /// </summary>
    public static ZSound snd_flamer
    {
        get
        {
            if (_snd_flamer == null)
            {
                _snd_flamer = Mech.QuickSoundLoad("wep_flame_fire_beg", "SETS/common");
            }
            return _snd_flamer;
        }
    }

    public static ZSound snd_mgun
    {
        get
        {
            if (_snd_mgun == null)
            {
                _snd_mgun = Mech.QuickSoundLoad("wep_mgun_fire", "SETS/common");
            }
            return _snd_mgun;
        }
    }

    public static ZSound snd_ac2
    {
        get
        {
            if (_snd_ac2 == null)
            {
                _snd_ac2 = Mech.QuickSoundLoad("wep_ac2_fire", "SETS/common");
            }
            return _snd_ac2;
        }
    }

    public static ZSound snd_ac5
    {
        get
        {
            if (_snd_ac5 == null)
            {
                _snd_ac5 = Mech.QuickSoundLoad("wep_ac5_fire", "SETS/common");
            }
            return _snd_ac5;
        }
    }

    public static ZSound snd_ac10
    {
        get
        {
            if (_snd_ac10 == null)
            {
                _snd_ac10 = Mech.QuickSoundLoad("wep_ac10_fire", "SETS/common");
            }
            return _snd_ac10;
        }
    }

    public static ZSound snd_ac20
    {
        get
        {
            if (_snd_ac20 == null)
            {
                _snd_ac20 = Mech.QuickSoundLoad("wep_ac20_fire", "SETS/common");
            }
            return _snd_ac20;
        }
    }

    public static ZSound snd_mortar
    {
        get
        {
            if (_snd_mortar == null)
            {
                _snd_mortar = Mech.QuickSoundLoad("wep_mort_fire", "SETS/common");
            }
            return _snd_mortar;
        }
    }

    /// <summary>
    /// Creates one AudioSource on the fire point the first time and restarts it only when stopped,
    /// so repeated calls while it plays do nothing.
    /// </summary>
    void StreamSound()
    {
        if (def.flyout != null)
        {
            if (def.flyout.soundCached != null)
            {
                if (audStream == null)
                {
                    audStream = firePoint.gameObject.AddComponent<AudioSource>();
                    audStream.clip = def.flyout.soundCached.clip;
                    audStream.dopplerLevel = 0f;
                    audStream.spatialBlend = 1f;
                    audStream.volume = Main.reader.quickSettings.soundVolume;
                }
                if (!audStream.isPlaying)
                {
                    audStream.Play();
                }
            }
        }
    }

    /// <summary>
    /// Null when the definition has no recharge sound, so Update's check skips the recharge audio.
    /// The loop volume set here is replaced by half volume each time Update starts it.
    /// </summary>
    private AudioSource recycleSound
    {
        get
        {
            if (_recycleSound == null)
            {
                if (def.u_recharge_sndCached != null)
                {
                    _recycleSound = firePoint.gameObject.AddComponent<AudioSource>();
                    _recycleSound.clip = def.u_recharge_sndCached.clip;
                    _recycleSound.loop = true;
                    _recycleSound.volume = Main.reader.quickSettings.soundVolume * 0.25f;
                }
            }
            return _recycleSound;
        }
    }

    /// <summary>
    /// Order matters: recharge and lock are updated first, then every projectile and burst task is
    /// stepped. Only after those loops are the queued deletions applied, since removing items
    /// during enumeration would throw. The muzzle light fade runs last.
    /// </summary>
    public void Update()
    {
        recharge = Mathf.MoveTowards(recharge, 1f, Time.deltaTime * recycleSpeed);
        if (ownerMech != null)
        {
            if (ownerMech.controlMode == Mech.ControlMode.Player)
            {
                // Only the player's mech plays the recharge loop, and only while recharge is below
                // 1.
                if (recycleSound != null)
                {
                    if (recharge < 1)
                    {
                        if (!recycleSound.isPlaying)
                        {
                            recycleSound.volume = Main.reader.quickSettings.soundVolume * 0.5f;
                            recycleSound.Play();
                        }
                    }
                    else
                    {
                        if (recycleSound.isPlaying)
                        {
                            recycleSound.Stop();
                        }
                    }
                }
            }
            switch (crit.blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.MissileLauncher:
                    float lockCap = crit.blueprint.customFloat9;
                    float prevLock = lockOn;
                    bool prevIsLocked = prevLock >= lockCap;
                    bool isLocked = false;


                    // Switching targets drops all progress, so lock has to build again on the new
                    // target.
                    if (target != ownerMech.targetMainBody)
                    {
                        lockOn = 0f;
                        target = ownerMech.targetMainBody;
                    }
                    if (ownerMech.targetMainBody != null && firePoint != null && ownerMech.isLocalOrPlayer)
                    {
                        if (firePoint.gun != null)
                        {
                            Vector3 localAimPoint = firePoint.gun.InverseTransformPoint(ownerMech.aimPoint.position);
                            Vector3 localTargetPoint = firePoint.gun.InverseTransformPoint(ownerMech.targetMainBody.position);

                            // The aim point is scaled to the target's depth along the gun axis so
                            // both are compared at the same distance: aim depth 50 and target
                            // depth 200 multiply the aim point by 4. Lock builds by 1 per second
                            // while the scaled aim is within 8 units of the target and the target
                            // is within actualRange.
                            float normalizeToCannonScale = localTargetPoint.z / localAimPoint.z;
                            localAimPoint *= normalizeToCannonScale;

                            if (Vector3.Distance(localAimPoint, localTargetPoint) < 8f && Vector3.Distance(ownerMech.transform.position, ownerMech.targetMainBody.position) <= actualRange)
                            {
                                lockOn = Mathf.MoveTowards(lockOn, lockCap, Time.deltaTime);
                                if (lockOn >= lockCap)
                                {
                                    // With cap 2, lock comes after 2 aligned seconds and jumps to
                                    // 8. It then takes 6 s of lost alignment, falling at 1 per
                                    // second, before lockOn drops below the cap.
                                    lockOn = lockCap * 4f;
                                }
                            }
                            else
                            {
                                lockOn = Mathf.MoveTowards(lockOn, 0f, Time.deltaTime);
                            }
                        }
                    }
                    isLocked = lockOn >= lockCap;
                    // Lock is compared before and after this frame. Gaining it sounds the player's
                    // alarm, tells the network which weapon locked and copies the lock to matching
                    // weapons. Losing it stops the cockpit lock sounds, sends the unlock and
                    // copies again. Still building makes the player's locking alarm sound on each
                    // frame the value rose.
                    if (!prevIsLocked && isLocked)
                    {
                        if (ownerMech.isLocalOrPlayer)
                        {
                            if (target != null)
                            {
                                if (ownerMech.controlMode == Mech.ControlMode.Player)
                                {
                                    ownerMech.LockMissileAlarm();
                                }
                            }
                            if (Main.reader.networked)
                            {
                                int use = -1;
                                // Finds this weapon's key in the mech's weapon table; -1 means it
                                // is not listed and no packet is sent.
                                foreach (var wp in ownerMech.weapons)
                                {
                                    if (wp.Value == this)
                                    {
                                        use = wp.Key;
                                    }
                                }
                                if (use != -1)
                                {
                                    Main.reader.network.SendReliableFile(ownerMech.Network_IntPacket(NetWrapper.DataType.WeapLock, use));
                                }
                            }
                        }
                        ShareLockOn();
                    }
                    else if (prevIsLocked && !isLocked)
                    {
                        if (ownerMech.controlMode == Mech.ControlMode.Player)
                        {
                            if (ownerMech.cockpitSounds.source.clip == ownerMech.cockpitSounds.snd_weaponLocked.clip
                                || ownerMech.cockpitSounds.source.clip == ownerMech.cockpitSounds.snd_weaponLocking.clip)
                            {
                                ownerMech.cockpitSounds.Stop();
                            }
                        }
                        if (Main.reader.networked)
                        {
                            int use = -1;
                            foreach (var wp in ownerMech.weapons)
                            {
                                if (wp.Value == this)
                                {
                                    use = wp.Key;
                                }
                            }
                            if (use != -1)
                            {
                                Main.reader.network.SendReliableFile(ownerMech.Network_IntPacket(NetWrapper.DataType.WeapUnlock, use));
                            }
                        }
                        ShareLockOn();
                    }
                    else if (!isLocked && !prevIsLocked)
                    {
                        if (lockOn > prevLock)
                        {
                            if (ownerMech.controlMode == Mech.ControlMode.Player)
                            {
                                if (target != null)
                                {
                                    ownerMech.LockingMissileAlarm();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        if (waitForFullRecharge)
        {
            if (recharge >= 1f)
            {
                waitForFullRecharge = false;
            }
        }

        // Projectiles only queue themselves for deletion here; the disposal below runs once
        // enumeration has finished.
        foreach (var proj in projectiles)
        {
            proj.Update();
        }
        foreach (var proj in burstFireTasks)
        {
            proj.Update();
        }
        if (projectileDeletionPool.Count > 0)
        {
            foreach (var proj in projectileDeletionPool)
            {
                projectiles.Remove(proj);
                // Disposal follows the weapon type. Lasers and missile launchers are destroyed
                // after 5 s, and bullet cannon rounds are deactivated and returned to
                // ParticleMachine.bulletPool. Everything else is destroyed at once along with its
                // spark emitter.
                switch (proj.owner.crit.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.Laser:
                    case CriticalBlueprint.SpecificType.MissileLauncher:
                        UnityEngine.Object.Destroy(proj.bullet.gameObject, 5f);
                        break;
                    case CriticalBlueprint.SpecificType.BulletCannon:
                        ParticleMachine.bulletPool.Add(proj.bullet.gameObject);
                        proj.bullet.gameObject.SetActive(false);
                        break;
                    default:
                        UnityEngine.Object.Destroy(proj.bullet.gameObject);
                        proj.CollVisualRemove();
                        break;
                }
            }
            projectileDeletionPool.Clear();
        }
        if (burstFireTasksDel.Count > 0)
        {
            foreach (var proj in burstFireTasksDel)
            {
                burstFireTasks.Remove(proj);
            }
            burstFireTasksDel.Clear();
        }
        // Lasers and bullet cannons fade the muzzle light at 8 per second, from full to dark in
        // 0.125 s; missile launchers take a full second. Other types keep their light.
        float lightFade = -1f;
        switch (crit.blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.Laser:
            case CriticalBlueprint.SpecificType.BulletCannon:
                lightFade = 8f;
                break;
            case CriticalBlueprint.SpecificType.MissileLauncher:
                lightFade = 1f;
                break;
        }
        // Reading muzzleLight here also creates the light on first use if the weapon has a fire
        // point.
        if (lightFade > 0f && muzzleLight != null)
        {
            muzzleLight.intensity = Mathf.MoveTowards(muzzleLight.intensity, 0f, Time.deltaTime * lightFade);
        }
    }

    /// <summary>
    /// Copies this weapon's lock value to every other weapon on the mech that has the same
    /// blueprint, so identical launchers gain and lose lock together.
    /// </summary>
    public void ShareLockOn()
    {
        foreach (var otherWeapon in ownerMech.weapons.Values)
        {
            if (otherWeapon != this)
            {
                if (otherWeapon.crit.blueprint == crit.blueprint)
                {
                    otherWeapon.lockOn = lockOn;
                }
            }
        }
    }

    /// <summary>
    /// Cached after the first successful lookup. While the owner is not a Variant it stays null and
    /// the lookup runs again on every access.
    /// </summary>
    public Mech ownerMech
    {
        get
        {
            if (_mechOwner == null && owner != null)
            {
                if (owner is Variant)
                {
                    _mechOwner = (owner as Variant).mechUser;
                }
            }
            return _mechOwner;
        }
    }
}
