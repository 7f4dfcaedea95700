public partial class Mech : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// A single linked list shared by every Mech instance. The getter creates it on first access,
    /// so callers never see null even before any mech has cached an animation.
    /// </summary>
    public static System.Collections.Generic.LinkedList<Mech.CachedMechAnimation> cachedMechAnimations
    {
        get
        {
            if (_cachedMechAnimations == null)
            {
                _cachedMechAnimations = new System.Collections.Generic.LinkedList<Mech.CachedMechAnimation>();
            }
            return _cachedMechAnimations;
        }
    }
    /// <summary>
    /// Backing field for cachedMechAnimations. It stays null until the getter first runs, so read
    /// the list through the property rather than this field.
    /// </summary>
    static System.Collections.Generic.LinkedList<Mech.CachedMechAnimation> _cachedMechAnimations;
    /// <summary>
    /// Runs after Unity's Update and animation pass each frame, so these overrides sit on top of
    /// the animated pose. The order matters: torso posing and twist limits come first, then arm
    /// aim, slope-adjusted feet, leg IK and foot planting. Weapons are fired next, the camera is
    /// placed from the final torso pose, and heat is handled last.
    /// </summary>
    private void LateUpdate()
    {
        // Only the networked local player counts its respawn timer down here. MoveTowards stops at
        // zero, so the timer never goes negative.
        if (networkedLocalPlayer)
        {
            respawnTimer = UnityEngine.Mathf.MoveTowards(respawnTimer, 0, UnityEngine.Time.deltaTime);
        }
        // Once a second, the per-weapon damage totals are written out and cleared. The timer
        // resets to 1 on the dump frame and is not decremented on that frame; at 60 fps a dump
        // happens about every 61 frames.
        if (accumulatedDamageDumpTimer <= 0)
        {
            if (accumulatedDamage.Count > 0)
            {
                foreach (System.Collections.Generic.KeyValuePair<Weapon, float> kvp in accumulatedDamage)
                {
                    // One line per weapon that dealt damage since the last dump: the blueprint's
                    // display name followed by the summed damage.
                    HDock.AddEntry(kvp.Key.crit.blueprint.displayName + " damage: " + kvp.Value.ToString());
                }
                accumulatedDamage.Clear();
            }
            accumulatedDamageDumpTimer = 1;
        }
        else
        {
            accumulatedDamageDumpTimer = UnityEngine.Mathf.MoveTowards(accumulatedDamageDumpTimer, 0, UnityEngine.Time.deltaTime);
        }
        // Banking etc
        transform.GetChild(0).localRotation = UnityEngine.Quaternion.identity;
        // Rotate is relative, so the identity reset just above keeps this roll from building up
        // across frames. Child 0 ends up rolled by exactly bankingBySpeed degrees around its local
        // Z.
        transform.GetChild(0).Rotate(0, 0, bankingBySpeed, UnityEngine.Space.Self);
        // Always face away and upright when in combat mode (unless fallen)
        if (cameraMode == CameraMode.First && controlMode == ControlMode.Player && myAnimator.fallenBlend < 1)
        {
            // fRot is captured before any of the edits below, so the last two slerps can blend
            // against the pose the animator produced.
            UnityEngine.Quaternion fRot = torso.rotation; // Final lerp roation
            torso.localRotation = UnityEngine.Quaternion.Slerp(torso.localRotation, torso.localRotation * UnityEngine.Quaternion.Inverse(torso.parent.localRotation), 0.5f); // Out with the old (stop screwing the torso)
            torso.localRotation = UnityEngine.Quaternion.SlerpUnclamped(torso.localRotation, torso.localRotation * torso.localRotation, -1); // In with the new (match torso to parent w/o screwing it)
            // The pull toward the node's rotation turned 180 degrees about Y fades with speed and
            // with falling. For example, absoluteSpeedNormalized 0.5 and fallenBlend 0 give a
            // weight of 0.5 * 1 * 0.5 = 0.25, and at full speed the weight is 0.
            torso.rotation = UnityEngine.Quaternion.Slerp(torso.rotation, mNode.transform.rotation * UnityEngine.Quaternion.Euler(0, 180, 0), (1 - mNode.absoluteSpeedNormalized) * (1 - myAnimator.fallenBlend) * 0.5f); // Up pointer inversion
            UnityEngine.Vector3 projForward = UnityEngine.Vector3.ProjectOnPlane(torso.forward, mNode.transform.up); // Project the torso's forward vector onto the ground
            torso.LookAt(torso.position + projForward, mNode.transform.up); // Rotate the torso to match the flattened forward vector
            torso.rotation = UnityEngine.Quaternion.Slerp(fRot, torso.rotation, 0.5f); // Nudge towards the equalized rotation
            // Blends back to the saved pose by fallenBlend. Since this block only runs while
            // fallenBlend < 1, a fully upright mech (0) keeps the corrected rotation unchanged.
            torso.rotation = UnityEngine.Quaternion.Slerp(torso.rotation, fRot, myAnimator.fallenBlend);
        }
        // Make sure the torso stops tilting and resort back to normal
        float unwindTorsoSpeed = 5;
        // A destroyed mech unwinds recoil ten times faster: 50 degrees per second instead of 5.
        if (state == State.Destroyed)
        {
            unwindTorsoSpeed *= 10;
        }
        // RotateTowards moves by at most deltaTime * unwindTorsoSpeed degrees, so recoil fades at
        // a fixed angular rate rather than by a fraction.
        torsoRecoil = UnityEngine.Quaternion.RotateTowards(torsoRecoil, UnityEngine.Quaternion.identity, UnityEngine.Time.deltaTime * unwindTorsoSpeed); // Fun with rotations super fast
        // Lerp with t = deltaTime removes about 1.7% of the nudge per frame at 60 fps, a roughly
        // exponential decay of the shove that ImpactForceApply adds.
        torsoNudge = UnityEngine.Vector3.Lerp(torsoNudge, UnityEngine.Vector3.zero, UnityEngine.Time.deltaTime);
        // Twisting
        float appliedTorsoTwist = Main.appliedTorsoTwist;
        bool torsoLockMaxedY = false;
        bool torsoLockMaxedX = false;
        // Pitch comes from torsoTwist.y and yaw from torsoTwist.x, with the current recoil
        // composed on top, so recoil is limited along with the twist.
        UnityEngine.Quaternion preLimiterRot = UnityEngine.Quaternion.Euler(torsoTwist.y, torsoTwist.x, 0) * torsoRecoil;
        // Frame-rate dependent smoothing toward the wanted twist. Slerp clamps t, so a deltaTime *
        // appliedTorsoTwist of 1 or more snaps straight to the target.
        torsoTwistRotation = UnityEngine.Quaternion.Slerp(torsoTwistRotation, preLimiterRot, UnityEngine.Time.deltaTime * appliedTorsoTwist);
        // Torso twist limiter
        UnityEngine.Vector3 limiterEuler = torsoTwistRotation.eulerAngles;
        // torso_limits.x is the yaw limit, and y and z are negated into the upward and downward
        // pitch limits. eulerAngles reports 0 to 360, so the checks below treat values near 360 as
        // small negative angles.
        float yLimit = mechDfn.torso_limits.x;
        float limitUp = -mechDfn.torso_limits.y;
        float limitDown = -mechDfn.torso_limits.z;
        // A yaw between yLimit and 360 - yLimit is outside the allowed band. With yLimit 60, a yaw
        // of 100 becomes 60 and a yaw of 250 becomes -60, which is the same as 300. The yaw clamp
        // raises the X flag.
        if (limiterEuler.y < (360 - yLimit) && limiterEuler.y > yLimit)
        {
            if (limiterEuler.y >= 180)
                limiterEuler.y = -yLimit;
            else
                limiterEuler.y = yLimit;
            torsoLockMaxedX = true;
        }
        // Pitches under 180 are handled on one side; larger ones are treated as wrapped negative
        // pitches in the else branch.
        if (limiterEuler.x < 180)
        {
            // The flag is decided by comparing against the signed limitUp, while the clamp on the
            // next line uses its magnitude.
            if (limiterEuler.x > limitUp) { torsoLockMaxedY = true; }
            // MoveTowards from 0 toward the pitch, stepping at most |limitUp|, works as a clamp.
            // With |limitUp| 20, a pitch of 35 becomes 20 and a pitch of 12 stays 12.
            limiterEuler.x = UnityEngine.Mathf.MoveTowards(0, limiterEuler.x, UnityEngine.Mathf.Abs(limitUp));
        }
        else
        {
            if (limiterEuler.x < 360 + limitDown) { torsoLockMaxedY = true; }
            // The same clamp, measured from 360. With |limitDown| 30, a pitch of 300 becomes 330
            // and a pitch of 345 is kept.
            limiterEuler.x = UnityEngine.Mathf.MoveTowards(360, limiterEuler.x, UnityEngine.Mathf.Abs(limitDown));
        }
        // Writing the limited rotation back means next frame's slerp starts from inside the limits
        // rather than from the unclamped target.
        torsoTwistRotation = UnityEngine.Quaternion.Euler(limiterEuler);
        // Torso limited rotation for camera
        UnityEngine.Quaternion limiterCameraQuaternion = torsoTwistRotation;
        // While the torso is stopped at its yaw limit, the camera takes the excess twist so the
        // view keeps turning. For example, torsoTwist.x 80 with a limit of 60 adds 20 degrees of
        // yaw; -80 adds -20.
        if (torsoLockMaxedX)
        {
            if (torsoTwist.x > 0)
            {
                limiterCameraQuaternion *= UnityEngine.Quaternion.Euler(0, torsoTwist.x - mechDfn.torso_limits.x, 0);
            }
            else
            {
                limiterCameraQuaternion *= UnityEngine.Quaternion.Euler(0, torsoTwist.x + mechDfn.torso_limits.x, 0);
            }
        }
        // The same for pitch: the positive branch adds torso_limits.y and the negative branch adds
        // torso_limits.z. For example, torsoTwist.y -40 with torso_limits.z 25 adds -15 degrees.
        if (torsoLockMaxedY)
        {
            if (torsoTwist.y > 0)
            {
                limiterCameraQuaternion *= UnityEngine.Quaternion.Euler(torsoTwist.y + mechDfn.torso_limits.y, 0, 0);
            }
            else
            {
                limiterCameraQuaternion *= UnityEngine.Quaternion.Euler(torsoTwist.y + mechDfn.torso_limits.z, 0, 0);
            }
        }
        // The camera twist eases at the same rate as the torso twist. The first-person camera
        // reads it through a mirrored inverse.
        torsoTwistCameraRotation = UnityEngine.Quaternion.Slerp(torsoTwistCameraRotation, limiterCameraQuaternion, UnityEngine.Time.deltaTime * appliedTorsoTwist);
        // Apply torso rotation and right arm aiming
        torso.localRotation *= UnityEngine.Quaternion.Slerp(torsoTwistRotation, UnityEngine.Quaternion.identity, myAnimator.fallenBlend);
        // Arms only track the aim point while the mech has power; without power they keep whatever
        // the animator set.
        if (power)
        {
            // LookAt points the hand's +Z at the aim point with the torso's up, and the 180 degree
            // turn then flips it to face the other way.
            rhand.LookAt(aimPoint.position, torso.up);
            rhand.Rotate(0, 180, 0, UnityEngine.Space.Self);
            // The aimed local rotation is faded toward identity by fallenBlend, then eased in at
            // deltaTime * 2. rhandRotation keeps the smoothed value between frames because
            // localRotation is overwritten by LookAt each time.
            rhandRotation = UnityEngine.Quaternion.Slerp(rhandRotation, UnityEngine.Quaternion.Slerp(rhand.localRotation, UnityEngine.Quaternion.identity, myAnimator.fallenBlend), UnityEngine.Time.deltaTime * 2);
            rhand.localRotation = rhandRotation;
            // Same aiming and smoothing for the left hand, with its own stored rotation.
            lhand.LookAt(aimPoint.position, torso.up);
            lhand.Rotate(0, 180, 0, UnityEngine.Space.Self);
            lhandRotation = UnityEngine.Quaternion.Slerp(lhandRotation, UnityEngine.Quaternion.Slerp(lhand.localRotation, UnityEngine.Quaternion.identity, myAnimator.fallenBlend), UnityEngine.Time.deltaTime * 2);
            lhand.localRotation = lhandRotation;
        }
        // Get sloped(or not) feet positions, without touching the originals
        TransformOperator tOpFCParent = TransformOperator.Get();
        // Three scratch transforms serve as ghosts, so the slope tilt can be worked out without
        // disturbing the foot hierarchy. Each is handed back by Release after the leg IK.
        UnityEngine.Transform ghostFCParent = tOpFCParent.tr;
        TransformOperator tOpLFC = TransformOperator.Get();
        UnityEngine.Transform ghostLFC = tOpLFC.tr;
        TransformOperator tOpRFC = TransformOperator.Get();
        UnityEngine.Transform ghostRFC = tOpRFC.tr;
        // Up is tilted toward the slope normal by at most 30 degrees. A 45 degree slope gives a 30
        // degree tilt, while a 10 degree slope is followed fully.
        UnityEngine.Vector3 upFactor = UnityEngine.Vector3.RotateTowards(UnityEngine.Vector3.up, mNode.slopeNormal, 30 * UnityEngine.Mathf.Deg2Rad, UnityEngine.Mathf.Infinity);
        // Each foot's offset from the movement node, flattened onto the node's own ground plane
        // before any tilt.
        UnityEngine.Vector3 llocPos = UnityEngine.Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, mNode.transform.up);
        UnityEngine.Vector3 rlocPos = UnityEngine.Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, mNode.transform.up);
        // The ghost parent starts exactly on the movement node, so its later rotation pivots the
        // feet around the mech's origin.
        ghostFCParent.SetParent(mNode.transform);
        ghostFCParent.localPosition = UnityEngine.Vector3.zero;
        ghostFCParent.localRotation = UnityEngine.Quaternion.identity;
        // The ghost feet copy the real foot poses. SetParent with its default keeps their world
        // pose, so they ride along when the parent turns.
        ghostLFC.position = lFoot.transform.position;
        ghostLFC.rotation = lFoot.transform.rotation;
        ghostRFC.position = rFoot.transform.position;
        ghostRFC.rotation = rFoot.transform.rotation;
        ghostLFC.SetParent(ghostFCParent);
        ghostRFC.SetParent(ghostFCParent);
        // After LookAt the parent's forward is upFactor and its up is the node's forward. Turning
        // 90 about X and then 180 about Y leaves its up along upFactor and its forward along the
        // node's forward. On flat ground this is the node's own rotation, and the feet do not
        // move.
        ghostFCParent.LookAt(mNode.transform.position + upFactor, mNode.transform.forward);
        ghostFCParent.Rotate(90, 0, 0, UnityEngine.Space.Self);
        ghostFCParent.Rotate(0, 180, 0, UnityEngine.Space.Self);
        // The real feet are moved to the tilted ghost poses, so the measurements and IK below work
        // on slope-adjusted positions.
        lFoot.transform.position = ghostLFC.position;
        lFoot.transform.rotation = ghostLFC.rotation;
        rFoot.transform.position = ghostRFC.position;
        rFoot.transform.rotation = ghostRFC.rotation;
        // Tilted foot offsets, flattened onto the plane perpendicular to the tilted up, for
        // comparison with the flat offsets above.
        UnityEngine.Vector3 lslocPos = UnityEngine.Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, upFactor);
        UnityEngine.Vector3 rslocPos = UnityEngine.Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, upFactor);
        // The tilted world positions are saved because the torso.parent translation below may move
        // the feet. They are written back right after it.
        UnityEngine.Vector3 lfpmem = lFoot.transform.position;
        UnityEngine.Vector3 rfpmem = rFoot.transform.position;
        // Figure out how lower the body needs to go based on slope
        if (lslocPos.y < llocPos.y)
        {
            // The body is lowered by whichever foot drops on the slope: the left one if its tilted
            // height is below its flat height, otherwise the right one. legSlouch moves at 2 units
            // per second, so a drop of 0.4 is reached in about 0.2 s.
            legSlouch = UnityEngine.Vector3.MoveTowards(legSlouch, lslocPos - llocPos, UnityEngine.Time.deltaTime * 2);
        }
        else
        {
            legSlouch = UnityEngine.Vector3.MoveTowards(legSlouch, rslocPos - rlocPos, UnityEngine.Time.deltaTime * 2);
        }
        // Apply
        torso.parent.Translate(legSlouch + torsoNudge, UnityEngine.Space.World);
        lFoot.transform.position = lfpmem;
        rFoot.transform.position = rfpmem;
        // Children are detached before their parent, and all ghosts leave the node hierarchy
        // before they are released.
        ghostRFC.SetParent(null);
        ghostLFC.SetParent(null);
        ghostFCParent.SetParent(null);
        // Set leg bends to sane values
        rThigh.localRotation = UnityEngine.Quaternion.identity;
        lThigh.localRotation = UnityEngine.Quaternion.identity;
        rCalf.localRotation = UnityEngine.Quaternion.identity;
        lCalf.localRotation = UnityEngine.Quaternion.identity;
        // Custom Leg IK, to fit the feet better
        UnityEngine.Vector3 kneeNormLeft = mNode.transform.right;
        // Non-chicken legs bend the other way, so the knee normal is flipped. Both legs get the
        // same vector.
        if (!mechDfn.chicken) { kneeNormLeft = -kneeNormLeft; }
        WholeLegIK(rThigh, rCalf, rFootLeaf, rFoot, kneeNormLeft, mechDfn.chicken);
        WholeLegIK(lThigh, lCalf, lFootLeaf, lFoot, kneeNormLeft, mechDfn.chicken);
        // Everything's back to normal
        tOpRFC.Release();
        tOpLFC.Release();
        tOpFCParent.Release();
        // Set foot rotations on the ground
        if (!footR_planted)
        {
            // An unplanted foot eases its stored rotation toward the IK result at deltaTime * 5.
            // Once planted, the stored rotation is frozen, so the foot keeps its ground
            // orientation while the leg moves.
            footR_plantedRot = UnityEngine.Quaternion.Slerp(footR_plantedRot, rFoot.rotation, UnityEngine.Time.deltaTime * 5);
        }
        rFoot.transform.rotation = footR_plantedRot;
        if (!footL_planted)
        {
            // Same planting rule for the left foot.
            footL_plantedRot = UnityEngine.Quaternion.Slerp(footL_plantedRot, lFoot.rotation, UnityEngine.Time.deltaTime * 5);
        }
        lFoot.transform.rotation = footL_plantedRot;
        // Fire weapons
        WeaponUpdate();
        // Camera movement, if human controlled
        if (controlMode == ControlMode.Player)
        {
            // Camera.main can be null, which is checked below. The turning push is still updated
            // even without a camera.
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            // Turning speeds push the view sideways: turningSpeed_L 40 and turningSpeed_R 0 give a
            // 10 degree yaw target, eased in at deltaTime * 2.
            turningRotationPush = UnityEngine.Quaternion.Slerp(turningRotationPush, UnityEngine.Quaternion.Euler(0, (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f, 0), UnityEngine.Time.deltaTime * 2);
            if (cam != null)
            {
                switch (cameraMode)
                {
                    case CameraMode.First:
                        {
                            // Camera attached to torso, just direct representation of body and camera offset arbitirarily placed
                            UnityEngine.Vector3 camAP = UnityEngine.Vector3.zero;
                            // The camera sits at a fixed offset in torso space from the mech
                            // definition, so it follows every torso movement.
                            camAP = mechDfn.attachCamera.desired_pos;
                            cam.transform.position = torso.TransformPoint(camAP);
                            // The view starts from the movement node, not the torso. The turning
                            // push, a quarter of the banking (slerped 12.5% per frame, so
                            // frame-rate dependent), and the inverse of the mirrored twist are
                            // then stacked on it.
                            cam.transform.rotation = mNode.transform.rotation;
                            cam.transform.localRotation *= turningRotationPush;
                            cameraBanking = UnityEngine.Quaternion.Slerp(cameraBanking, UnityEngine.Quaternion.Euler(0, 0, banking / 4), 0.125f);
                            cam.transform.localRotation *= cameraBanking;
                            cam.transform.localRotation *= UnityEngine.Quaternion.Inverse(Main.MirrorQuaternion(torsoTwistCameraRotation, -UnityEngine.Vector3.up));
                            // Fallen mech stuff
                            torso.Rotate(0, 180, 0, UnityEngine.Space.Self);
                            cam.transform.rotation = UnityEngine.Quaternion.Slerp(cam.transform.rotation, torso.rotation, myAnimator.fallenBlend);
                            torso.Rotate(0, 180, 0, UnityEngine.Space.Self);
                            break;
                        }
                    // Both third-person modes build the same rig: the centre node yaws by the
                    // twist, and the camera node is reset, turned to face back, pitched by the
                    // negative twist and dipped 7 degrees. The camera then eases in.
                    case CameraMode.ThirdSide:
                        cameraNodes_center.localRotation = UnityEngine.Quaternion.identity;
                        cameraNodes_center.Rotate(0, torsoTwist.x, 0, UnityEngine.Space.Self);
                        cameraNode_2.localRotation = UnityEngine.Quaternion.identity;
                        cameraNode_2.Rotate(0, 180, 0, UnityEngine.Space.Self);
                        cameraNode_2.Rotate(-torsoTwist.y, 0, 0, UnityEngine.Space.Self);
                        cameraNode_2.Rotate(-7, 0, 0, UnityEngine.Space.Self); // Idle dip
                        // The camera's position in the node's frame is slerped toward zero, which
                        // pulls it onto the node's origin by a frame-rate dependent fraction of
                        // deltaTime * 4.
                        cam.transform.position = cameraNode_2.TransformPoint(UnityEngine.Vector3.Slerp(cameraNode_2.InverseTransformPoint(cam.transform.position), UnityEngine.Vector3.zero, UnityEngine.Time.deltaTime * 4));
                        cam.transform.rotation = UnityEngine.Quaternion.Slerp(cam.transform.rotation, cameraNode_2.rotation, UnityEngine.Time.deltaTime * 4);
                        break;
                    // Same rig as ThirdSide, using the higher node.
                    case CameraMode.ThirdHigh:
                        cameraNodes_center.localRotation = UnityEngine.Quaternion.identity;
                        cameraNodes_center.Rotate(0, torsoTwist.x, 0, UnityEngine.Space.Self);
                        cameraNode_3.localRotation = UnityEngine.Quaternion.identity;
                        cameraNode_3.Rotate(0, 180, 0, UnityEngine.Space.Self);
                        cameraNode_3.Rotate(-torsoTwist.y, 0, 0, UnityEngine.Space.Self);
                        cameraNode_3.Rotate(-7, 0, 0, UnityEngine.Space.Self); // Idle dip
                        cam.transform.position = cameraNode_3.TransformPoint(UnityEngine.Vector3.Slerp(cameraNode_3.InverseTransformPoint(cam.transform.position), UnityEngine.Vector3.zero, UnityEngine.Time.deltaTime * 4));
                        cam.transform.rotation = UnityEngine.Quaternion.Slerp(cam.transform.rotation, cameraNode_3.rotation, UnityEngine.Time.deltaTime * 4);
                        break;
                    case CameraMode.Ejected:
                        // camEjectAccel decays at the magnitude of gravity per second, 9.81 with
                        // Unity's default gravity.
                        camEjectAccel = UnityEngine.Mathf.MoveTowards(camEjectAccel, 0, UnityEngine.Time.deltaTime * -UnityEngine.Physics.gravity.y);
                        // Rise speed runs from 30 units per second when camEjectAccel is 1 or more
                        // down to 1 unit per second when it reaches 0. Lerp clamps, so values
                        // above 1 stay at 30.
                        cam.transform.Translate(UnityEngine.Vector3.Lerp(UnityEngine.Vector3.up * 30, UnityEngine.Vector3.up, 1 - camEjectAccel) * UnityEngine.Time.deltaTime, UnityEngine.Space.World);
                        // The ejected camera also keeps moving with the mech's last frame
                        // translation.
                        cam.transform.Translate(mNode.finalTranslate, UnityEngine.Space.World);
                        // Eases toward looking straight down (pitch 90), with a yaw of the mech's
                        // heading plus 180.
                        cam.transform.rotation = UnityEngine.Quaternion.Slerp(cam.transform.rotation, UnityEngine.Quaternion.Euler(90, base.transform.rotation.eulerAngles.y + 180, 0), UnityEngine.Time.deltaTime * 4);
                        break;
                }
            }
        }
        else
        {
            // The cockpit object is hidden on every frame a mech is not player-controlled.
            cockpit.gameObject.SetActive(false);
        }
        // Heat handling
        HeatUpdate();
    }
    /// <summary>
    /// Counters in physics steps for the two network update rates and for the spacing of reliable
    /// packets.
    /// </summary>
    int rapidNetworkTimer;
    int slowNetworkTimer;
    int spacedPacketTimer;
    /// <summary>
    /// Runs at the physics rate, so these timers count fixed steps rather than rendered frames.
    /// </summary>
    private void FixedUpdate()
    {
        // Network stuff
        if (rapidNetworkTimer == rapidNetworkTimer_length)
        {
            // A send happens when the counter equals the length, so the period is length + 1
            // steps. For example, a length of 3 sends on every fourth step.
            NetworkUpdate(false);
            rapidNetworkTimer = 0;
        }
        else
        {
            rapidNetworkTimer++;
        }
        if (slowNetworkTimer == slowNetworkTimer_length)
        {
            // The same scheme at the slow rate, passing true to NetworkUpdate.
            NetworkUpdate(true);
            slowNetworkTimer = 0;
        }
        else
        {
            slowNetworkTimer++;
        }
        // Spaced packets
        if (spacedReliablePackets.Count > 0)
        {
            // At most one queued reliable packet goes out every third step (timer 0, 1, then send
            // at 2).
            if (spacedPacketTimer == 2)
            {
                // The queue is first-in first-out from index 0.
                NetBenchPacket nextPacket = spacedReliablePackets[0];
                // The packet is removed only when the send returns Ok. Otherwise the timer stays
                // at 2 and the same packet is retried on the next step.
                if (netBench.SendReliableFile(nextPacket, 1) == UnityEngine.Networking.NetworkError.Ok)
                {
                    spacedReliablePackets.Remove(nextPacket);
                    spacedPacketTimer = 0;
                }
            }
            else
            {
                spacedPacketTimer++;
            }
        }
        else
        {
            // Resetting while the queue is empty makes a newly queued packet wait the full
            // spacing.
            spacedPacketTimer = 0;
        }
    }
    /// <summary>
    /// Backing field for fireNeed. fireNeedOld holds the value from the previous WeaponUpdate and
    /// is used to detect the trigger being released.
    /// </summary>
    Critical.Group _fireNeed;
    Critical.Group fireNeedOld;
    /// <summary>
    /// The weapon groups currently asked to fire, as flags. The setter reselects the weapon and
    /// informs the network only when the value changes.
    /// </summary>
    public Critical.Group fireNeed
    {
        get
        {
            return _fireNeed;
        }
        set
        {
            if (value != _fireNeed)
            {
                switch (fireMode)
                {
                    // In Group and Linked modes, if the selected weapon is not in any requested
                    // group, the first weapon in dictionary order that is in one becomes current.
                    // If none matches, the selection stays as it was.
                    case FireMode.Group:
                    case FireMode.Linked:
                        if (currentWeapon != null && (value & currentWeapon.crit.group) == 0)
                        {
                            foreach (Weapon weapon in weapons.Values)
                            {
                                if ((value & weapon.crit.group) != 0)
                                {
                                    currentWeapon = weapon;
                                    break;
                                }
                            }
                        }
                        break;
                }
                if (networkedLocalPlayer)
                {
                    // Only the networked local player sends its trigger state, as the group's int
                    // value, over the reliable channel.
                    NetBenchPacket data = Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)value);
                    netBench.SendReliableFile(data);
                }
            }
            // Stored after the change handling, so the code above still compares against the old
            // value.
            _fireNeed = value;
        }
    }
    /// <summary>
    /// AI trigger logic needs power, a target with a main body, and line of sight to its centre. AI
    /// modes are forced into Group fire, and a group is chosen if none is set.
    /// </summary>
    private void AIWeaponTriggerHandling()
    {
        bool triggering = false;
        if (power && targetMech != null && targetMainBody != null && CanSeePoint( targetMainBodyCenter))
        {
            switch (controlMode)
            {
                case ControlMode.AI:
                case ControlMode.NetAILocal:
                    if (fireMode != FireMode.Group)
                    {
                        fireMode = FireMode.Group;
                    }
                    if (weaponGroup == Critical.Group.None)
                    {
                        NextWeaponOrGroup();
                    }
                    float dist = UnityEngine.Vector3.Distance(transform.position, targetMainBodyCenter);
                    // Under a heat warning nothing is tested and triggering stays false, so
                    // fireNeed is set to None below.
                    if (!heatLevelWarning)
                    {
                        bool inRange = false;
                        foreach (Weapon weapon in weapons.Values)
                        {
                            // A weapon qualifies if it is in the current group, functional, fully
                            // recharged (recharge of 1 or more), and its range covers the distance
                            // to the target.
                            if ((weapon.crit.group & weaponGroup) != 0 && weapon.crit.functional && weapon.recharge >= 1 && weapon.def.range >= dist)
                            {
                                bool notLocking = true;
                                // A weapon with lockOn above zero is still locking while
                                // customFloat9 exceeds lockOn. For example, 2 against 1.5 holds
                                // fire, while 2 against 2.5 is ready.
                                if (weapon.lockOn > 0)
                                {
                                    if (weapon.crit.blueprint.customFloat9 > weapon.lockOn)
                                        notLocking = false;
                                }
                                // The gun must also be centred within the tolerance of 5 passed to
                                // GunCentered.
                                if (notLocking && weapon.GunCentered(5))
                                    inRange = true;
                            }
                        }
                        // With no ready weapon the AI cycles to the next weapon or group for a
                        // later frame and does not fire this frame.
                        if (!inRange)
                            NextWeaponOrGroup();
                        else
                            triggering = true;
                    }
                    if (triggering)
                    {
                        fireNeed = weaponGroup;
                    }
                    else
                    {
                        fireNeed = Critical.Group.None;
                    }
                    break;
            }
        }
        
        // For NetAILocal the trigger is also cleared when the outer checks failed. For
        // ControlMode.AI this does not run, so fireNeed keeps its last value in that case.
        if (!triggering && controlMode == ControlMode.NetAILocal)
        {
            fireNeed = Critical.Group.None;
        }
    }
    /// <summary>
    /// Returns true on the first weapon in the group that is functional, recharged and in range.
    /// Unlike the AI loop it skips the lock-on and centring checks, and it returns false when there
    /// are no weapons.
    /// </summary>
    internal bool GroupInRange(Critical.Group weaponGroup, float distance)
    {
        foreach (Weapon weapon in weapons.Values)
        {
            if ((weapon.crit.group & weaponGroup) != 0 && weapon.crit.functional && weapon.recharge >= 1 && weapon.def.range >= distance)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Called from LateUpdate. It turns input or AI into fireNeed, updates every weapon, fires
    /// according to fireMode, and in non-Group modes advances the linked weapon when the trigger is
    /// released.
    /// </summary>
    private void WeaponUpdate()
    {
        if (power)
        {
            switch (controlMode)
            {
                case ControlMode.Player:
                    Critical.Group triggerNeeds = Critical.Group.None;
                    switch (fireMode)
                    {
                        // In Group and Linked modes the main Fire button asks for the current
                        // weapon's groups. Other modes use weaponGroup.
                        case FireMode.Group:
                        case FireMode.Linked:
                            if (InputNeedButton("Fire"))
                            {
                                if (currentWeapon != null)
                                {
                                    triggerNeeds = currentWeapon.crit.group;
                                }
                            }
                            else
                            {
                                triggerNeeds = Critical.Group.None;
                            }
                            break;
                        default:
                            if (InputNeedButton("Fire"))
                            {
                                triggerNeeds = weaponGroup;
                            }
                            break;
                    }
                    // Each held group button adds its bit. When nothing is requested yet, the bit
                    // replaces None instead of being OR-ed in. For example, Fire with a Group1
                    // weapon plus Fire group 3 gives Group1 | Group3.
                    if (InputNeedButton("Fire group 1"))
                    {
                        if (triggerNeeds == Critical.Group.None)
                        {
                            triggerNeeds = Critical.Group.Group1;
                        }
                        else
                        {
                            triggerNeeds |= Critical.Group.Group1;
                        }
                    }
                    if (InputNeedButton("Fire group 2"))
                    {
                        if (triggerNeeds == Critical.Group.None)
                        {
                            triggerNeeds = Critical.Group.Group2;
                        }
                        else
                        {
                            triggerNeeds |= Critical.Group.Group2;
                        }
                    }
                    if (InputNeedButton("Fire group 3"))
                    {
                        if (triggerNeeds == Critical.Group.None)
                        {
                            triggerNeeds = Critical.Group.Group3;
                        }
                        else
                        {
                            triggerNeeds |= Critical.Group.Group3;
                        }
                    }
                    if (InputNeedButton("Fire group 4"))
                    {
                        if (triggerNeeds == Critical.Group.None)
                        {
                            triggerNeeds = Critical.Group.Group4;
                        }
                        else
                        {
                            triggerNeeds |= Critical.Group.Group4;
                        }
                    }
                    if (InputNeedButton("Fire group 5"))
                    {
                        if (triggerNeeds == Critical.Group.None)
                        {
                            triggerNeeds = Critical.Group.Group5;
                        }
                        else
                        {
                            triggerNeeds |= Critical.Group.Group5;
                        }
                    }
                    if (InputNeedButton("Fire group 6"))
                    {
                        if (triggerNeeds == Critical.Group.None)
                        {
                            triggerNeeds = Critical.Group.Group6;
                        }
                        else
                        {
                            triggerNeeds |= Critical.Group.Group6;
                        }
                    }
                    // Assigning through the property runs the reselection and network send in its
                    // setter.
                    fireNeed = triggerNeeds;
                    break;
                case ControlMode.AI:
                case ControlMode.NetAILocal:
                    AIWeaponTriggerHandling();
                    break;
            }
        }
        else
        {
            // An unpowered mech always requests no fire.
            fireNeed = Critical.Group.None;
        }
        // Every weapon updates each frame, whatever the power or control mode, and before any Fire
        // call below.
        foreach (Weapon weapon in weapons.Values)
        {
            weapon.Update();
        }
        switch (controlMode)
        {
            // default is the only case, so this firing block runs for every control mode.
            default:
                // Firing mode
                switch (fireMode)
                {
                    case FireMode.Linked:
                        // Single weapon firing
                        if (currentWeapon != null)
                        {
                            // Linked mode fires only the current weapon, and only when its group
                            // bits overlap the request.
                            if (fireNeed != Critical.Group.None && fireNeed != 0 && currentWeapon != null && (currentWeapon.crit.group & fireNeed) != 0)
                            {
                                currentWeapon.Fire();
                            }
                        }
                        break;
                    case FireMode.Group:
                        // All weapons of same group fire
                        foreach (Weapon weapon in weapons.Values)
                        {
                            // Group mode fires every weapon sharing a bit with the request.
                            if ((weapon.crit.group & fireNeed) != 0)
                            {
                                weapon.Fire();
                            }
                        }
                        break;
                }
                // When a powered player lets go of the trigger (nonzero last frame, zero now)
                // outside Group mode, selection steps to the next weapon in the same group.
                if (power && controlMode == ControlMode.Player && fireNeedOld != 0 && fireNeed == 0)
                {
                    if (fireMode != FireMode.Group)
                    {
                        NextWeapon(true, true);
                    }
                }
                // Kept for the release check on the next frame.
                fireNeedOld = fireNeed;
                break;
        }
    }
    /// <summary>
    /// Builds a recoil rotation from a hit point and push direction using three scratch transforms.
    /// tr_3 holds the torso pose, and tr_1 rides on tr_2 while tr_2 re-aims from the hit point to
    /// the point shifted by half the direction. Parenting tr_1 to tr_3 then leaves the swing as
    /// tr_1's local rotation.
    /// </summary>
    public void TorsoTwistRecoil(UnityEngine.Vector3 influencePoint, UnityEngine.Vector3 direction, bool inverse = true, bool normalize = false)
    {
        // Make 3 dummies: one for point to point rotation, the others as a cancel by inverse
        TransformOperator tOp = TransformOperator.Get();
        UnityEngine.Transform tr_1 = tOp.tr;
        TransformOperator tOp2 = TransformOperator.Get();
        UnityEngine.Transform tr_2 = tOp2.tr;
        TransformOperator tOp3 = TransformOperator.Get();
        UnityEngine.Transform tr_3 = tOp3.tr;
        tr_1.position = torso.position;
        tr_1.rotation = torso.rotation;
        tr_3.position = tr_1.position;
        tr_3.rotation = tr_1.rotation;
        tr_2.transform.position = tr_1.position;
        tr_2.LookAt(influencePoint, torso.up);
        tr_1.SetParent(tr_2);
        tr_2.LookAt(influencePoint + (direction * 0.5f), torso.up);
        tr_1.SetParent(tr_3);
        // Issue torso rotation
        base.StartCoroutine(ApplyRecoil(tr_1.localRotation));
        // tr_1 is detached before release so no scratch transform is left parented to another.
        tr_1.SetParent(null);
        tOp.Release();
        tOp2.Release();
        tOp3.Release();
    }
    /// <summary>
    /// Each frame composes a deltaTime * 8 share of the swing into torsoRecoil, and the timer
    /// advances by the same amount, so the shares add up to about one full swing. At 60 fps that
    /// takes about 8 frames. The first share is applied immediately, and LateUpdate unwinds the
    /// recoil at the same time.
    /// </summary>
    private System.Collections.IEnumerator ApplyRecoil(UnityEngine.Quaternion apply)
    {
        float timer = 0;
        while (true)
        {
            torsoRecoil *= UnityEngine.Quaternion.Slerp(UnityEngine.Quaternion.identity, apply, UnityEngine.Time.deltaTime * 8);
            timer = UnityEngine.Mathf.MoveTowards(timer, 1, UnityEngine.Time.deltaTime * 8);
            if(timer >= 1)
            {
                break;
            }
            yield return null;
        }
        yield return null;
    }
    public void ImpactForceApply(UnityEngine.Vector3 point, UnityEngine.Vector3 force)
    {
        // A hit's knock: the torso is twisted away by the push at the hit point and shoved along it
        if (torso != null && force != UnityEngine.Vector3.zero)
        {
            // The raw force is the direction, so a harder hit shifts the aim point further (by
            // half the force) and swings the torso more.
            TorsoTwistRecoil(point, force, true, false);
            // Nudges accumulate but are capped at length 1. For example, (0.8, 0, 0) plus a force
            // of (0.5, 0, 0) becomes (1, 0, 0).
            torsoNudge = UnityEngine.Vector3.ClampMagnitude(torsoNudge + force, 1.0f);
        }
    }
    /// <summary>
    /// Needs more than one weapon. When inGroup is set, only weapons sharing a group bit with the
    /// current one are considered. It keeps advancing until it reaches a weapon with unlimited or
    /// remaining ammo, or comes back to the starting weapon.
    /// </summary>
    private void NextWeapon(bool forceChange = true, bool inGroup = false)
    {
        if (weapons.Count > 1)
        {
            bool allowSwitch = true;
            // A current weapon with a solo beam stops laser burst tasks that have fired longer
            // than 0.25 s. If forceChange is false, any burst task blocks the switch.
            if (currentWeapon.soloBeam != null)
            {
                foreach (Weapon.BurstFireTask tas in currentWeapon.burstFireTasks)
                {
                    if (tas.weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser && tas.weap.laserFireTime > 0.25f)
                    {
                        tas.laserFiring = false;
                    }
                    if (forceChange == false)
                        allowSwitch = false;
                }
            }
            if (allowSwitch)
            {
                if (weapons.Count > 1)
                {
                    Weapon old = currentWeapon;
                    System.Collections.Generic.Dictionary<int, Weapon> target = weapons;
                    if (inGroup)
                    {
                        // The sub-dictionary keeps the original keys, so the walk below moves by
                        // enumeration order rather than by key values.
                        target = new System.Collections.Generic.Dictionary<int, Weapon>();
                        foreach (System.Collections.Generic.KeyValuePair<int, Weapon> keyValuePair in weapons)
                        {
                            if ((keyValuePair.Value.crit.group & old.crit.group) != 0)
                            {
                                target.Add(keyValuePair.Key, keyValuePair.Value);
                            }
                        }
                    }
                    do
                    {
                        // Takes the entry after the current weapon in enumeration order and wraps
                        // to the first. For example, with group keys 1, 4 and 6 and the current
                        // weapon at 6, the next one is at 1.
                        if (inGroup)
                        {
                            Weapon firstEntry = null;
                            Weapon nextEntry = null;
                            bool lockedToNext = false;
                            foreach (System.Collections.Generic.KeyValuePair<int, Weapon> kvp in target)
                            {
                                if (firstEntry == null)
                                {
                                    firstEntry = kvp.Value;
                                }
                                if (kvp.Value == currentWeapon)
                                {
                                    if (lockedToNext == false)
                                        lockedToNext = true;
                                    continue;
                                }
                                if (lockedToNext)
                                {
                                    nextEntry = kvp.Value;
                                    break;
                                }
                            }
                            if (nextEntry == null)
                            {
                                if (firstEntry != null)
                                    currentWeapon = firstEntry;
                            }
                            else
                            {
                                currentWeapon = nextEntry;
                            }
                        }
                        else
                        {
                            foreach (System.Collections.Generic.KeyValuePair<int, Weapon> kvp in target)
                            {
                                if (kvp.Value == currentWeapon)
                                {
                                    // This step uses key arithmetic and assumes keys run from 0 to
                                    // Count - 1. With Count 4, key 3 wraps to target[0]. Any other
                                    // key layout makes target[...] throw KeyNotFoundException.
                                    if (kvp.Key < target.Count - 1)
                                    {
                                        currentWeapon = target[kvp.Key + 1];
                                    }
                                    else
                                    {
                                        currentWeapon = target[0];
                                    }
                                    break;
                                }
                            }
                        }
                        // The search stops at a weapon that can fire. If none has ammo, the loop
                        // ends back at the old weapon.
                        if (currentWeapon.crit.unlimitedAmmo || (currentWeapon.crit.usingAmmo != null && currentWeapon.crit.totalAmmo > 0))
                        {
                            break;
                        }
                    } while (currentWeapon != old);
                    // The new weapon is announced only if the selection actually changed.
                    if (old != currentWeapon)
                    {
                        NewWeaponSelect_Say(currentWeapon);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Draws one part's critical slots as a 160-pixel column. Starting from the part's default slot
    /// count, it subtracts what each installed critical uses and fills the rest with "--" boxes.
    /// For example, 12 slots holding an engine of 6 and a heatsink of 1 leave 5 placeholders.
    /// </summary>
    private void GUICriticalBox(Critical.MechPart part)
    {
        UnityEngine.GUILayout.BeginVertical(UnityEngine.GUI.skin.box, UnityEngine.GUILayout.MaxWidth(160), UnityEngine.GUILayout.MinWidth(160));
        int criticalSpace = Critical.DefaultCriticalSpace(part);
        foreach (Critical critical in criticals)
        {
            // mechPart is tested as flags, so a critical spanning several parts is drawn under
            // each of them.
            if ((critical.mechPart & part) != 0)
            {
                int tempcrits = critical.blueprint.CriticalsNeeded(part, variant);
                // Heatsinks stored in the engine use no slots here and are not drawn.
                if (critical.engineStoredHeatsink)
                {
                    tempcrits = 0;
                }
                if (tempcrits >= 1)
                {
                    UnityEngine.GUILayout.BeginVertical(UnityEngine.GUI.skin.box);
                    UnityEngine.GUILayout.Label(critical.blueprint.name);
                    // In the centre torso the engine box also shows its rate and, when any exist,
                    // how many engine-stored heatsinks are installed against the maximum for that
                    // rate.
                    if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Engine && part == Critical.MechPart.TorsoC)
                    {
                        UnityEngine.GUILayout.Label("Rate: " + variant.engine.engineRate);
                        int preinstHeat = 0;
                        foreach (Critical critt in criticals)
                        {
                            if (critt != critical && critt.engineStoredHeatsink)
                            {
                                preinstHeat++;
                            }
                        }
                        if (preinstHeat != 0)
                        {
                            UnityEngine.GUILayout.Label(preinstHeat + "/" + Critical.EngineHeatsinksMax(variant.engine.engineRate, variant.engine.blueprint.engineHeatsinkCount) + " heatsinks");
                        }
                    }
                    if (tempcrits > 1)
                    {
                        // A multi-slot item is padded 24 pixels per extra slot, so its box height
                        // matches the space it takes.
                        UnityEngine.GUILayout.Space(24 * (tempcrits - 1));
                    }
                    UnityEngine.GUILayout.EndVertical();
                }
                criticalSpace -= tempcrits;
            }
        }
        // If the installed items use more than the default space, criticalSpace goes negative and
        // no placeholders are drawn.
        for (int i = 0; i < criticalSpace; i++)
        {
            UnityEngine.GUILayout.Label("--", UnityEngine.GUI.skin.box);
        }
        UnityEngine.GUILayout.EndVertical();
    }
}
