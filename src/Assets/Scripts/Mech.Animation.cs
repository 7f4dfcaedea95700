/*
 * Builds and caches looping locomotion, fall and get-up clips for a mech from loaded motion data,
 * then plays them each frame by blending gaits according to ground speed; it also holds a two-bone
 * leg IK solver. GenerateMechAnimation looks up a motion by name and returns a cached clip when
 * chassis, name and type match. Otherwise it reshapes the frames in place (clearing hip forward
 * travel, shifting the cycle start, pinning some bones to their current local pose) and stores
 * each gait's travel distance and loop speed in fields. AnimUpdate reads those fields: the
 * translation thresholds pick which pair of clips to blend, and the speeds set the playback rate,
 * so the gait clips must be generated before AnimUpdate runs in Motion state. Stand must be
 * generated before getupf, since the forward get-up offset is measured against hipStandPosition.
 * WholeLegIK copies the leg into pooled temporary transforms, bends the knee with IK_Matrix and
 * writes back only the thigh and calf rotations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;
using Mech3DotNet.Types.Motion;
using System.Runtime.CompilerServices;

public partial class Mech : MonoBehaviour
{
	// Locomotion clips, built at set up
	public AnimationClip anim_Stand;
	public AnimationClip anim_Step;
	public AnimationClip anim_Walk;
	public AnimationClip anim_Trot;
	public AnimationClip anim_Run;
	public AnimationClip anim_fallf;
	public AnimationClip anim_fallb;
	public AnimationClip anim_getupf;
	public AnimationClip anim_getupb;
	public AnimationClip anim_collapse;

	// Ground covered (translation) and loop time (speed) of each gait clip
	float animation_Translation_Step;
	float animation_Translation_Walk;
	float animation_Translation_Trot;
	float animation_Translation_Run;
	float animation_Speed_Step;
	float animation_Speed_Walk;
	float animation_Speed_Trot;
	float animation_Speed_Run;

	/// <summary>
	/// Hip translation on the first Stand frame, taken after its z was zeroed; subtracted from the
	/// last getupf hip position to give getupForwardOffset.
	/// </summary>
	Vector3 hipStandPosition;
	/// <summary>
	/// Applied negated, in the node's local space, when a forward get-up finishes.
	/// </summary>
	Vector3 getupForwardOffset;
	/// <summary>
	/// Set on the first moving frame; cleared once the step clip has eased back to time 0.5 after
	/// stopping, or as soon as the mech turns in place.
	/// </summary>
	bool startMoving;
	/// <summary>
	/// Last normalized time while moving; the stop path eases it toward 0.5.
	/// </summary>
	float animTimeBeforeStop;

	// Gait blend by speed, and when each foot is down (below 0) in a walk and a trot cycle
	AnimationCurve speedBlendCurve;
	/// <summary>
	/// Evaluated at absolute speed; its reciprocal is the playback speed up to the run threshold.
	/// </summary>
	AnimationCurve speedBlendCurveB;
	AnimationCurve footStepCurve_walk_L;
	AnimationCurve footStepCurve_walk_R;
	AnimationCurve footStepCurve_trot_L;
	AnimationCurve footStepCurve_trot_R;

	/// <summary>
	/// Returns null when the motion name is missing. The looked-up motion's parts and frames are
	/// edited in place, so its dictionary entry no longer holds the raw data afterwards.
	/// </summary>
	public AnimationClip GenerateMechAnimation(MechAnimType animType, string motionName, Dictionary<string, Mech3DotNet.Types.Motion.Motion<Quaternion, Vector3>> motions, string customName = null)
	{
		Mech3DotNet.Types.Motion.Motion<Quaternion, Vector3> animRes = null;

		try {
			animRes = motions[motionName];
		} catch (KeyNotFoundException) {
			Debug.LogErrorFormat("Motion '{0}' not found", motionName);
			return null;
		}

		// The cache key name is the enum name unless customName is given.
		var outputString = animType.ToString();

		if (customName != null) {
			outputString = customName;
		}

		// Linear scan of the cache. A hit needs the same chassis, name and type, except that Walk,
		// Trot, Run and Collapser without a custom name let Madcat and Vulture reuse each other's
		// clips. A hit skips all computation, so the derived fields stored with the entry are
		// restored here. Only non-null ones overwrite, so a cached Walk entry restores only the
		// walk values.
		foreach (var cachedAnim in cachedMechAnimations) {
			var needsSameModel = cachedAnim.mechChassis == chassis;
			if (customName == null) {
				switch (animType) {
					case MechAnimType.Walk:
					case MechAnimType.Trot:
					case MechAnimType.Run:
					case MechAnimType.Collapser:

						var chasType = chassis;
						if (chasType == Chassis.Madcat || chasType == Chassis.Vulture) {
							switch (cachedAnim.mechChassis) {
								case Chassis.Madcat:
								case Chassis.Vulture:
									needsSameModel = true;
									break;
							}
						}
						break;
				}
			}

			if (needsSameModel && cachedAnim.animationName == outputString && cachedAnim.mechAnimType == animType) {
				if (cachedAnim.hipStandPosition != null) {
					hipStandPosition = cachedAnim.hipStandPosition.position;
				}

				if (cachedAnim.getupForwardOffset != null) {
					getupForwardOffset = cachedAnim.getupForwardOffset.position;
				}

				if (cachedAnim.stepOffset != null) {
					animation_Translation_Step = cachedAnim.stepOffset.distance;
				}

				if (cachedAnim.walkOffset != null) {
					animation_Translation_Walk = cachedAnim.walkOffset.distance;
				}

				if (cachedAnim.trotOffset != null) {
					animation_Translation_Trot = cachedAnim.trotOffset.distance;
				}

				if (cachedAnim.runOffset != null) {
					animation_Translation_Run = cachedAnim.runOffset.distance;
				}

				if (cachedAnim.stepSpeed != null) {
					animation_Speed_Step = cachedAnim.stepSpeed.distance;
				}

				if (cachedAnim.walkSpeed != null) {
					animation_Speed_Walk = cachedAnim.walkSpeed.distance;
				}

				if (cachedAnim.trotSpeed != null) {
					animation_Speed_Trot = cachedAnim.trotSpeed.distance;
				}

				if (cachedAnim.runSpeed != null) {
					animation_Speed_Run = cachedAnim.runSpeed.distance;
				}

				return cachedAnim.finalClip;
			}
		}

		// Each stays null unless this animation type computes it, so a cache entry carries only
		// the values its own type produced.
		CachedMechAnimation.CustomVectorOffset hipStand = null;
		CachedMechAnimation.CustomVectorOffset getupForward = null;
		CachedMechAnimation.CustomFloat stepSpeed = null;
		CachedMechAnimation.CustomFloat walkSpeed = null;
		CachedMechAnimation.CustomFloat trotSpeed = null;
		CachedMechAnimation.CustomFloat runSpeed = null;
		CachedMechAnimation.CustomFloat stepOffset = null;
		CachedMechAnimation.CustomFloat walkOffset = null;
		CachedMechAnimation.CustomFloat trotOffset = null;
		CachedMechAnimation.CustomFloat runOffset = null;


		switch (animType) {
			case MechAnimType.Stand:
			case MechAnimType.Step:
			case MechAnimType.Walk:
			case MechAnimType.Trot:
			case MechAnimType.Run:
			case MechAnimType.Collapser:

				foreach (MotionPart<Quaternion, Vector3> part in animRes.parts) {
					if (part.name == "hip") {
						var animMaxLong = 0.0f;

						try {
							// Forward travel is |z of the second-to-last hip frame minus z of the
							// first|. With fewer than two frames the index is negative, the list
							// throws, and the travel stays 0.
							animMaxLong = Mathf.Abs(part.frames[part.frames.Count - 2].translation.z - part.frames[0].translation.z);
						} catch {
							// ignored
						}

						// Speed is loopTime / 1.5 and translation is travel / speed. Example:
						// loopTime 3 and travel 6 give speed 2 and translation 3. A zero loopTime
						// gives speed 0 and an infinite translation, or NaN if the travel is also
						// 0.
						var speedRatio = 1.5f;

						switch (animType) {
							case MechAnimType.Step:
								animation_Speed_Step = animRes.loopTime / speedRatio;
								animation_Translation_Step = animMaxLong / animation_Speed_Step;

								stepOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Step);
								stepSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Step);
								break;

							case MechAnimType.Walk:
								animation_Speed_Walk = animRes.loopTime / speedRatio;
								animation_Translation_Walk = animMaxLong / animation_Speed_Walk;

								walkOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Walk);
								walkSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Walk);
								break;

							case MechAnimType.Trot:
								animation_Speed_Trot = animRes.loopTime / speedRatio;
								animation_Translation_Trot = animMaxLong / animation_Speed_Trot;

								trotOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Trot);
								trotSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Trot);
								break;

							case MechAnimType.Run:
								var chasType = chassis;
								// Daishi and Supernova copy the trot values, so Trot must be
								// generated first or the run threshold takes whatever the trot
								// fields already hold.
								if (chasType == Chassis.Daishi || chasType == Chassis.Supernova) {
									animation_Speed_Run = animation_Speed_Trot;
									animation_Translation_Run = animation_Translation_Trot;
								} else {
									animation_Speed_Run = animRes.loopTime / speedRatio;
									animation_Translation_Run = animMaxLong / animation_Speed_Run;
								}

								runOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Run);
								runSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Run);
								break;
						}

						// Runs after the travel was measured; with hip z zeroed the clip never
						// moves the hip forward, whatever the type.
						foreach (MotionFrame<Quaternion, Vector3> frame in part.frames) {
							frame.translation.z = 0;
						}

						// Taken after zeroing, so hipStandPosition.z is always 0.
						if (animType == MechAnimType.Stand) {
							hipStandPosition = part.frames[0].translation;
							hipStand = new CachedMechAnimation.CustomVectorOffset(hipStandPosition);
						}
					}

					// Applied to every part, not just the hip. The first n/2 - 1 frames are moved
					// behind the rest, and the new first frame is repeated at the end to close the
					// loop. Example: n = 10 gives order 4..9, 0..3, 4 (11 frames). With zero
					// frames, idFrameSet[0] throws.
					if (animType == MechAnimType.Walk) {
						var id1Frames = new List<MotionFrame<Quaternion, Vector3>>(part.frames.Count);
						var idFrameSet = new List<MotionFrame<Quaternion, Vector3>>(part.frames.Count + 1);

						var id1 = part.frames.Count / 2;
						foreach (var frame in part.frames) {
							if (id1 > 1) {
								id1Frames.Add(frame);
							} else {
								idFrameSet.Add(frame);
							}

							id1 -= 1;
						}

						idFrameSet.AddRange(id1Frames);
						idFrameSet.Add(idFrameSet[0]);

						part.frames = idFrameSet;
					}

					// Keeps the order and only repeats the first frame at the end, so 10 frames
					// become 11.
					if (animType == MechAnimType.Trot) {
						var idFrameSet = new List<MotionFrame<Quaternion, Vector3>>(part.frames.Count + 1);

						foreach (var frame in part.frames) {
							idFrameSet.Add(frame);
						}

						idFrameSet.Add(idFrameSet[0]);
						part.frames = idFrameSet;
					}


					// Same rotation as Walk, but it starts at frame n/4*3 + 6 (integer division)
					// when that is below n. Example: n = 40 gives 36..39, 0..35, 36. With n = 20
					// the start index 21 is past the end, so the order is unchanged and only frame
					// 0 is appended.
					if (animType == MechAnimType.Run) {
						var id1Frames = new List<MotionFrame<Quaternion, Vector3>>(part.frames.Count);
						var idFrameSet = new List<MotionFrame<Quaternion, Vector3>>(part.frames.Count + 1);

						var id1 = part.frames.Count / 4 * 3 + 7;
						foreach (var frame in part.frames) {
							if (id1 > 1) {
								id1Frames.Add(frame);
							} else {
								idFrameSet.Add(frame);
							}

							id1 -= 1;
						}

						idFrameSet.AddRange(id1Frames);
						idFrameSet.Add(idFrameSet[0]);

						part.frames = idFrameSet;
					}
				}

				break;

			// Drops the last frame of every part; a part with no frames makes RemoveAt(-1) throw.
			case MechAnimType.Fallen:
			case MechAnimType.GetUp:
				MotionPart<Quaternion, Vector3> idHip = null;
				foreach (var part in animRes.parts) {
					part.frames.RemoveAt(part.frames.Count - 1);

					if (part.name == "hip") {
						idHip = part;
					}
				}

				// Only the custom name "getupf" records the offset: the last hip frame minus
				// hipStandPosition.
				if (idHip != null && customName == "getupf") {
					getupForwardOffset = idHip.frames[idHip.frames.Count - 1].translation - hipStandPosition;
					getupForward = new CachedMechAnimation.CustomVectorOffset(getupForwardOffset);
				}

				break;
		}

		// Step and Walk freeze the torso at its current local pose; Trot, Run and Collapser freeze
		// both arms and hands. Each is done only when the lookup returns a transform.
		switch (animType) {
			case MechAnimType.Step:
			case MechAnimType.Walk:
				foreach (var part in animRes.parts) {
                    if (part.name == "torso") {
                        var id7 = Main.FindByName(this.transform, part.name);
                        if (id7 != null) {
                            foreach (var frame in part.frames) {
                                frame.translation = id7.localPosition;
                                frame.rotation = id7.localRotation;
                            }
                        }
                    }
				}

				break;
			case MechAnimType.Trot:
			case MechAnimType.Run:
			case MechAnimType.Collapser:
				foreach (var part in animRes.parts) {
					switch (part.name) {
						case "larm":
						case "lhand":
						case "rarm":
						case "rhand":
							var id7 = Main.FindByName(this.transform, part.name);
							if (id7 != null) {
								foreach (var frame in part.frames) {
									frame.translation = id7.localPosition;
									frame.rotation = id7.localRotation;
								}
							}
							break;
					}
				}

				break;
		}

		// For every type, these bones take their current local position on every frame, so the
		// clip animates only their rotation.
		foreach (var part in animRes.parts) {
			switch (part.name) {
				case "rtoe01":
				case "rtoe02":
				case "rtoe03":
				case "rtoe04":
				case "ltoe01":
				case "ltoe02":
				case "ltoe03":
				case "ltoe04":
				case "lthigh":
				case "rthigh":
				case "lcalf":
				case "rcalf":
				case "torso":
				case "larm":
				case "rarm":
				case "lhand":
				case "rhand":
					var id = Main.FindByName(this.transform, part.name);
					if (id != null) {
						foreach (var frame in part.frames) {
							frame.translation = id.localPosition;
						}
					}
					break;
			}
		}

		// The clip is generated relative to the child named chassisCodename. It is set to loop
		// even for fall and get-up clips; AnimUpdate drives their time itself.
		var obj = Main.FindByName(this.transform, chassisCodename).gameObject;
		var clip = Main.GenerateClip(animRes, obj.transform);
		clip.wrapMode = WrapMode.Loop;
		clip.name = outputString;

		// Stored so that later calls with the same key return this clip and restore these values.
		var outputAnimation = new CachedMechAnimation();
		outputAnimation.finalClip = clip;
		outputAnimation.mechChassis = chassis;
		outputAnimation.mechAnimType = animType;
		outputAnimation.animationName = outputString;
		outputAnimation.hipStandPosition = hipStand;
		outputAnimation.getupForwardOffset = getupForward;
		outputAnimation.stepOffset = stepOffset;
		outputAnimation.walkOffset = walkOffset;
		outputAnimation.trotOffset = trotOffset;
		outputAnimation.runOffset = runOffset;
		outputAnimation.stepSpeed = stepSpeed;
		outputAnimation.walkSpeed = walkSpeed;
		outputAnimation.trotSpeed = trotSpeed;
		outputAnimation.runSpeed = runSpeed;

		cachedMechAnimations.AddLast(outputAnimation);

		return clip;
	}

	internal float bankingBySpeed {
		get {
			// Example: banking 0.5 at half normalized speed gives 0.25.
			return banking * mNode.speedNormalized;
		}
	}

	internal float banking {
		get {
			// A quarter of the left/right turning difference; for example, 2 and 0 give 0.5.
			return (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f;
		}
	}

	CustomAreaMechSpawner _localCamek;
	internal CustomAreaMechSpawner localCamek {
		get {
			return _localCamek;
		}
		set {
			if (value != _localCamek) {
				_localCamek = value;
			}
		}
	}

	/// <summary>
	/// Called once per frame. It picks clips and weights for the current myAnimator state, clears
	/// foot planting outside Motion, and ends with myAnimator.Update.
	/// </summary>
	public void AnimUpdate()
	{
		var animSet = this.myAnimator.animComp;

		switch (myAnimator.state) {
			case CustomAnimator.State.Motion:
				var movSpeed = mNode.absoluteSpeedNormalized;

				myAnimator.isMoving = movSpeed > 0.001f;

				if (myAnimator.isMoving) {
					if (!startMoving) {
						startMoving = true;
						// Movement starts mid-cycle, at normalized time 0.5.
						myAnimator.normalizedTime = 0.5f;
					}

					myAnimator.lastStateBeforeFullStop = animSet[anim_Walk.name];

					if (!mNode.airborne) {
						// Up to the run threshold, playback speed comes from the curve. Above it,
						// speed is absoluteSpeed / translation_Run / speed_Run; for example, 15 /
						// 10 / 2 = 0.75. A negative signed speed plays backward.
						if (mNode.absoluteSpeed <= animation_Translation_Run) {
							myAnimator.speed = 1.0f / speedBlendCurveB.Evaluate(mNode.absoluteSpeed);
						} else {
							myAnimator.speed = (mNode.absoluteSpeed * (1.0f / animation_Translation_Run)) / animation_Speed_Run;
						}

						if (mNode.speed < 0f) {
							myAnimator.speed *= -1f;
						}
					} else {
						// While airborne, playback decays toward 0 by 2 per second.
						myAnimator.speed = Mathf.MoveTowards(myAnimator.speed, 0.0f, Time.deltaTime * 2f);
					}

					myAnimator.turnInPlace = false;

					myAnimator.speedMult = speedBlendCurve.Evaluate(mNode.absoluteSpeed);


					var movementVelocity = mNode.absoluteSpeed;

					var lastClipChangeSlerp = false;
					var lastTorsoRotation = Quaternion.identity;
					var lastClipSlerp = 0.0f;

					// First-person player only: the torso rotation is captured after a step/walk
					// blend call. The fraction of top forward speed is remapped from 0.75..1 to
					// 0..1; for example, 87.5% gives 0.5. Below 75% the factor is 0.
					if (cameraMode == CameraMode.First && controlMode == ControlMode.Player) {
						myAnimator.StraightBlend(animSet[anim_Step.name], animSet[anim_Walk.name], 0.5f, myAnimator.normalizedTime);
						lastClipChangeSlerp = true;
						lastTorsoRotation = torso.rotation;

						lastClipSlerp = movementVelocity / mNode.topForwardSpeed;
						lastClipSlerp = Mathf.Clamp01(Main.Remap(lastClipSlerp, 0.75f, 1.0f, 0.0f, 1.0f));
					}

					// Bands are tested in order step, walk, trot, run. Each remaps speed inside
					// its band to a 0..1 weight between the two neighbouring clips; for example,
					// step 2, walk 4 and speed 3 give weight 0.5. The step band leaves
					// footL_stepDown and footR_stepDown at their previous values.
					if (movementVelocity <= animation_Translation_Step)
					{
						var num3 = Mathf.Clamp01(Main.Remap(movementVelocity, 0.0f, animation_Translation_Step, 0.0f, 1.0f));
						myAnimator.StraightBlend(animSet[anim_Stand.name], animSet[anim_Step.name], num3, myAnimator.normalizedTime);
					}
					else if (movementVelocity <= animation_Translation_Walk)
					{
						var num2 = Mathf.Clamp01(Main.Remap(movementVelocity, animation_Translation_Step, animation_Translation_Walk, 0.0f, 1.0f));
						myAnimator.StraightBlend(animSet[anim_Step.name], animSet[anim_Walk.name], num2, myAnimator.normalizedTime);

						var footLDownps = footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime);
						var footLDownRatio = footLDownps;

						footL_stepDown = footLDownRatio;

						var footR_stepDowns = footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime);
						var footR_stepDownRatio = footR_stepDowns;

						footR_stepDown = footR_stepDownRatio;
					}
					else if (movementVelocity <= animation_Translation_Trot)
					{
						var num1 = Mathf.Clamp01(Main.Remap(movementVelocity, animation_Translation_Walk, animation_Translation_Trot, 0.0f, 1.0f));
						myAnimator.StraightBlend(animSet[anim_Walk.name], animSet[anim_Trot.name], num1, myAnimator.normalizedTime);

						var footLDownps = footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime);
						var footLDownRatio = footLDownps;
						var footLDownRatio2 = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);

						// Foot timing fades from the walk curve to the trot curve by the same
						// weight as the clip blend.
						footL_stepDown = Mathf.Lerp(footLDownRatio, footLDownRatio2, num1);

						var footR_stepDowns = footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime);
						var footR_stepDownRatio = footR_stepDowns;
						var footR_stepDownRatio2 = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);

						footR_stepDown = Mathf.Lerp(footR_stepDownRatio, footR_stepDownRatio2, num1);
					}
					else if (movementVelocity <= animation_Translation_Run)
					{
						var num0 = Mathf.Clamp01(Main.Remap(movementVelocity, animation_Translation_Trot, animation_Translation_Run, 0.0f, 1.0f));
						myAnimator.StraightBlend(animSet[anim_Trot.name], animSet[anim_Run.name], num0, myAnimator.normalizedTime);

						var footLDownps = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
						var footLDownRatio = footLDownps;

						footL_stepDown = footLDownRatio;

						var footR_stepDowns = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
						var footR_stepDownRatio = footR_stepDowns;

						footR_stepDown = footR_stepDownRatio;
					}
					else if (movementVelocity > animation_Translation_Run)
					{
						// Above the run threshold the run clip plays alone, and foot timing uses
						// the trot curves.
						myAnimator.Simple(animSet[anim_Run.name], myAnimator.normalizedTime);

						var footLDownps = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
						var footLDownRatio = footLDownps;

						footL_stepDown = footLDownRatio;

						var footR_stepDowns = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
						var footR_stepDownRatio = footR_stepDowns;

						footR_stepDown = footR_stepDownRatio;
					}

					if (lastClipChangeSlerp) {
						// Moves from the captured rotation toward the post-blend torso rotation by
						// lastClipSlerp.
						torso.rotation = Quaternion.Slerp(lastTorsoRotation, torso.rotation, lastClipSlerp);
					}

					// Saved so that the stop path can ease from the last moving time.
					animTimeBeforeStop = myAnimator.normalizedTime;
				} else {
					myAnimator.turnInPlace = mNode.absoluteTurningSpeed != 0.0f;

					if (startMoving) {
						if (myAnimator.turnInPlace) {
							startMoving = false;
						} else {
							// Eases by half a normalized unit per second; from 0.9 it reaches 0.5
							// after 0.8 s. MoveTowards lands exactly on 0.5, so the equality test
							// ends the ease.
							animTimeBeforeStop = Mathf.MoveTowards(animTimeBeforeStop, 0.5f, Time.deltaTime / 2.0f);

							myAnimator.Simple(animSet[anim_Step.name], animTimeBeforeStop);

							if (animTimeBeforeStop == 0.5f) {
								startMoving = false;
							}
						}
					} else {
						if (myAnimator.turnInPlace) {
							myAnimator.Simple(animSet[anim_Step.name], myAnimator.normalizedTime);
						} else {
							myAnimator.Simple(animSet[anim_Stand.name], myAnimator.normalizedTime);
						}

						// Idle uses the step clip while turning in place and the stand clip
						// otherwise, both at speed 0.5.
						myAnimator.speed = 0.5f;
					}
				}

				break;

			case CustomAnimator.State.FallenForward:
			case CustomAnimator.State.FallenBackward:

				var fallAnim = myAnimator.state == CustomAnimator.State.FallenForward ? anim_fallf : anim_fallb;
				var fallAnimSet = animSet[fallAnim.name];

				// customTimer advances toward 1 at clip length per second, starting from whatever
				// value it already holds. For a 2 s clip, going from 0 to 1 takes 0.5 s.
				myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * fallAnimSet.length);
				myAnimator.Simple(fallAnimSet, myAnimator.customTimer);

				break;

			case CustomAnimator.State.GetUpForward:
			case CustomAnimator.State.GetUpBackward:

				var stateAnim = myAnimator.state == CustomAnimator.State.GetUpForward ? anim_getupf : anim_getupb;
				var stateAnimSet = animSet[stateAnim.name];

				// Advances at a quarter of the fall rate.
				myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, (Time.deltaTime * stateAnimSet.length) / 4);
				myAnimator.Simple(stateAnimSet, myAnimator.customTimer);

				// When finished, a forward get-up moves the node by the negated offset and the
				// state switches to Motion. Motion is then evaluated in the same frame by the
				// recursive call, so myAnimator.Update runs twice on that frame.
				if (myAnimator.customTimer == 1f) {
					if (myAnimator.state == CustomAnimator.State.GetUpForward) {
						this.mNode.transform.Translate(this.getupForwardOffset * -1, Space.Self);
					}

					myAnimator.lastStateBeforeFullStop = stateAnimSet;
					myAnimator.state = CustomAnimator.State.Motion;
					AnimUpdate();
				}

				break;

			case CustomAnimator.State.Collapsed:
				// The collapse clip advances only while the mech state is not Fallen, at the same
				// quarter rate as a get-up.
				if (state != State.Fallen) {
					var collapseAnim = animSet[anim_collapse.name];
					myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, (Time.deltaTime * collapseAnim.length) / 4);
                    myAnimator.Simple(collapseAnim, myAnimator.customTimer);
				}
				break;
		}

		if (myAnimator.state != CustomAnimator.State.Motion) {
			footL_planted = false;
			footR_planted = false;
		}

		myAnimator.Update();
	}

	/// <summary>
	/// Every pooled transform taken with Get is released before returning. The solve works on
	/// copies of the world poses, so only the real thigh and calf rotations change; no real bone
	/// position is moved.
	/// </summary>
	public static void WholeLegIK(Transform thigh, Transform calf, Transform footFKLeaf, Transform footGoal, Vector3 YZplane, bool chicken = true)
	{

		var thighio = TransformOperator.Get();
		var thighIkTransform = thighio.tr;

		var calfIO = TransformOperator.Get();
		var calfIkTransform = calfIO.tr;

		var footFKLeafIO = TransformOperator.Get();
		var footFKLeafTransform = footFKLeafIO.tr;


		var footGoalIo = TransformOperator.Get();
		var footGoalTransform = footGoalIo.tr;

		footGoalTransform.position = footGoal.position;
		footGoalTransform.rotation = footGoal.rotation;

		// The parameter now points at the copy, so clamping the goal leaves the caller's goal
		// untouched.
		footGoal = footGoalTransform;

		thighIkTransform.position = thigh.position;
		thighIkTransform.rotation = thigh.rotation;

		calfIkTransform.position = calf.position;
		calfIkTransform.rotation = calf.rotation;

		footFKLeafTransform.position = footFKLeaf.position;
		footFKLeafTransform.rotation = footFKLeaf.rotation;

		// Each joint is parented under the next one down, then its local x is zeroed; this
		// flattens thigh and calf onto the plane of their child's frame. The chain is then rebuilt
		// as thigh, calf, foot.
		calfIkTransform.SetParent(footFKLeafTransform);
		thighIkTransform.SetParent(calfIkTransform);
		thighIkTransform.localPosition = new Vector3(0.0f, thighIkTransform.localPosition.y, thighIkTransform.localPosition.z);
		calfIkTransform.localPosition = new Vector3(0.0f, calfIkTransform.localPosition.y, calfIkTransform.localPosition.z);

		thighIkTransform.SetParent(null);
		calfIkTransform.SetParent(null);
		footFKLeafTransform.SetParent(calfIkTransform);
		calfIkTransform.SetParent(thighIkTransform);

		// Limits the goal to 99% of the thigh-to-calf plus calf-to-foot length, measured from the
		// thigh, so the knee triangle stays solvable. Example: bones of 3 and 2 give a reach of
		// 4.95.
		footGoalTransform.position = thighIkTransform.position + Vector3.ClampMagnitude(footGoalTransform.position - thighIkTransform.position, (Vector3.Distance(thighIkTransform.position, calfIkTransform.position) + Vector3.Distance(calfIkTransform.position, footFKLeafTransform.position)) * 0.99f);

		IK_Matrix(Vector3.Distance(thighIkTransform.position, footGoal.position), footGoal, thighIkTransform, calfIkTransform, footFKLeafTransform, chicken);

		var calfIkto = TransformOperator.Get();
		var calfIkTransform2 = calfIkto.tr;

		var thighIkto = TransformOperator.Get();
		var thighIkTransform2 = thighIkto.tr;

		// The helper sits at the thigh, aims at the bent foot, and carries a copy of the thigh's
		// rotation. Turning the helper toward the goal, with up given by YZplane crossed with the
		// goal direction, swings the thigh so the foot lies on the goal line.
		calfIkTransform2.SetParent(thighIkTransform);
		calfIkTransform2.localPosition = Vector3.zero;
		calfIkTransform2.LookAt(footFKLeafTransform.position, -thighIkTransform.up);

		thighIkTransform2.SetParent(thighIkTransform);
		thighIkTransform2.localPosition = Vector3.zero;
		thighIkTransform2.localRotation = Quaternion.identity;

		thighIkTransform2.SetParent(calfIkTransform2);

		var calfIkxp = Vector3.Cross(YZplane, footGoal.position - thighIkTransform.position);
		calfIkTransform2.LookAt(footGoal.position, calfIkxp);

		thighIkTransform.rotation = thighIkTransform2.rotation;


		thighIkto.Release();
		calfIkto.Release();

		// Only the rotations are written back to the real bones.
		thigh.rotation = thighIkTransform.rotation;
		calf.rotation = calfIkTransform.rotation;

		footGoalIo.Release();


		footFKLeafIO.Release();
		calfIO.Release();
		thighio.Release();
	}

	public static void IK_Matrix(float ikMaxDist, Transform ikGoal, Transform upperLimb, Transform lowerLimb, Transform endOfChain, bool chicken = true)
	{
		var xp = ikGoal.position;

		var maxDist = Vector3.Distance(upperLimb.position, xp);
		// The distance ratio to 1.25 times ikMaxDist is mapped from 0.75..1 to 0..1 and then
		// eased. From WholeLegIK both distances are equal, so the ratio is 0.8, giving 0.2, then
		// CosWave(36) ≈ 0.095, and the lower limb moves about 0.005 along its local y.
		var percentRangeOfMotionF = maxDist / (ikMaxDist * 1.25f);
		percentRangeOfMotionF = Mathf.Clamp01(percentRangeOfMotionF);
		percentRangeOfMotionF -= 0.75f;
		percentRangeOfMotionF = Mathf.Clamp01(percentRangeOfMotionF);
		percentRangeOfMotionF /= 0.25f;
		percentRangeOfMotionF = CosWave(180 * percentRangeOfMotionF);

		lowerLimb.Translate(0, 0.05f * percentRangeOfMotionF, 0, Space.Self);

		var maxLimbDist = Vector3.Distance(upperLimb.position, lowerLimb.position);
		var originalEOCDist = Vector3.Distance(lowerLimb.position, endOfChain.position);

		var chickenFloat = 1f;
		if (!chicken)
			chickenFloat = -1f;

		// Law of cosines on the upper length a, lower length b and goal distance c: cos = (a² + b²
		// - c²) / 2ab. For a = 3, b = 2, c = 4 this gives -0.25, an angle of 104.5°, and a knee
		// bend of 75.5° about local x, with its sign flipped when chicken is false. Acos of a
		// value outside -1..1 gives NaN, so the bend is skipped; a goal beyond reach straightens
		// the joint.
		if (maxDist <= maxLimbDist + originalEOCDist) {
			var cosTheta = (maxLimbDist * maxLimbDist + originalEOCDist * originalEOCDist - maxDist * maxDist) / (2f * maxLimbDist * originalEOCDist);

			if (!float.IsNaN(cosTheta)) {
				cosTheta = Mathf.Acos(cosTheta);
				cosTheta *= Mathf.Rad2Deg;

				if (!float.IsNaN(cosTheta)) lowerLimb.localEulerAngles = new Vector3(chickenFloat * (180 - cosTheta), 0, 0);
			}
		} else {
			lowerLimb.localEulerAngles = Vector3.zero;
		}
	}

	public static float CosWave(float value)
	{
		// Smooth 0..1 ramp over 0..180 degrees: 0 gives 0, 90 gives 0.5, 180 gives 1.
		var result = (Mathf.Cos((180 - value) * Mathf.Deg2Rad) + 1f) / 2f;
		return result;
	}

	public static float TemporaryMaxSpeedValues(Chassis chassis)
	{
		// Madcat and Vulture share one value, and every chassis not listed takes the default.
		switch (chassis) {
			case Chassis.Bushwacker:
				return 32.81713f;
			case Chassis.Shadowcat:
				return 28.17623f;
			case Chassis.Avatar:
				return 33.14891f;
			case Chassis.Madcat:
			case Chassis.Vulture:
				return 36.46370f;
			default:
				return 28.33336f;
		}
	}
}
