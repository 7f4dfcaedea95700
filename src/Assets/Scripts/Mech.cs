/*
 * Holds the core runtime state of a controllable mech: its life state, camera view, foot planting,
 * fire mode, weapon selection and threat bookkeeping, with setters that fire side effects only
 * when a value actually changes. The state setter drives fall, get-up and destruction, which means
 * voice lines, animator poses, explosion effects, camera ejection and NetBench packets and score
 * counters. Weapon data lives in the variant, and the fire-mode, weapon and group setters keep the
 * local choice and its network copy in step. Cockpit voice lines for a new weapon or group are
 * spoken by delayed coroutines, which are restarted on each change. Mech definitions are loaded
 * lazily from the main reader's raw data and cached per chassis.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class Mech : MonoBehaviour
{
    public Betty betty;
    public Mech.CockpitSounds cockpitSounds;

    public Chassis chassis;

    /// <summary>
    /// Backing field for state; the setter reads it as the previous state before it overwrites it
    /// at its end.
    /// </summary>
    State _state;
    public State state
    {
        get
        {
            return _state;
        }
        set
        {
            // Every side effect below runs only on a real change, so setting the same state again
            // does nothing but store it.
            if (_state != value)
            {
                // The torso collider is turned on only for the Destroyed state and off for every
                // other state.
                if (value != State.Destroyed)
                {
                    torsoCollider.enabled = false;
                }
                else
                {
                    torsoCollider.enabled = true;
                }
                switch (value)
                {
                    case State.Motion:
                        // The gyro-ok line plays only for the player's mech and only when Motion
                        // follows GetUp, so moving off from any other state stays silent.
                        if(controlMode == ControlMode.Player && _state == State.GetUp)
                        {
                            betty.Play(betty.snd_gyro_ok, 0, true);
                        }
                        break;
                    case State.Fallen:
                        if (controlMode == ControlMode.Player)
                        {
                            betty.Play(betty.snd_gyro_overload, 0, true);
                        }
                        break;
                    case State.GetUp:
                        // For the local or player mech, getting up needs more than 2 working
                        // actuators in each leg and an animator timer of at least 1; remote mechs
                        // are always allowed, since their state comes from the network.
                        bool getUp = false;
                        if (isLocalOrPlayer)
                        {
                            if(variant.WorkingLegActuators(Critical.MechPart.LegL) > 2 && variant.WorkingLegActuators(Critical.MechPart.LegR) > 2)
                            {
                                if(myAnimator.customTimer >= 1f)
                                {
                                    getUp = true;
                                }
                            }
                            else
                            {
                                if(controlMode == ControlMode.Player)
                                {
                                    HDock.AddEntry("Leg actuator malfunction.");
                                }
                            }
                        }
                        else
                        {
                            getUp = true;
                        }
                        // The get-up checks apply only when leaving Fallen; from any other state
                        // GetUp is stored with no checks.
                        if (_state == State.Fallen)
                        {
                            if (getUp)
                            {
                                if (myAnimator.customTimer >= 1f)
                                {
                                    // The get-up animation mirrors the fall direction. If the
                                    // animator is in neither fallen pose, value is set back to the
                                    // old state, so the transition is cancelled.
                                    if (myAnimator.state == CustomAnimator.State.FallenForward)
                                    {
                                        myAnimator.state = CustomAnimator.State.GetUpForward;
                                    }
                                    else if (myAnimator.state == CustomAnimator.State.FallenBackward)
                                    {
                                        myAnimator.state = CustomAnimator.State.GetUpBackward;
                                    }
                                    else
                                    {
                                        value = _state;
                                    }
                                }
                                // The GetUp trigger is sent whenever getting up was granted, even
                                // on the branch where the timer check above did not change the
                                // animator.
                                if (networkedLocalPlayer)
                                {
                                    netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.GetUp, -2), 1);
                                }
                            }
                            else
                            {
                                // A refused get-up turns value back to Fallen, and the final
                                // assignment then stores Fallen again.
                                value = _state;
                            }
                        }
                        break;
                    case State.Destroyed:
                        // The destruction call-out is played on the local player's mech, not on
                        // this one, and only when this mech is that player's enemy.
                        Mech localMech = Main.reader.playerMech;
                        if (localMech != null)
                        {
                            if (iff.IsEnemy(localMech.iff))
                            {
                                localMech.betty.Play(localMech.betty.snd_targetDestroyed, 0, true);
                            }
                        }
                        // For the networked local player, the attacker is the mech with the
                        // highest accumulated threat, and it picks the defeat message shown on the
                        // HUD dock.
                        if (networkedLocalPlayer && controlMode == ControlMode.Player)
                        {
                            float highest = 0f;
                            Mech attacker = null;
                            foreach(KeyValuePair<Mech,float> pair in threats)
                            {
                                if(attacker == null)
                                {
                                    attacker = pair.Key;
                                    highest = pair.Value;
                                }
                                else
                                {
                                    if (pair.Value > highest)
                                    {
                                        attacker = pair.Key;
                                        highest = pair.Value;
                                    }
                                }
                            }
                            if (attacker != null)
                            {
                                if (attacker.controlMode != ControlMode.Player)
                                {
                                    // The message depends on this mech's team and the attacker's
                                    // team; pirates, and pairings not listed here, get no message.
                                    if (iff.teamType == IFF.TeamType.Pirate) { /* no special message */ }
                                    else if(iff.teamType == IFF.TeamType.Clan)
                                    {
                                        if(attacker.iff.teamType == IFF.TeamType.InnerSphere) { HDock.AddEntry("You've disgraced your bloodline."); }
                                        else if(attacker.iff.teamType == IFF.TeamType.Clan) { HDock.AddEntry("You've fell in honorable combat."); }
                                    }
                                    else if(iff.teamType == IFF.TeamType.InnerSphere)
                                    {
                                        if(attacker.iff.teamType == IFF.TeamType.InnerSphere) { HDock.AddEntry("You've been defeated by " + attacker.myNetworkController.myClientData.clientName);}
                                        else if(attacker.iff.teamType == IFF.TeamType.Clan) { HDock.AddEntry("Comstar message: You should've paid your phone bill."); }
                                    }
                                    else if(iff.teamType == IFF.TeamType.Mercenary)
                                    {
                                        HDock.AddEntry("You will never retire like this.");
                                    }
                                }
                                else
                                {
                                    // An attacker under player control, or no recorded threat at
                                    // all, gives the same fallback message.
                                    HDock.AddEntry("Your mech doesn't like you. Or the other way around.");
                                }
                            }
                            else
                            {
                                HDock.AddEntry("Your mech doesn't like you. Or the other way around.");
                            }
                            respawnTimer = 5f;
                        }

                        // The explosion is first parented to the cockpit with worldPositionStays
                        // false and a zero local position, which places it at the cockpit. It is
                        // then moved under the torso polygons, keeping that world position.
                        GameObject explodeParticles = ParticleMachine.QuickFire(30f);
                        explodeParticles.transform.SetParent(cockpit, false);
                        explodeParticles.transform.localPosition = Vector3.zero;
                        explodeParticles.transform.SetParent(torsoPolygons);

                        // A mech that has already fallen keeps its fallen pose; only a mech not in
                        // Fallen is switched to the collapsed animation.
                        if (_state != State.Fallen)
                        {
                            myAnimator.state = CustomAnimator.State.Collapsed;
                        }
                        // Only the first-person view is ejected; external camera modes are left as
                        // they are.
                        if (cameraMode == CameraMode.First)
                        {
                            cameraMode = CameraMode.Ejected;
                        }
                        if (sound_destroyed != null)
                        {
                            AudioSource.PlayClipAtPoint(sound_destroyed.clip, torso.position, world.quickSettings.soundVolume);
                        }
                        if(networkedLocalPlayer) //alert server
                        {
                            netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.Destroyed, -2), 1);
                            NetBenchClient data = null;
                            // The defeat counter is read from this client's own entry and written
                            // back as one more. If the client is not listed, nothing changes.
                            world.network.clients.TryGetValue(world.network.myClientID, out data);
                            if (data != null)
                            {
                                world.netBenchWrapper.SetMyDefeats(data.customInt2 + 1);
                            }
                        }
                        else if(remoteAIorOnlinePlayer)
                        {
                            // Same highest-threat search as above, with ties going to the pair met
                            // first.
                            float highest = 0f;
                            Mech attacker = null;
                            foreach (KeyValuePair<Mech, float> pair in threats)
                            {
                                if (attacker == null)
                                {
                                    attacker = pair.Key;
                                    highest = pair.Value;
                                }
                                else
                                {
                                    if (pair.Value > highest)
                                    {
                                        attacker = pair.Key;
                                        highest = pair.Value;
                                    }
                                }
                            }

                            if (attacker != null)
                            {
                                // Score goes to the local client only when the top attacker is
                                // another mech under player control; a mech that was top of its
                                // own threat list scores nothing.
                                if (attacker != this)
                                {
                                    if (attacker.controlMode == ControlMode.Player)
                                    {
                                        NetBenchClient data = null;
                                        world.network.clients.TryGetValue(world.network.myClientID, out data);
                                        if (data != null)
                                        {
                                            world.netBenchWrapper.SetMyScore(data.customInt1 + 1);
                                        }
                                    }
                                }
                            }
                        }
                        // Called only after both attacker searches have read threats.
                        RemoveAllThreat();
                        break;
                }
            }
            // Reached for every assignment, so a cancelled get-up also lands here with value
            // already set back to the previous state.
            _state = value;
        }
    }

    /// <summary>
    /// Set to 5 when the networked local player's mech is destroyed.
    /// </summary>
    float respawnTimer { get; set; }
    /// <summary>
    /// Played at the foot when it is planted, at half the settings volume.
    /// </summary>
    ZSound footTestSound;
    ZSound sound_destroyed;
    ZSound sound_powerup;
    ZSound sound_shutDown;
    ZSound sound_landing;
    ZSound sound_fallen;
    ZSound sound_flush;
    AudioSource engineSound;
    AudioSource jumpJetSound;

    /// <summary>
    /// Signed step-down values per foot; a crossing from zero or above to below zero plants the
    /// foot, and the reverse lifts it.
    /// </summary>
    private float _footR_stepDown;
    private float _footL_stepDown;

    /// <summary>
    /// Foot rotations captured at the moment each foot is planted.
    /// </summary>
    Quaternion footL_plantedRot;
    Quaternion footR_plantedRot;
    float footR_stepDown
    {
        get
        {
            return _footR_stepDown;
        }
        set
        {
            // Only a sign crossing matters. For 0.1 to -0.05 the foot plants, plays the step sound
            // once and stores its rotation; for -0.05 to -0.2 nothing happens; for -0.2 to 0 the
            // foot lifts.
            if(value != _footR_stepDown)
            {
                if(value < 0 && _footR_stepDown >= 0)
                {
                    if (!footR_planted)
                    {
                        footR_planted = true;
                        if (footTestSound != null)
                        {
                            AudioSource.PlayClipAtPoint(footTestSound.clip, rFoot.position, 0.5f * world.quickSettings.soundVolume);
                        }
                        // Stored rotation looks along the foot's forward with the ground slope
                        // normal as up, fixing the planted foot to the slope.
                        footR_plantedRot = Quaternion.LookRotation(rFoot.forward, mNode.slopeNormal);
                    }                 
                }
                else
                {
                    if (value >= 0 && _footR_stepDown < 0)
                    {
                        if (footR_planted)
                        {
                            footR_planted = false;
                        }
                    }
                }
            }
            _footR_stepDown = value;
        }
    }
    float footL_stepDown
    {
        get
        {
            return _footL_stepDown;
        }
        set
        {
            if (value != _footL_stepDown)
            {
                // Same sign-crossing rule as the right foot; the sound and the planted rotation
                // use the left foot.
                if (value < 0 && _footL_stepDown >= 0)
                {
                    if (!footL_planted)
                    {
                        footL_planted = true;
                        if (footTestSound != null)
                        {
                            AudioSource.PlayClipAtPoint(footTestSound.clip, lFoot.position, 0.5f * world.quickSettings.soundVolume);
                        }
                        footL_plantedRot = Quaternion.LookRotation(lFoot.forward, mNode.slopeNormal);
                    }                
                }
                else
                {
                    if(value >= 0 && _footL_stepDown < 0)
                    {
                        if (footL_planted)
                        {
                            footL_planted = false;
                        }
                    }
                }
            }
            _footL_stepDown = value;
        }
    }

    public MovementNode mNode;
    public CustomAnimator myAnimator;


    [Space]
    public Mech.ControlMode controlMode;

    /// <summary>
    /// Backing field of cameraMode; the setter compares against it before storing.
    /// </summary>
    CameraMode _cameraMode;
    public CameraMode cameraMode
    {
        get
        {
            return _cameraMode;
        }
        set
        {
            if (value != _cameraMode)
            {
                // With no cockpit transform, every visual change is skipped, including the
                // ejection trail, but the mode is still stored.
                if (cockpit != null)
                {
                    if (value == CameraMode.First)
                    {
                        // Only the first-person view shows the cockpit. For the player's own mech
                        // the torso mesh is hidden in that view and shown in any other view, so it
                        // does not block the camera.
                        cockpit.gameObject.SetActive(true);
                        if (controlMode == ControlMode.Player)
                        {
                            _torsoMesh.enabled = false;
                        }
                    }
                    else
                    {
                        cockpit.gameObject.SetActive(false);
                        if (controlMode == ControlMode.Player)
                        {
                            _torsoMesh.enabled = true;
                        }
                    }
                    if(value == CameraMode.Ejected)
                    {
                        // Ejection sets camEjectAccel to 1 and attaches a missile trail one unit
                        // below the main camera, which is destroyed after 10 seconds.
                        camEjectAccel = 1f;
                        GameObject missileTrail = ParticleMachine.QuickMissileTrail();
                        missileTrail.transform.SetParent(Camera.main.transform);
                        missileTrail.transform.localPosition = Vector3.down;
                        GameObject.Destroy(missileTrail, 10f);
                    }
                }
            }
            _cameraMode = value;
        }
    }
    public bool torsoTwistLock
    {
        get
        {
            return _torsoTwistLock;
        }
        set
        {
            // Locking saves the mouse position and unlocking puts the mouse back there, so the
            // pointer ends up where it was before the lock.
            if(value != _torsoTwistLock)
            {
                if (value)
                {
                    _torsoLock_mousePosition = MouseWrapper.current.position.ReadValue();
                }
                else
                {
                    MouseWrapper.SetMouse(_torsoLock_mousePosition);
                }
            }
            _torsoTwistLock = value;
        }
    }
    Vector2 _torsoLock_mousePosition;
    bool _torsoTwistLock;
    Transform cockpit;
    public Transform torso;
    public Transform torsoPolygons
    {
        get
        {
            return _torsoPolygons;
        }
    }
    /// <summary>
    /// Backing field of torsoPolygons, which is public as read-only.
    /// </summary>
    Transform _torsoPolygons;
    private MeshRenderer _torsoMesh;
    public Transform rFoot;
    public Transform lFoot;

    // Body parts, found by name in the model at set up
    public Transform head;
    public Transform rarm;
    public Transform larm;
    public Transform rhand;
    public Transform lhand;
    /// <summary>
    /// Hand rotations kept apart from the hand transforms.
    /// </summary>
    Quaternion rhandRotation;
    Quaternion lhandRotation;
    public Transform rThigh;
    public Transform lThigh;
    public Transform rCalf;
    public Transform lCalf;
    Transform rFootLeaf;
    Transform lFootLeaf;

    // Camera nodes of the external views
    Transform cameraNodes_center;
    Transform cameraNode_2;
    Transform cameraNode_3;

    /// <summary>
    /// Where the arms and weapons aim, in the world
    /// </summary>
    public Transform aimPoint;

    /// <summary>
    /// Wanted torso twist in degrees: x sideways, y up and down
    /// </summary>
    public Vector3 torsoTwist;
    /// <summary>
    /// Rotations and offsets that the torso twist, turning and camera banking apply to the model.
    /// </summary>
    public Quaternion torsoTwistRotation = Quaternion.identity;
    Quaternion torsoTwistCameraRotation = Quaternion.identity;
    /// <summary>
    /// Torso push of landings, eased back to zero every frame
    /// </summary>
    public Vector3 torsoNudge;
    Quaternion turningRotationPush = Quaternion.identity;
    Quaternion cameraBanking = Quaternion.identity;
    Vector3 legSlouch;
    GameObject _aimedObject;
    string _chassisCodename;
    /// <summary>
    /// Lowercase chassis name, built on first read and cached. It goes into the model file name
    /// through MechModel.
    /// </summary>
    string chassisCodename
    {
        get
        {
            if(_chassisCodename == null)
            {
                _chassisCodename = chassis.ToString().ToLowerInvariant();
            }
            return _chassisCodename;
        }
    }
    public GameObject aimedObject
    {
        get
        {
            return _aimedObject;
        }
        set
        {
            // On a real change the animation reference is looked up again on the new object;
            // clearing to null also clears the reference.
            if(_aimedObject != value)
            {
                aimedZAnimRef = null;
                if(value != null)
                {
                    aimedZAnimRef = value.GetComponent<ZAnimDefRefNode>();
                }
                _aimedObject = value;
            }
        }
    }
    public ZAnimDefRefNode aimedZAnimRef;

    /// <summary>
    /// Static, so the fire mode of a player-controlled mech is shared by every mech in Player mode,
    /// while other mechs each keep their own.
    /// </summary>
    static FireMode _fireModePlayer;
    FireMode _fireMode;
    public FireMode fireMode
    {
        get
        {
            if (controlMode == ControlMode.Player)
            {
                return _fireModePlayer;
            }
            else
            {
                return _fireMode;
            }
        }
        set
        {
            // The old mode is read from the same store the getter uses, so the change check
            // matches what callers see.
            FireMode oldMode = _fireMode;
            if (controlMode == ControlMode.Player)
            {
                oldMode = _fireModePlayer;
            }
            if (value != oldMode)
            {
                // When switching from Linked to Group, the group is taken from the current
                // weapon's flags. Each test can overwrite the one before, so a weapon in groups 2
                // and 5 ends in Group5. These assignments go through the weaponGroup setter while
                // the stored mode is still Linked, so no group voice line plays from here.
                if (value == FireMode.Group && oldMode == FireMode.Linked)
                {
                    if(currentWeapon != null)
                    {
                        if ((currentWeapon.crit.group & Critical.Group.Group1) != 0)
                        {
                            currentWeapon.ownerMech.weaponGroup = Critical.Group.Group1;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group2) != 0)
                        {
                            currentWeapon.ownerMech.weaponGroup = Critical.Group.Group2;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group3) != 0)
                        {
                            currentWeapon.ownerMech.weaponGroup = Critical.Group.Group3;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group4) != 0)
                        {
                            currentWeapon.ownerMech.weaponGroup = Critical.Group.Group4;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group5) != 0)
                        {
                            currentWeapon.ownerMech.weaponGroup = Critical.Group.Group5;
                        }
                        if ((currentWeapon.crit.group & Critical.Group.Group6) != 0)
                        {
                            currentWeapon.ownerMech.weaponGroup = Critical.Group.Group6;
                        }
                    }
                }
                else //set first weapon based on cycle order whatever it is
                {
                    // In every other change, the first weapon whose group overlaps the current
                    // group becomes current. With no current weapon, nothing is selected.
                    foreach (Weapon w in weapons.Values)
                    {
                        if (currentWeapon != null && (w.crit.group & currentWeapon.ownerMech.weaponGroup) != 0)
                        {
                            currentWeapon = w;
                            break;
                        }
                    }
                }
                // Each mode has its own confirmation line; it is played with the last argument
                // false.
                if (betty != null)
                {
                    switch (value)
                    {
                        case FireMode.Linked:
                            {
                                betty.Play(betty.snd_linkFire, 0, false);
                                break;
                            }
                        case FireMode.Single:
                            {
                                betty.Play(betty.snd_singleFire, 0, false);
                                break;
                            }
                        case FireMode.Group:
                            {
                                betty.Play(betty.snd_groupFire, 0, false);
                                break;
                            }
                    }
                }
                // The new mode is sent reliably to the network only for the networked local mech.
                if (networkedLocalPlayer)
                {
                    if (value != oldMode)
                    {
                        NetBenchPacket packet = Network_IntPacket(NetWrapper.DataType.FireMode, (int)value, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                }
                // The mode is stored last, so the code above still sees the old mode.
                if (controlMode == ControlMode.Player)
                {
                    _fireModePlayer = value;
                }
                else
                {
                    _fireMode = value;
                }
            }
        }
    }

    /// <summary>
    /// The selection is stored in the variant; this property only adds the network notification.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            return variant.currentWeapon;
        }
        set
        {
            if (networkedLocalPlayer)
            {
                if (value != variant.currentWeapon)
                {
                    // The dictionary key of the chosen weapon is sent as its network id. With no
                    // break, the last matching key wins, and a weapon not in the list leaves -1,
                    // so nothing is sent.
                    int id = -1;
                    foreach (var pair in weapons)
                    {
                        if (pair.Value == value)
                        {
                            id = pair.Key;
                        }
                    }
                    if (id != -1)
                    {
                        NetBenchPacket packet = Network_IntPacket(NetWrapper.DataType.WeapSelect, id, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                }
            }
            variant.currentWeapon = value;
        }
    }

    void NewWeaponSelect_Say(Weapon newG)
    {
        // Only the powered, living player mech gives feedback: a cockpit click, then a delayed
        // voice line that replaces any one still pending.
        if(controlMode == ControlMode.Player && power && state != State.Destroyed)
        {
            if (cockpitSounds.source.isPlaying)
            {
                cockpitSounds.Stop();
            }
            cockpitSounds.Play(cockpitSounds.mechlab_move, false);
            if (changeWeaponSay_rutine != null)
            {
                StopCoroutine(changeWeaponSay_rutine);
            }
            if (world.quickSettings.bettyWeapons)
            {
                betty.Stop();
                changeWeaponSay_rutine = StartCoroutine(ChangeWeapon_Say(newG));
            }
        }
    }
    public Critical.Group weaponGroup
    {
        get
        {
            return _weaponGroup;
        }
        set
        {
            // The value is always stored, but the click and voice line come only for the powered,
            // living player mech in Group mode.
            if (controlMode == ControlMode.Player && fireMode == FireMode.Group && power && state != State.Destroyed)
            {
                Critical.Group newG = value;
                if (cockpitSounds.source.isPlaying)
                {
                    cockpitSounds.Stop();
                }
                cockpitSounds.Play(cockpitSounds.mechlab_move, false);
                // A pending announcement is stopped first, so quick group changes speak only for
                // the last one.
                if(changeGroupSay_rutine != null)
                {
                    StopCoroutine(changeGroupSay_rutine);
                    changeGroupSay_rutine = null;
                }
                if (world.quickSettings.bettyWeapons)
                {
                    betty.Stop();
                    changeGroupSay_rutine = StartCoroutine(ChangeGroup_Say(newG));
                }
            }
            _weaponGroup = value;
        }
    }
    Coroutine changeGroupSay_rutine;
    Coroutine changeWeaponSay_rutine;
    IEnumerator ChangeGroup_Say(Critical.Group newG)
    {
        // The quarter-second wait is what lets a quick next change stop this coroutine before it
        // speaks.
        yield return new WaitForSeconds(0.25f);

        int serial = 0;
        List<ZSound> sound = new List<ZSound>();
        foreach(Weapon w in weapons.Values)
        {
            // Sounds of the weapons in the new group are collected without repeats, and a sound
            // equal to the last one spoken is skipped. For weapons with sounds A, A, B, the group
            // speaks A then B, and B is then kept as the last sound.
            if ((w.crit.group & newG) != 0)
            {
                if (w.crit.bettySound != null)
                {
                    if (lastBettySound != w.crit.bettySound) //. the condition is to prevent saying the same sound twice, as 2 weapons may have the same name
                    {
                        lastBettySound = w.crit.bettySound;
                        if (!sound.Contains(w.crit.bettySound))
                        {
                            sound.Add(w.crit.bettySound);
                        }
                    }
                }
            }
        }
        foreach (ZSound z in sound)
        {
            // Only the first sound is played with the last argument false; every later one is
            // passed true.
            betty.Play(z, 0, serial > 0);
            serial++;
        }

        // Cleared at the end so the setter knows no announcement is pending.
        changeGroupSay_rutine = null;
        yield return null;
    }
    IEnumerator ChangeWeapon_Say(Weapon w)
    {
        yield return new WaitForSeconds(0.25f);
        // The weapon's sound is skipped when it matches the one spoken last, so selecting weapons
        // that share a sound one after another speaks it once.
        if (w.crit.bettySound != null)
        {
            if (lastBettySound != w.crit.bettySound)
            {
                lastBettySound = w.crit.bettySound;
                betty.Play(w.crit.bettySound, 0, true); 
            }
        }
        changeWeaponSay_rutine = null;
        yield return null;
    }

    ZSound lastBettySound;


    public BoxCollider torsoCollider;
    Rigidbody rBody;
    public UnitColliderManager unitColliderManager;
    /// <summary>
    /// Tells the world regions which one this mech stands in
    /// </summary>
    public RegionCollidee regCol;

    /// <summary>
    /// The AI's current order
    /// </summary>
    public Task task;

    /// <summary>
    /// Damage dealt by each of the player's weapons since the last report on the HUD dock
    /// </summary>
    public Dictionary<Weapon, float> accumulatedDamage = new Dictionary<Weapon, float>();
    /// <summary>
    /// Countdown to the next HUD report of the accumulated damage.
    /// </summary>
    public float accumulatedDamageDumpTimer;

    /// <summary>
    /// According to the data read in the simulation, how 'dangerous' is another mech
    /// </summary>
    public Dictionary<Mech, float> threats
    {
        get;
    } = new Dictionary<Mech, float>();

    /// <summary>
    /// Adds to how 'dangerous' the attacker is to this mech, by the damage it has dealt
    /// </summary>
    public void Threat(Mech attacker, float amount)
    {
        // Threat adds up per attacker, and a null attacker is ignored. Hits of 10 and then 5 from
        // the same mech leave 15.
        if (attacker != null)
        {
            float known = 0f;
            threats.TryGetValue(attacker, out known);
            threats[attacker] = known + amount;
        }
    }

    public Main world
    {
        get
        {
            return Main.reader;
        }
    }
    /// <summary>
    /// Static counter; each new instance pre-increments it, so the first mech gets 1, the second 2,
    /// and so on.
    /// </summary>
    static int lastNetworkCharacterID;
    /// <summary>
    /// This mech's own character number among the characters of this client on NetBench
    /// </summary>
    int networkCharacterID = ++lastNetworkCharacterID;
    NetBenchCharacter myNetworkControllerRaw;
    public NetBenchCharacter myNetworkController
    {
        get
        {
            // The character is looked up again on each read and is not cached, so it follows
            // changes in the client list.
            if (netBench == null)
            {
                return null;
            }
            NetBenchCharacter c = netBench.GetCharacter(world.network.myClientID, networkCharacterID);

            return c;
        }
    }
    public NetBench netBench
    {
        get
        {
            // Returns null when the world, the network or this client's data is missing.
            if (world != null)
            {
                if (world.network != null)
                {
                    if (world.network.myClientData != null)
                    {
                        return world.network.myClientData.netBench;
                    }
                }
            }
            return null;
        }
    }
    public bool networkedLocalPlayer
    { //no need to send network data
        get
        {
            if (myNetworkController == null)
            { //no NetworkCharacter or superclass reference
                return false;
            }
            return myNetworkController.isLocalBot;
        }
    }

    public bool isLocalOrPlayer
    { //no need to receive network data
        get
        {
            // A player-controlled mech counts as local even without a network character; other
            // mechs count as local only as a local bot.
            if (controlMode == ControlMode.Player)
            {
                return true;
            }
            if (myNetworkController == null)
            {
                return false;
            }
            return myNetworkController.isLocalBot;
        }
    }

    #region weapon lists
    public Dictionary<int, Weapon> weapons
    {
        get
        {
            return variant.weapons;
        }
    }
    #endregion

    /// <summary>
    /// Created on first use and shared by all mechs.
    /// </summary>
    public static Dictionary<Chassis, ZMechDFN> mechDefinitions
    {
        get
        {
            if(_mechDefinitions == null)
            {
                _mechDefinitions = new Dictionary<Chassis, ZMechDFN>();
            }
            return _mechDefinitions;
        }
    }
    static Dictionary<Chassis, ZMechDFN> _mechDefinitions;

    public static ZMechDFN GetMechDFN(Chassis chassis)
    {
        ZMechDFN mechDefinition = null;
        // The result is cached even when no file matched, so a chassis with no definition is
        // stored as null and not searched again.
        if (!mechDefinitions.TryGetValue(chassis, out mechDefinition))
        {
            string codeName = chassis.ToString().ToLowerInvariant();
            foreach (Mech3AxInterop.Wrapper.RawDataBlock z in Main.reader.rawMainReaderData)
            {
                // The file name matched is "dfn_" followed by the lowercase chassis name.
                if (z.onlyFileName == "dfn_" + codeName)
                {
                    mechDefinition = new ZMechDFN();
                    mechDefinition.chassis = chassis;
                    mechDefinition.data = SimpleJSON.JSON.Parse(z.dataAsText);
                    break;
                }
            }
            mechDefinitions.Add(chassis, mechDefinition);
        }
        return mechDefinition;
    }

    float camEjectAccel;

    public static GameObject MechModel(string chassisCodename)
    {
        // The model file name is "mech_" plus the codename plus ".flt".
        string mechModelFile = "mech_" + chassisCodename + ".flt";
        return Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefix(mechModelFile), Main.reader.mechMaterials);
    }
    void Start()
    {
        // All set-up runs from Unity's Start, once the component is active.
        SetUp();
    }
}
