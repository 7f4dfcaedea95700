/*
 * Turns a Mech component into a playable unit and later tears it down. SetUp runs once per mech:
 * it puts the mech under a new movement-node object and loads the model, animations, bones, camera
 * nodes, cockpit, curves, sounds, physics, criticals and audio. It then adds the mech to
 * world.mechs. UpdateEngineSpeed derives top speed and turning limits from engine rate, tonnage,
 * armor and MASC state. Del and OnDestroy unregister the mech and remove its HUD pieces and
 * network bench entries. Respawn and SpawnNetAILocal build new mechs over the network bench, and
 * each sets variant, chassis, IFF and control mode before SetUp runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Becomes true only at the end of SetUp, so a SetUp call that throws partway leaves it false.
    /// UpdateEngineSpeed skips writing movement limits while it is false.
    /// </summary>
    bool _began;

    public void SetUp()
    {
        if (!_began)
        {
            FirepointsReset();

            // The mech gets a new parent object that holds the MovementNode and, further down, the
            // Rigidbody. Moving or destroying that node therefore carries the mech with it.
            GameObject speedCollection = new GameObject("Mech node");
            mNode = speedCollection.AddComponent<MovementNode>();

            // Acceleration rates are scaled by 3.6. Backward top speed is 70% of forward speed
            // with the sign flipped, so a forward speed of 20 gives -14.
            mNode.acceleration = mechDfn.accel_rate * 3.6f;
            mNode.deceleration = mechDfn.decel_rate * 3.6f;
            mNode.topForwardSpeed = TemporaryMaxSpeedValues(chassis);
            mNode.topBackwardSpeed = -mNode.topForwardSpeed * 0.7f;
            mNode.user = this;
            mNode.turningDampenByForwardSpeedRatio = 0.365f;

            // The node copies the mech's pose before the mech is reparented, so the mech keeps its
            // world position and rotation under the node.
            speedCollection.transform.position = transform.position;
            speedCollection.transform.rotation = transform.rotation;

            transform.SetParent(speedCollection.transform);

            // The loaded model's first child is moved under this mech on layer 2, and its
            // now-empty wrapper is destroyed.
            GameObject ms = MechModel(chassisCodename);
            Main.SetLayerRecursively(ms, 2);
            ms.transform.GetChild(0).SetParent(transform);

            UnityEngine.Object.Destroy(ms);

            GameObject mc = gameObject;
            // GetChild(0) is the model root just moved in; its local transform is reset so it sits
            // exactly on the mech.
            mc.transform.GetChild(0).localPosition = Vector3.zero;
            mc.transform.GetChild(0).localRotation = Quaternion.identity;
            mc.transform.GetChild(0).localScale = Vector3.one;

            mc.transform.Rotate(0, 180, 0, Space.Self);

            // The Animation component sits on the model root, and every clip below is built from
            // the mech definition and the shared motion data.
            myAnimator = new CustomAnimator() { owner = this };
            myAnimator.animComp = gameObject.transform.GetChild(0).gameObject.AddComponent<Animation>();
            anim_Stand = GenerateMechAnimation(MechAnimType.Stand, mechDfn.anim_stand, Main.reader.motions);

            anim_Step = GenerateMechAnimation(MechAnimType.Step, mechDfn.anim_step, Main.reader.motions);
            anim_Walk = GenerateMechAnimation(MechAnimType.Walk, mechDfn.anim_walk, Main.reader.motions);
            anim_Trot = GenerateMechAnimation(MechAnimType.Trot, mechDfn.anim_trot, Main.reader.motions);
            anim_Run = GenerateMechAnimation(MechAnimType.Run, mechDfn.anim_run, Main.reader.motions);

            anim_fallf = GenerateMechAnimation(MechAnimType.Fallen, mechDfn.anim_fallf, Main.reader.motions, "fallf");
            anim_fallb = GenerateMechAnimation(MechAnimType.Fallen, mechDfn.anim_fallb, Main.reader.motions, "fallb");
            anim_getupf = GenerateMechAnimation(MechAnimType.GetUp, mechDfn.anim_getupf, Main.reader.motions, "getupf");
            anim_getupb = GenerateMechAnimation(MechAnimType.GetUp, mechDfn.anim_getupb, Main.reader.motions, "getupb");
            anim_collapse = GenerateMechAnimation(MechAnimType.Collapser, mechDfn.anim_collapser, Main.reader.motions, "collapser");

            // All ten clips are registered only when the walk clip exists. Locomotion clips loop
            // and fall, get-up and collapse clips play once. Every state is then disabled, so
            // nothing plays until the stand clip is started further down.
            if (anim_Walk != null)
            {
                anim_Stand.wrapMode = WrapMode.Loop; anim_Step.wrapMode = WrapMode.Loop; anim_Walk.wrapMode = WrapMode.Loop; anim_Trot.wrapMode = WrapMode.Loop; anim_Run.wrapMode = WrapMode.Loop; anim_fallf.wrapMode = WrapMode.Once; anim_fallb.wrapMode = WrapMode.Once; anim_getupf.wrapMode = WrapMode.Once; anim_getupb.wrapMode = WrapMode.Once; anim_collapse.wrapMode = WrapMode.Once;
                myAnimator.animComp.AddClip(anim_Stand, anim_Stand.name);
                myAnimator.animComp.AddClip(anim_Step, anim_Step.name);
                myAnimator.animComp.AddClip(anim_Walk, anim_Walk.name);
                myAnimator.animComp.AddClip(anim_Trot, anim_Trot.name);
                myAnimator.animComp.AddClip(anim_Run, anim_Run.name);
                myAnimator.animComp.AddClip(anim_fallf, anim_fallf.name);
                myAnimator.animComp.AddClip(anim_fallb, anim_fallb.name);
                myAnimator.animComp.AddClip(anim_getupf, anim_getupf.name);
                myAnimator.animComp.AddClip(anim_getupb, anim_getupb.name);
                myAnimator.animComp.AddClip(anim_collapse, anim_collapse.name);

                foreach (AnimationState animState in myAnimator.animComp)
                {
                    animState.enabled = false;
                }
            }

            // Bones are looked up by name anywhere under the mech. Each foot-leaf is a fresh empty
            // under its calf, and it is moved onto the foot once the stand clip has been started.
            head = Main.FindByName(transform, "head");
            torso = Main.FindByName(transform, "torso");
            _torsoPolygons = Main.FindByName(transform, "torso_polys");
            _torsoMesh = _torsoPolygons.gameObject.GetComponent<MeshRenderer>();
            rThigh = Main.FindByName(transform, "rthigh");
            rCalf = Main.FindByName(transform, "rcalf");
            rFoot = Main.FindByName(transform, "rfoot");
            rFootLeaf = new GameObject("rfootleaf").transform;
            rFootLeaf.SetParent(rCalf);

            lThigh = Main.FindByName(transform, "lthigh");
            lCalf = Main.FindByName(transform, "lcalf");
            lFoot = Main.FindByName(transform, "lfoot");
            lFootLeaf = new GameObject("lfootleaf").transform;
            lFootLeaf.SetParent(lCalf);

            rarm = Main.FindByName(transform, "rarm");
            rhand = Main.FindByName(rarm, "rhand");

            // A model without a hand bone gets an empty transform at the arm origin, so later code
            // always has a hand. Its rest rotation is stored right after.
            if (rhand == null)
            {
                rhand = new GameObject("rhand").transform;
                rhand.SetParent(rarm);
                rhand.localPosition = Vector3.zero;
                rhand.localRotation = Quaternion.identity;
            }

            rhandRotation = rhand.localRotation;

            larm = Main.FindByName(transform, "larm");
            lhand = Main.FindByName(larm, "lhand");

            if (lhand == null)
            {
                lhand = new GameObject("lhand").transform;
                lhand.SetParent(larm);
                lhand.localPosition = Vector3.zero;
                lhand.localRotation = Quaternion.identity;
            }

            lhandRotation = lhand.localRotation;


            myAnimator.PlaySimple(myAnimator.animComp[anim_Stand.name], 0);

            rFootLeaf.position = rFoot.position;
            lFootLeaf.position = lFoot.position;

            // Both camera nodes hang from a center node at the mech's origin, placed at (-4, 2,
            // 10) and (0, 14, 15) in that center's local space.
            cameraNodes_center = new GameObject().transform;
            cameraNode_2 = new GameObject().transform;
            cameraNode_2.SetParent(cameraNodes_center);

            cameraNodes_center.SetParent(transform);
            cameraNodes_center.localPosition = Vector3.zero;
            cameraNodes_center.localRotation = Quaternion.identity;

            cameraNode_2.localPosition = new Vector3(-4, 2, 10);
            cameraNode_2.localRotation = Quaternion.identity;

            cameraNode_3 = new GameObject().transform;
            cameraNode_3.SetParent(cameraNodes_center);
            cameraNode_3.localRotation = Quaternion.identity;
            cameraNode_3.localPosition = new Vector3(0, 14, 15);

            // The aim point has no parent, so it does not follow the mech; OnDestroy destroys it
            // separately. It starts 30 units along the torso's negative forward axis.
            aimPoint = new GameObject("Aim point").transform;
            aimPoint.position = torso.position + -torso.forward * 30;

            if (!Main.reader.skipCockpits)
            {
                // The cockpit file name is built from the chassis codename, as in "mech_" +
                // codename + "_hud.flt".
                string cockPit = "mech_" + chassisCodename + "_hud.flt";

                try 
                {
                    GameObject cockPitObject = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefix(cockPit), Main.reader.mechMaterials);
                    cockpit = cockPitObject.transform.GetChild(0);
                    // The cockpit is moved under the torso and its loader wrapper is destroyed.
                    // Children of the cockpit's second child whose names contain "crack" or "ding"
                    // start hidden.
                    cockPitObject.transform.GetChild(0).SetParent(torso);
                    cockpit.localPosition = Vector3.zero;
                    Destroy(cockPitObject);
                    cockpit.localRotation = Quaternion.identity;

                    foreach (Transform t in cockpit.GetChild(1))
                    {
                        if (t.gameObject.name.Contains("crack") || t.gameObject.name.Contains("ding"))
                        {
                            t.gameObject.SetActive(false);
                        }
                    }
                }
                catch
                {
                    // Any failure sets the shared skipCockpits flag. Every mech set up after this
                    // one then skips cockpit loading and gets the dummy below.
                    Debug.LogError("No-Cockpit patch found! Cockpits will not be loaded from this point.");
                    Main.reader.skipCockpits = true;
                }
            }

            // When cockpits are skipped, an empty dummy is created, so cockpit is not left null on
            // this path.
            if (Main.reader.skipCockpits)
            {
                cockpit = new GameObject("Dummy cockpit").transform;
                cockpit.SetParent(torso, false);
            }

            #region Curve setups

            // This curve maps translation speed to a blend weight: 0 at rest, one third at walk,
            // two thirds at trot and 1 at run. With linear keys, a speed halfway between the walk
            // and trot thresholds gives 0.5.
            Keyframe[] k = new Keyframe[]
            {
            new Keyframe(0, 0),
            new Keyframe(animation_Translation_Walk, 0.33333334f),
            new Keyframe(animation_Translation_Trot, 0.6666667f),
            new Keyframe(animation_Translation_Run, 1)
            };
            speedBlendCurve = new AnimationCurve(k);
            Main.SetCurveLinear(speedBlendCurve);

            // This curve maps translation speed to clip playback speed, using the per-gait speed
            // constants and interpolating linearly between them.
            Keyframe[] k2 = new Keyframe[]
            {
            new Keyframe(0, 0),
            new Keyframe(animation_Translation_Step, animation_Speed_Step),
            new Keyframe(animation_Translation_Walk, animation_Speed_Walk),
            new Keyframe(animation_Translation_Trot, animation_Speed_Trot),
            new Keyframe(animation_Translation_Run, animation_Speed_Run)
            };
            speedBlendCurveB = new AnimationCurve(k2);
            Main.SetCurveLinear(speedBlendCurveB);

            // The walk foot curves run over a normalized cycle from 0 to 1 with values from -1 to
            // 1. Left passes 0 at 0.033 and reaches -1 at 0.25, while right reaches 1 at 0.25 and
            // -1 at 0.75.
            Keyframe[] k3 = new Keyframe[]
            {
            //left step
            new Keyframe(0f, 1),
            new Keyframe(0.033333335f, 0),
            new Keyframe(0.25f, -1),
            new Keyframe(0.5f, 0),
            new Keyframe(0.75f, 1),
            new Keyframe(1f, 1),
            };

            Keyframe[] k4 = new Keyframe[]
            {
            //right step
            new Keyframe(0f, 0),
            new Keyframe(0.25f, 1),
            new Keyframe(0.5f, 1),
            new Keyframe(0.53333336f, 0),
            new Keyframe(0.75f, -1),
            new Keyframe(1f, 0)
            };

            footStepCurve_walk_L = new AnimationCurve(k3);
            footStepCurve_walk_R = new AnimationCurve(k4);
            Main.SetCurveLinear(footStepCurve_walk_L);
            Main.SetCurveLinear(footStepCurve_walk_R);

            // The trot curves use the same value range with tighter timing: the left foot reaches
            // -1 at about 0.117 instead of 0.25.
            Keyframe[] k5 = new Keyframe[]
            {
                //left step
                new Keyframe(0f, 1),
                new Keyframe(0.033333335f, 0),
                new Keyframe(0.11666667f, -1),
                new Keyframe(0.5f * 0.5f, 0),
                new Keyframe(0.75f, 1),
                new Keyframe(1f, 1),
            };

            Keyframe[] k6 = new Keyframe[]
            {
                //right step
                new Keyframe(0f, 1),
                new Keyframe(0.5f, 0),
                new Keyframe(0.53333336f, -1),
                new Keyframe(0.5f*1.5f, 0),
                new Keyframe(1.25f, 1),
                new Keyframe(1f, 1),
            };

            footStepCurve_trot_L = new AnimationCurve(k5);
            footStepCurve_trot_R = new AnimationCurve(k6);
            Main.SetCurveLinear(footStepCurve_trot_L);
            Main.SetCurveLinear(footStepCurve_trot_R);

            // QuickSoundLoad returns null when the key is not listed, so these sound fields can be
            // null.
            footTestSound = QuickSoundLoad("soilDefault");

            #region Sound presets

            sound_destroyed = QuickSoundLoad("mech_crushed");
            sound_powerup = QuickSoundLoad("mech_engine_up");
            sound_shutDown = QuickSoundLoad("mech_engine_down");
            sound_landing = QuickSoundLoad("mech_landing");
            sound_fallen = QuickSoundLoad("mech_falling");
            sound_flush = QuickSoundLoad("mech_flush_coolant");

            #endregion
            #endregion
            // The torso box collider starts disabled. It is sized from the torso mesh's bounding
            // box only when a ZNodeInstance is present, and otherwise keeps Unity's default size.
            torsoCollider = torso.gameObject.AddComponent<BoxCollider>();
            torsoCollider.enabled = false;

            if (torsoPolygons.gameObject.GetComponent<ZNodeInstance>() != null)
            {
                torsoCollider.size = torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes.unk140.size;
                torsoCollider.center = torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes.unk140.center;
            }

            // The Rigidbody goes on the movement node. Infinite drag and angular drag, frozen
            // rotation and no gravity keep it from drifting or spinning under physics forces of
            // its own.
            rBody = mNode.gameObject.AddComponent<Rigidbody>();
            rBody.isKinematic = false;
            rBody.constraints = RigidbodyConstraints.FreezeRotation;
            rBody.useGravity = false;
            rBody.angularDrag = Mathf.Infinity;
            rBody.drag = Mathf.Infinity;

            unitColliderManager = torso.gameObject.AddComponent<UnitColliderManager>();
            unitColliderManager.owner = this;

            // Weapon criticals mount themselves, and each AMS critical also gets its own
            // standalone AMS object.
            foreach (Critical c in criticals)
            {
                c.MountIfWeapon();

                if (c.blueprint.specificType == CriticalBlueprint.SpecificType.AMS)
                {
                    GameObject go = new GameObject("AMS");
                    AMS newAms = go.AddComponent<AMS>();
                    newAms.critical = c;
                }
            }

            // This runs while _began is still false, so it only evaluates speeds and leaves the
            // node's initial limits untouched.
            UpdateEngineSpeed();
            betty = gameObject.AddComponent<Betty>();
            betty.SetOwner(this);
            cockpitSounds = new CockpitSounds(this);

            // The engine source is fully 3D, looping, silent and without doppler, and it starts
            // playing right away so later volume changes make it audible. If the clip lookup
            // throws, the error is logged and setup continues.
            engineSound = torso.gameObject.AddComponent<AudioSource>();
            try
            {
                engineSound.clip = Mech.QuickSoundLoad("mech_engine", "SETS/mech").clip;
            } catch {
                Debug.LogError("Error loading sound file");
            }
            engineSound.spatialBlend = 1;
            engineSound.loop = true;
            engineSound.volume = 0;
            engineSound.dopplerLevel = 0;

            engineSound.Play();
            // The jump-jet source is set up the same way but is not started here.
            jumpJetSound = torso.gameObject.AddComponent<AudioSource>();
            try
            {
                jumpJetSound.clip = Mech.QuickSoundLoad("mech_jumpjet", "SETS/mech").clip; ;
            } catch
            {
                Debug.LogError("Error loading sound file");
            }
            jumpJetSound.spatialBlend = 1;
            jumpJetSound.loop = true;
            jumpJetSound.dopplerLevel = 0;

            // The Contains check keeps the mech from being added to the world list twice.
            if (!world.mechs.Contains(this))
            {
                world.mechs.AddLast(this);
            }

            //no block this game object.
            torsoCollider.gameObject.layer = LayerMask.NameToLayer("Mech");

            // GAME MECH SET UP
            cameraMode = CameraMode.ThirdHigh;

            cameraMode = CameraMode.First;

            if (controlMode == ControlMode.Player)
            {
                // Player mechs switch power on by themselves two seconds later, and a missing
                // sensor, life support or cockpit each adds a dock message.
                Invoke("AutoPowerup", 2f);

                if (variant.sensors == null)
                {
                    HDock.AddEntry("Sensors not installed.", 0);
                }

                if (variant.lifeSupport == null)
                {
                    HDock.AddEntry("Life support not installed.", 0);
                }

                if (variant.cockpit == null)
                {
                    HDock.AddEntry("Cockpit not installed.", 0);
                }
            }

            regCol = new GameObject("Region collidee").AddComponent<RegionCollidee>();
            regCol.trackedTransform = transform;

            _began = true;
        }
    }

    void AutoPowerup()
    {
        // Called through Invoke by name from SetUp, so renaming it breaks the delayed power-up.
        power = true;
    }

    bool _mascEngaged;
    /// <summary>
    /// Gets if MASC is engaged.
    /// </summary>
    public bool mascEngaged {
        // The getter mirrors the MASC equipment state and reads false when no MASC is installed.
        get {
            if (variant.masc != null) {
                _mascEngaged = variant.masc.mascEngaged;
            } else {
                _mascEngaged = false;
            }
            return _mascEngaged;
        }

        // Writes reach the MASC only while it is functional. The warning voice plays only on a
        // false-to-true change for a player mech, and the cached value is re-read afterwards, so a
        // failed write leaves the old state.
        set {
            if (variant.masc != null) {
                if (variant.masc.functional) {
                    if (variant.masc.mascEngaged != value) {
                        if (value && betty != null && controlMode == ControlMode.Player) {
                            betty.Play(betty.snd_mascEngaged, 0, true);
                        }
                    }

                    variant.masc.mascEngaged = value;
                }

                _mascEngaged = variant.masc.mascEngaged;
            } else {
                _mascEngaged = false;
            }
        }
    }

    /// <summary>
    /// Speed is engine rate over tonnage times 10.8. For example, 300 / 60 = 5 and 5 × 10.8 = 54.
    /// </summary>
    public static float WalkSpeed(int engineRate, float tonnage) {
        return ((float)engineRate) / (float)tonnage * 10.8f;
    }

    /// <summary>
    /// The rate-to-tonnage ratio is multiplied by 1.5 and rounded up before scaling. For example, 5
    /// × 1.5 = 7.5 rounds up to 8, and 8 × 10.8 = 86.4.
    /// </summary>
    public static float RunSpeed(int engineRate, float tonnage) {
        return Mathf.Ceil((float)engineRate / (float)tonnage * 1.5f) * 10.8f;
    }

    public void UpdateEngineSpeed() {
        if (variant.engine != null) {
            float walkingThreshold = 0;
            bool mascActive = mascEngaged;

            // A penalty of 10.8 applies only to armor whose blueprint customInt2 equals 3.
            float armorPenalty = 0;
            float mascMultiplier = 1;

            if (variant.armorType != null && variant.armorType.blueprint.customInt2 == 3) {
                armorPenalty = 10.8f;
            }

            walkingThreshold = RunSpeed(variant.engine.engineRate, tonnage);

            // With MASC on, the limit becomes twice a walk speed reduced in proportion to the
            // penalty. For engine 300 and 60 t with the penalty: 54 − 54 × 10.8 / 86.4 = 47.25,
            // which doubles to 94.5, and the multiplier is 47.25 / 54 = 0.875.
            if (mascEngaged) {
                float defSpeed = WalkSpeed(variant.engine.engineRate, tonnage);
                float originalSpeed = defSpeed;
                float reducedWalkSpeed = defSpeed - (defSpeed * armorPenalty / walkingThreshold);

                walkingThreshold = reducedWalkSpeed * 2f;
                mascMultiplier = reducedWalkSpeed / originalSpeed;
            }
            else {
                // Without MASC, the penalty is subtracted from run speed. For example, 86.4 − 10.8
                // = 75.6, giving a multiplier of 75.6 / 86.4 = 0.875; with no penalty the
                // multiplier stays 1.
                float beforeRemv = walkingThreshold;

                walkingThreshold -= armorPenalty;

                mascMultiplier = walkingThreshold / beforeRemv;
            }

            if (_began) {
                // The limit is scaled by about 1/3.6. Top speeds then move toward it by at most
                // deltaTime × 8 per call, so repeated calls ease the speed in rather than jumping
                // to it.
                walkingThreshold *= 0.277778f;

                float changeRate = Time.deltaTime * 8;
                mNode.topForwardSpeed = Mathf.MoveTowards(mNode.topForwardSpeed, walkingThreshold, changeRate);
                mNode.topBackwardSpeed = Mathf.MoveTowards(mNode.topBackwardSpeed, -walkingThreshold * 0.7f, changeRate);

                float multiplier = 1;
                
                if (mascActive) {
                    multiplier = 2;
                }

                float speedConv = 3.6f;

                mNode.acceleration = mechDfn.accel_rate * speedConv;
                mNode.deceleration = mechDfn.decel_rate * speedConv;
                mNode.user = this;

                float maxTurn = 3.39f;
                float minTurn = 1.8f;

                // The definition's turn rate is remapped from the 3.39–1.8 range onto the 45–33.75
                // range. Turning acceleration is twice that value and turning deceleration equals
                // it.
                float mechTurn = Main.Remap(mechDfn.max_turn_rate, maxTurn, minTurn, 45f, 33.75f);    // Convert turn rate [deg per sec] to max turning speed [deg/sec]
                mNode.maxTurningSpeed = mechTurn;

                mNode.turningAcceleration = mechTurn * 2f;
                mNode.turningDeceleration = mechTurn;

                // MASC doubles acceleration and turning values first, and then the armor-derived
                // multiplier scales them. With MASC and the penalty, the result is 2 × 0.875 =
                // 1.75 times the base values.
                mNode.acceleration *= multiplier;
                mNode.deceleration *= multiplier;

                mNode.maxTurningSpeed *= multiplier;
                mNode.turningAcceleration *= multiplier;
                mNode.turningDeceleration *= multiplier;

                mNode.acceleration *= mascMultiplier;
                mNode.deceleration *= mascMultiplier;

                mNode.maxTurningSpeed *= mascMultiplier;
                mNode.turningAcceleration *= mascMultiplier;
                mNode.turningDeceleration *= mascMultiplier;
            }
        }
    }

    /// <summary>
    /// The lookup scans the first sound definition set under the subfolder and takes the first
    /// entry whose key field matches. It keeps that entry's file name without extension and returns
    /// null when nothing matches.
    /// </summary>
    public static ZSound QuickSoundLoad(string key, string subfolder = "SETS/mech")
    {
        string set_soil = null;

        foreach (KeyValuePair<string, SimpleJSON.JSONNode> node in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], subfolder))
        {
            SimpleJSON.JSONNode sN = node;
            if (sN[0] == key)
            {                
                set_soil = Path.GetFileNameWithoutExtension(sN[1]);
                break;
            }
        }

        if (set_soil != null)
        {
            return ZSound.FromFile(set_soil);
        }

        return null;
    }

    private void OnDestroy() 
    {
        // Threat entries for this mech are removed from every other mech's table before the mech
        // leaves the world list.
        RemoveAllThreat();

        // NET BENCH DESTROY MOD
        if (controlMode == ControlMode.Networked || controlMode == ControlMode.NetAIRemote)
        {
            // For networked mechs, this mech's sub-ID is dropped from the owning client's incoming
            // variants. The client's whole entry is removed once it holds no more variants.
            Dictionary<int, Variant> m;
            if (world.netBenchWrapper.incomingVariants.TryGetValue(myNetworkController.myClientData.id, out m))
            {
                if (m.ContainsKey(myNetSubID))
                {
                    m.Remove(myNetSubID);
                }

                if (m.Count <= 0)
                {
                    world.netBenchWrapper.incomingVariants.Remove(myNetworkController.myClientData.id);
                }
            }
        }

        if (world.playerMech == this)
        {
            Main.reader.playerMech = null;
        }

        world.mechs.Remove(this);

        // The aim point has no parent, so it is destroyed by hand here.
        if (aimPoint != null) {
            UnityEngine.Object.Destroy(aimPoint.gameObject);
        }

        DestroyHUD();
    }

    private void RemoveAllThreat()
    {
        foreach (Mech m in world.mechs)
        {
            if (m != this && m.threats.ContainsKey(this)) {
                m.threats.Remove(this);
            }
        }
    }

    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }

    /// <summary>
    /// Set once by Del; repeated Del calls then do nothing.
    /// </summary>
    bool _inDeletionProcess;
    public bool inDeletionProcess { get { return _inDeletionProcess; } }

    /// <summary>Deletes a mech</summary>
    /// <param name="immediate">Delete immediate will remove the game object from the game scene immediately.
    /// Default value = false.</param>
    public void Del(bool immediate = false)
    {
        if (!inDeletionProcess)
        {
            _inDeletionProcess = true;

            if (world.playerMech == this)
            {
                Main.reader.playerMech = null;
            }

            world.mechs.Remove(this);
            DestroyHUD();

            // Destroying the movement node also destroys this mech, because the mech is its child,
            // and that triggers OnDestroy. Immediate mode uses DestroyImmediate instead of
            // end-of-frame destruction.
            if (mNode != null)
            {
                if (!immediate) {
                    UnityEngine.Object.Destroy(mNode.gameObject);
                } else {
                    UnityEngine.Object.DestroyImmediate(mNode.gameObject);
                }
            }
        }
    }

    public void DestroyRadarIcon() {
        // The icon reference is cleared even when its main object is already gone.
        if (_radarIcon != null) {
            if (_radarIcon.main != null) {
                UnityEngine.Object.Destroy(_radarIcon.main.gameObject);
            }

            _radarIcon = null;
        }
    }

    private void DestroyHUD()
    {
        // Each HUD element is destroyed only when this mech owns it, so another mech's HUD is left
        // alone.
        if (ui != null)
        {
            if (ui.weaponsRack != null)
            {
                if (ui.weaponsRack.owner == this)
                {
                    ui.weaponsRack.Destroy();
                }
            }

            if (ui.equipmentRack != null)
            {
                if (ui.equipmentRack.owner == this)
                {
                    ui.equipmentRack.Destroy();
                }
            }

            DestroyRadarIcon();

            if (ui.radarUI != null)
            {
                if (ui.radarUI.owner == this)
                {
                    ui.radarUI.Destroy();
                }
            }

            if (ui.compassUI != null)
            {
                if (ui.compassUI.owner == this)
                {
                    ui.compassUI.Destroy();
                }
            }

            if (ui.targeting != null)
            {
                if (ui.targeting.mechOwner == this)
                {
                    ui.targeting.Destroy();
                }
            }

            if (ui.speedMeter != null) {
                if (ui.speedMeter.owner == this) {
                    ui.speedMeter.Destroy();
                }
            }
        }
    }

    public void Respawn()
    {
        // The local-player flag is read before teardown starts.
        bool fromLocal = networkedLocalPlayer;
        DestroyHUD();

        if (networkedLocalPlayer)
        {
            // For the local player, a ClearMech packet with ID -2 is sent reliably. Position, IFF,
            // control mode and the remote flag are copied into locals for the ghost to use after
            // this mech is deleted.
            NetBenchPacket respPacket = Network_TriggerPacket(NetWrapper.DataType.ClearMech, -2);
            world.netBenchWrapper.netBench.SendReliableFile(respPacket, 1);

            Vector3 savedPosition = mNode.transform.position;
            GameObject go = new GameObject("Respawn ghost");
            RespawnGhost ghost = go.AddComponent<RespawnGhost>();
            
            bool remAIorOnlinePlayer = remoteAIorOnlinePlayer;
            IFF newIFF = iff;
            ControlMode cMode = controlMode;

            ghost.StartCommands = () => {
                // The ghost's commands rebuild a mech only while the UI is in game. For a local
                // player, the rebuilt mech gets a fully repaired copy of the next variant. It is
                // placed on a random node for its IFF, set up, made the player mech and announced
                // to the others.
                if (ui.stage == MainUI.Stage.InGame) {
                    GameObject go = new GameObject("Mech");
                    go.transform.position = savedPosition;
                    world.MoveToRandomNode(go, newIFF);

                    NetBenchClient sentClient = null;
                    if (remAIorOnlinePlayer) {
                        sentClient = myNetworkController.myClientData;
                    }

                    Mech m = go.AddComponent<Mech>();

                    if (fromLocal) {
                        VariantMini v = (VariantMini)Main.nextVariant;
                        v.FullRepair();
                        m.variant = v;
                    }

                    m.chassis = m.variant.chassis;
                    m.iff = newIFF;
                    m.controlMode = cMode;

                    if (sentClient != null) {
                        m.myNetworkController.myClientData = sentClient;
                    }

                    m.SetUp();
                    world.playerMech = m;
                    m.RespawnOnRemote(-2, true);
                }
            };
        }

        // The mech is deleted in every case; a replacement is arranged only on the local-player
        // path above.
        Del();
    }

    /// <summary>Spawns a bot of a custom area mech spawner that this client leads: driven here, shown to the others</summary>
    public static Mech SpawnNetAILocal(VariantMini v, IFF newIFF, Vector3 position, CustomAreaMechSpawner camek)
    {
        GameObject go = new GameObject("Mech");
        go.transform.position = position;

        // Variant, chassis, IFF, control mode, spawner and sub-ID are all set before SetUp,
        // because SetUp reads the variant and control mode. RespawnOnRemote runs last, after the
        // mech is fully built.
        Mech m = go.AddComponent<Mech>();
        m.variant = v;
        m.chassis = m.variant.chassis;
        m.iff = newIFF;
        m.controlMode = ControlMode.NetAILocal;
        m.localCamek = camek;
        m.ResetSubID(true);

        m.SetUp();
        m.RespawnOnRemote(-2);
        return m;
    }

    internal NetworkError SendReliableFile(NetBenchPacket p, int destiny = 1)
    {
        // The packet goes straight to the world's network bench, and the destination defaults to
        // 1.
        return world.netBenchWrapper.netBench.SendReliableFile(p, destiny);
    }

    void NeutralizeNetState()
    {
        // Sets the control mode to Empty and drops the raw network controller reference.
        controlMode = ControlMode.Empty;
        myNetworkControllerRaw = null;
    }
}
