/*
 * Runs the mech's per-frame logic from Update. Each frame it checks vital systems, heat and leg
 * damage that can destroy or topple the mech. It then turns player input into throttle, turning,
 * jump jets, torso twist, weapon and target changes, and sends netBench packets when a networked
 * local player changes state. Heat sink and jump jet counts are rebuilt each frame from functional
 * criticals and feed coolant flushing and fuel refill. The leg auto-return coroutine shares
 * _legAutoReturning and legAutoReturnDirection with Update, which suspends manual turning, torso
 * input and torso clamping while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet;

using UnityEngine.InputSystem;

public partial class Mech : MonoBehaviour
{
	/// <summary>
	/// Jump jet burn left, in jump jets' worth: drains while jumping, refills on the ground
	/// </summary>
	public float jumpjetFuel;
	/// <summary>
	/// Slider value from the previous frame, so the frame where the slider returns to zero can be
	/// detected and the throttle stopped once.
	/// </summary>
	float oldThrottleStick;
	/// <summary>
	/// How long "Lock torso" has been held, capped at 1 second; zero marks the first pressed frame
	/// and separates a tap from a hold.
	/// </summary>
	float torsoTwistLockToggleTimer;
	/// <summary>
	/// Op point picked by the next/previous cycling, null until the first press.
	/// </summary>
	OpPointNode selOpPoint;
	/// <summary>
	/// True while the LegAutoReturn coroutine is turning the legs; Update then skips manual
	/// turning, torso input and torso limit clamping.
	/// </summary>
	bool _legAutoReturning;
	/// <summary>
	/// World-space direction opposite the torso's facing, flattened to the mech's horizontal plane;
	/// the legs are steered toward its negation.
	/// </summary>
	Vector3 legAutoReturnDirection;

	void Update()
	{
		if (isLocalOrPlayer)
		{
			// Reset each frame to full stick, and overwritten below by the turn axis magnitude
			// when the player is turning.
			mNode.turningSpeedStick = 1f;
		}

		if (state != State.Destroyed)
		{
			// A missing or non-functional engine or life support destroys the mech.
			if (variant.engine != null)	{ if (!variant.engine.functional) { state = State.Destroyed; } }
			else { state = State.Destroyed; }
			if (variant.lifeSupport != null) { if (!variant.lifeSupport.functional) { state = State.Destroyed; } }
			else { state = State.Destroyed; }

			if (!mNode.airborne && state == State.Motion)
			{
				// Fewer than three working actuators in either leg knocks a grounded, moving mech
				// over.
				if (variant.WorkingLegActuators(Critical.MechPart.LegL) < 3 || variant.WorkingLegActuators(Critical.MechPart.LegR) < 3)
					myAnimator.state = CustomAnimator.State.FallenForward;
			}

			if (!remoteAIorOnlinePlayer)
			{
				// Overheat time grows while at the highest heat level and decays at one second per
				// second otherwise. A powered mech dies after 3 seconds over, a shut-down one
				// after 6.
				if (heatLevelHighest) timeOverheated += Time.deltaTime;
				else timeOverheated = Mathf.MoveTowards(timeOverheated, 0f, Time.deltaTime);

				if (power)
				{
					if (timeOverheated > 3f) state = State.Destroyed;
				}
				else
				{
					if (timeOverheated > 6f) state = State.Destroyed;
				}

				if (!sensors) 
				{ 
					// Without working sensors the mech cannot hold a target.
					if (target != null) target = null; 
				}
			}

			//heatsink override
			if (power && InputNeedButtonDown("Heat override"))
			{
				// Turning the override on also cancels any pending forced shutdown and its
				// countdown.
				shutdownOverride = !shutdownOverride;
				if (shutdownOverride) 
				{ 
					forcedShutdownTimer = 0f;
					forcedShutdown = false;
				}
			}
			
			//flush
			if (InputNeedButtonDown("Flush coolant"))
			{
				if (coolantPod != null) //cool inside
				{
					if (heat > 0f)
					{
						if (networkedLocalPlayer)
						{
							var flushPacket = Network_TriggerPacket(NetWrapper.DataType.FlushCoolant);
							netBench.SendReliableFile(flushPacket);
						}
						// Each flush removes heat scaled by the heat sink count, so more sinks
						// make each flush stronger; the pod's customInt1 is incremented for every
						// flush.
						heat -= heatsinkNumber * Main.heatMultiplier;
						Sound_Flush();			
						coolantPod.customInt1 += 1;
					}
				}
				else
				{
					if (controlMode == ControlMode.Player)
					{
						 HDock.AddEntry("Coolant pod not available.");
					}
				}
			}

			//Zoom
			if (controlMode == ControlMode.Player)
			{
				if (InputNeedButton("Zoom"))
				{
					// Holding Zoom also leaves locked mode, so releasing it closes the zoom again.
					if (retZoom.lockedMode) retZoom.lockedMode = false;
					retZoom.mode = ReticleZoom.Mode.Open;
				}
				else
				if (!retZoom.lockedMode)
				{
					retZoom.mode = ReticleZoom.Mode.Closed;
				}
				
				if (InputNeedButtonDown("Zoom lock"))
				{
					retZoom.lockedMode = !retZoom.lockedMode;
				}
				//In locked mode, always open
				if (retZoom.lockedMode) retZoom.mode = ReticleZoom.Mode.Open;
			}
		}
		else
		{
			//Mech dead, zoom away
			if (reticleZoomed)
			{
				if (retZoom.lockedMode) retZoom.lockedMode = false;
				retZoom.mode = ReticleZoom.Mode.Closed;
			}
			
			// A dead networked local player respawns once the timer runs out in game, and the rest
			// of this frame is skipped.
			if (networkedLocalPlayer && controlMode == ControlMode.Player)
			if (ui.stage == MainUI.Stage.InGame)
			if (respawnTimer <= 0f)
			{
				 Respawn();
				return;
			}
			
			target = null;
		}
		
		
		UpdateEngineSpeed();
		//move engineSound volume by the speed
		engineSound.volume = mNode.absoluteSpeedNormalized * world.quickSettings.soundVolume;

		// Heat sink totals are rebuilt from scratch every frame, so a destroyed heat sink stops
		// counting as soon as it is no longer functional.
		_heatsinkPower = 0f;
		_heatsinkNumber = 0;
		
		var _jumpjetNumber = 0;
		foreach (var c in criticals)
		{
			if (!c.functional) continue;
			switch (c.blueprint.specificType)
			{
				case CriticalBlueprint.SpecificType.HeatSink: 
					_heatsinkPower += c.blueprint.coolingValue;
					_heatsinkNumber += 1;
				break;
				case CriticalBlueprint.SpecificType.JumpJet:
					_jumpjetNumber += 1;
				break;
			}
		}
		
		if (!mNode.airborne)
		{
			// On the ground fuel moves toward the working jump jet count. Excess fuel from lost
			// jets drops at 4 per second, and refills run at 0.5 per second, so 4 jets refill from
			// empty in 8 seconds.
			if (_jumpjetNumber < jumpjetFuel)
				jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, _jumpjetNumber, Time.deltaTime * 4f);
			else
				jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, _jumpjetNumber, Time.deltaTime * (1f / 2f));
		}


		if (forcedShutdown && !shutdownOverride)
		{
			// A forced shutdown cuts power only after 3 uninterrupted seconds. The timer holds its
			// value while the override is on.
			forcedShutdownTimer = Mathf.MoveTowards(forcedShutdownTimer, 3f, Time.deltaTime);
			if (forcedShutdownTimer >= 3f)
			{ 
				power = false;
			}
		}



		AnimUpdate();
		AI();

		// The dangling elses pair with the inner ifs. A player in Motion with no path steers by
		// hand, and with a path follows it. A player not in Motion has all movement needs reset,
		// and other control modes get none of these.
		if (controlMode == ControlMode.Player)
		if (state == State.Motion)
		if (path == null)
		{
			bool keyboardButtonDown = false;
			
			//Basic movement
			{
				float inputThrottleAxis = InputNeedThrottle();

				float forwardP = 0f;
				float backwardP = 0f;
				
				// Holding the throttle axis drives at full forward or backward speed and drops
				// constant throttle; release returns to zero unless constant throttle was set.
				if (inputThrottleAxis > 0f && state == State.Motion)
				if (power)
				{
					mNode.speedTarget = 0f;
					forwardP = mNode.topForwardSpeed;
					mNode.constantThrottle = false;
					keyboardButtonDown = true;
					net_fwdNeed = true;
				}
				
				if (inputThrottleAxis < 0f && state == State.Motion)
				if (power)
				{
					mNode.speedTarget = 0f;
					backwardP = mNode.topBackwardSpeed;
					mNode.constantThrottle = false;
					keyboardButtonDown = true;
					net_bwdNeed = true;
				}
				
				if (inputThrottleAxis == 0f)
				{
					net_fwdNeed = false;
					net_bwdNeed = false;
					
					if (!mNode.constantThrottle)
					{
						mNode.speedTarget = 0f;
					}
				}
				
				if (!keyboardButtonDown)
				{
					if (state == State.Motion)
					if (power)
					{
						//throttle speed step
						var throttleMove = mNode.topForwardSpeed / 10f;

						bool setThrottle = false;
						
						//throttle slider
						var stick = Main.inputAxes.throttleSliderP * -1f;

						if (stick != 0f)
						{
							forwardP = Mathf.Clamp(stick, 0f, 1f) * mNode.topForwardSpeed;
							backwardP = -Mathf.Clamp(stick, float.NegativeInfinity, 0f) * mNode.topBackwardSpeed;
							setThrottle = true;
						}
						else
						{
							// The frame the slider returns to zero stops the mech once; afterwards
							// the throttle buttons take over.
							if (oldThrottleStick != stick)
							{
								forwardP = 0f;
								backwardP = 0f;
								setThrottle = true;
							}
							
							//set throttle DOWN
							if (InputNeedButtonDown("Throttle stop"))
							{
								forwardP = 0f;
								backwardP = 0f;
								setThrottle = true;
							}
							else
							if (InputNeedButtonDown("Throttle 2")) { forwardP = throttleMove * 1f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 3")) { forwardP = throttleMove * 2f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 4")) { forwardP = throttleMove * 3f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 5")) { forwardP = throttleMove * 4f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 6")) { forwardP = throttleMove * 5f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 7")) { forwardP = throttleMove * 6f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 8")) { forwardP = throttleMove * 7f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle 9")) { forwardP = throttleMove * 8f; backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle max")) { forwardP = mNode.topForwardSpeed;  backwardP = 0f; setThrottle = true; }
							else
							if (InputNeedButtonDown("Throttle reverse"))
							{
								// Reverse mirrors the current fraction of top speed into the other
								// direction. At half top forward speed, ratio is 0.5, forwardP is
								// 0 and backwardP is 0.5 of top backward speed.
								var ratio = Mathf.Clamp(mNode.speedTarget, 0f, float.PositiveInfinity) / mNode.topForwardSpeed;
								forwardP = 
								Mathf.Abs( Mathf.Clamp(mNode.speedTarget, float.NegativeInfinity, 0f) ) / 
								Mathf.Abs(mNode.topBackwardSpeed) 
								* mNode.topForwardSpeed;
								backwardP = ratio * mNode.topBackwardSpeed;
								setThrottle = true;
							}
						}
						
						oldThrottleStick = stick;
						
						//Set the needs
						if (setThrottle)
						{
							mNode.constantThrottle = true;
							// The target is the sum because at most one of the two parts is
							// non-zero, and the backward part carries topBackwardSpeed's sign.
							mNode.speedTarget = (forwardP) + (backwardP);
							if (networkedLocalPlayer)
							{
								var ctSpeed = Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget);
								netBench.SendReliableFile(ctSpeed);
							}
						}
					}
					else
					{
						forwardP = 0f;
						backwardP = 0f;
					}
				}
				else //override the constant speed with manual keyboard speed
				{
					// Manual input overrides any constant throttle with full forward or backward
					// speed.
					mNode.speedTarget = forwardP + backwardP;
				}
				
				
				//Turning
				
				float turningP = InputNeedTurn();
				if (state != State.Motion || !power)
					turningP = 0f;
				
				
				// Turning input is ignored while the legs auto-return, since the coroutine steers
				// them.
				if (!_legAutoReturning)
				{
					if (turningP != 0f)
					{
						mNode.turningSpeedStick = Mathf.Abs(turningP);
						mNode.leftNeed = turningP < 0 ? true : false;
						mNode.rightNeed = turningP > 0 ? true : false;
					}
					else
					{
						mNode.leftNeed = false;
						mNode.rightNeed = false;
						mNode.turningSpeedStick = 1f;
					}
				}
			}
		}
		else
		{
			FollowPath();
		}
		else
		{
			ResetAllMovementNeed();
		}
		
		
		
		//If op mode
		if (state != State.Motion)
		{
			// Outside Motion, forward and backward speed bleed off at 4 per second and turning at
			// 1 per second.
			mNode.speedTarget = 0f;
			
			mNode.speedBackward = Mathf.MoveTowards(mNode.speedBackward, 0f, Time.deltaTime * 4f);
			mNode.speedForward = Mathf.MoveTowards(mNode.speedForward, 0f, Time.deltaTime * 4f);
			mNode.turningSpeed_L = Mathf.MoveTowards(mNode.turningSpeed_L, 0f, Time.deltaTime);
			mNode.turningSpeed_R = Mathf.MoveTowards(mNode.turningSpeed_R, 0f, Time.deltaTime);
			
		}

		//toggle power
		if (InputNeedButtonDown("Powerup"))
		{
			power = !power;
		}
		
		//if running
		if (power)
		{
			//masc engaging
			{
				// The value before the toggle is kept so a MASC on/off packet is only sent when
				// the state actually changed.
				bool masc = _mascEngaged;
				
				if (InputNeedButtonDown("MASC toggle"))
				if (variant.masc != null)
				{
					mascEngaged = !mascEngaged;
				}
				
				if (networkedLocalPlayer)
				if (mascEngaged != masc)
				{
					NetBenchPacket mascTell = null;
					if (mascEngaged) mascTell = Network_TriggerPacket(NetWrapper.DataType.MASCon);
					else mascTell = Network_TriggerPacket(NetWrapper.DataType.MASCoff);
					netBench.SendReliableFile(mascTell);
				}
			}
			
			//jet jet
			{
				bool jumpingNow = false;
				bool jumpNeed = false;

				// Remote mechs take their jump state from the network flag instead of local input.
				if (controlMode == ControlMode.Player || networkedLocalPlayer)
				{
					jumpNeed = InputNeedButton("Jump");
				}
				else
				{
					jumpNeed = net_jumpNeed;
				}
				
				if (jumpNeed)
				{
					if (state == State.Motion)
					{
						//draining
						jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, 0f, Time.deltaTime * 1.5f);
						
						if (jumpjetFuel > 0f)
						{
							mNode.speedVertical += Time.deltaTime * 20f;
							
							// Only the takeoff frame sets airborne and lifts the mech 0.25 up.
							if (!mNode.airborne)
							{
								mNode.airborne = true;
								//let's go up to that terrain a little
								mNode.transform.Translate(0f, 0.25f, 0f);
							}
							
							if (!jumpJetSound.isPlaying)
							{
								
								jumpJetSound.volume = Main.reader.quickSettings.soundVolume;
								
								jumpJetSound.Play();
							}
						}
						else
						{
							if (jumpJetSound.isPlaying)
							{
								jumpJetSound.Stop();
							}
						}
					}
					
					jumpingNow = true;
				}
				else
				{
					if (jumpJetSound.isPlaying)
					{
						jumpJetSound.Stop();
					}
				}
				
				jumpJetSound.volume = world.quickSettings.soundVolume;
				
				if (networkedLocalPlayer)
				{
					net_jumping = jumpingNow;
				}
			}
			
			//opPoint cycle
			if (InputNeedButtonDown("Next OpPoint"))
			{
				if (world.opPointNodes.Count > 0)
				{
					// The first press of either cycling key selects the first op point, and later
					// presses step from the current one.
					if (selOpPoint == null)
					{
						selOpPoint = world.opPointNodes[0];
					}
					else
					{
						selOpPoint = OpPointNode.NextOpPoint(world.opPointNodes, selOpPoint);
					}
				}
			}
			
			if (InputNeedButtonDown("Previous OpPoint"))
			{
				if (world.opPointNodes.Count > 0)
				{
					if (selOpPoint == null)
					{
						selOpPoint = world.opPointNodes[0];
					}
					else
					{
						selOpPoint = OpPointNode.PrevOpPoint(world.opPointNodes, selOpPoint);
					}
				}
			}
			
			
			// Getting up needs the fallen animation's timer to reach 1.
			if (InputNeedButtonDown("Get up"))
			if (state == State.Fallen)
			if (myAnimator.customTimer >= 1f)
			{
				state = State.GetUp;
			}
			
			
			//firemode
			if (InputNeedButtonDown("Fire mode"))
			{
				if (fireMode == FireMode.Linked) fireMode = FireMode.Group;
				else fireMode = FireMode.Linked;
			}
			
			if (InputNeedButtonDown("Next ammo"))
			{
				var changed = NextAmmo();
				if (changed)
				if (networkedLocalPlayer)
				{
					var changeAmmo = Network_TriggerPacket(NetWrapper.DataType.ChangedAmmo);
					netBench.SendReliableFile(changeAmmo);
				}
			}
			
			//weapongroup
			if (InputNeedButtonDown("Next weapon"))
			{
				NextWeaponOrGroup();
			}
			
			//torso lock

			if (InputNeedButton("Lock torso"))
			{
				// A tap toggles the lock on its first frame (timer still 0). Holding past 0.5
				// seconds forces it on, and releasing after such a hold turns it off again, so a
				// long press acts as a momentary lock.
				if (torsoTwistLockToggleTimer > 0.5f)
				{
					torsoTwistLock = true;
				}
				else if (torsoTwistLockToggleTimer == 0f)
				{
					torsoTwistLock = !torsoTwistLock;
				}

				torsoTwistLockToggleTimer = Mathf.MoveTowards(torsoTwistLockToggleTimer, 1f, Time.deltaTime);
			}
			else
			{
				if (torsoTwistLockToggleTimer > 0.5f)
				{
					torsoTwistLock = false;
				}
				else if (torsoTwistLock)
				{
					// Releasing a tap while locked recentres the reticle.
					ui.reticle.ToCenter(false);
				}

				torsoTwistLockToggleTimer = 0f;
			}
			//Release control
			if (InputNeedButtonDown("Torso autoreturn toggle"))
			{
				world.quickSettings.torsoAutoReturn = !world.quickSettings.torsoAutoReturn;
			}

			//legs autoreturn 
			if (InputNeedButtonDown("Center legs to torso"))
			{
				StartLegAutoReturn();
			}
			
			// Zooming halves torso twist sensitivity.
			var zoomMult = 1f;
			
			if (reticleZoomed)
			{
				zoomMult = 0.5f;
			}
			
			var mouseMult = Main.torsoTwistMouseSens * zoomMult;
			
			if (controlMode == ControlMode.Player)
			if (!_legAutoReturning)
			{
				if (!world.quickSettings.torsoAutoReturn)
				{
					// Free mode adds the axis each frame: 0.1 × 45 gives 4.5 degrees per unit axis
					// before multipliers.
					torsoTwist.x += Main.inputAxes.twistP * 0.1f * 45f * mouseMult;
					torsoTwist.y += Main.inputAxes.pitchP * 0.1f * 45f * mouseMult;
				}
				else 
				{
					// Auto-return mode lerps the torso toward the raw axis times the torso limit,
					// capped at 100 degrees. The lerp factor is the axis sensitivity divided by 16
					// times the mouse multiplier.
					torsoTwist.x = Mathf.Lerp(torsoTwist.x, Main.inputAxes.twistRaw * Mathf.Min(mechDfn.torso_limits.x, 100f), mouseMult * (Mathf.Abs(world.quickSettings.axisZsens) * 0.0625f));
					torsoTwist.y = Mathf.Lerp(torsoTwist.y, Main.inputAxes.pitchRaw * Mathf.Min(Mathf.Max(Mathf.Abs(mechDfn.torso_limits.y), Mathf.Abs(mechDfn.torso_limits.z)), 100f), mouseMult * (Mathf.Abs(world.quickSettings.axisYsens) * 0.0625f));
				}
			}
			
			if (torsoTwistLock)
			{
				// The mouse lock is dropped when a UI is busy or the window loses focus.
				if (MainUI.interfaceBusy || !Application.isFocused)
				{
					torsoTwistLock = false;
				}
				else if (controlMode == ControlMode.Player)
				if (!_legAutoReturning)
				{
					// Mouse delta is divided by 6 and added to the twist. The cursor is then
					// warped back to the saved reticle position so it never drifts.
					var mouseDelta = Mouse.current.delta.ReadValue() / 6f;
						
					torsoTwist.x += mouseDelta.x * mouseMult;
					
					if (!Main.invertY) torsoTwist.y += (mouseDelta.y) * mouseMult;
					else torsoTwist.y -= (mouseDelta.y) * mouseMult;
					
					MouseWrapper.SetMouse(ui.reticle.savedMousePosition);
					torsoTwist.z = 20f;
				}
			}
		}
			
		if (InputNeedButtonDown("External camera"))
		{
			// Cycles first person, side, high, then back to first person; any other camera mode is
			// left unchanged.
			if (cameraMode == CameraMode.First)
			{
				cameraMode = CameraMode.ThirdSide;
			}
			else if (cameraMode == CameraMode.ThirdSide)
			{
				cameraMode = CameraMode.ThirdHigh;
			}
			else if (cameraMode == CameraMode.ThirdHigh)
			{
				cameraMode = CameraMode.First;
			}
		}
			
		if (!remoteAIorOnlinePlayer)
		{
			// Too much instability on the ground resets it and knocks the mech over, backward or
			// forward with equal odds, since Random.Range(0, 2) returns 0 or 1. Only an animator
			// in Motion is changed.
			if (instability > maxInstability)
			if (!mNode.airborne)
			{
				instability = 0f;
				
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					if (myAnimator.state == CustomAnimator.State.Motion)
						myAnimator.state = CustomAnimator.State.FallenBackward;
				}
				else
				{
					if (myAnimator.state == CustomAnimator.State.Motion)
						myAnimator.state = CustomAnimator.State.FallenForward;
				}
			}
		
		
			// Instability decays at 0.5 per second.
			instability = Mathf.MoveTowards(instability, 0f, Time.deltaTime * 0.5f);
		}
		
		//break out of mech
		if (InputNeedButtonDown("Eject"))
		{
			state = State.Destroyed;
		}
		
		if (!_legAutoReturning)
		{ 
			var _speed = 2f;
			// Twist past the limits is pulled back by a lerp at rate 2, not clamped, so it can
			// briefly exceed them. Yaw is symmetric by torso_limits.x, and pitch runs from
			// torso_limits.y to torso_limits.z.
			if (torsoTwist.x < -mechDfn.torso_limits.x)
				torsoTwist.x = Mathf.Lerp(torsoTwist.x, -mechDfn.torso_limits.x, Time.deltaTime * _speed);
			else if (torsoTwist.x > mechDfn.torso_limits.x)
				torsoTwist.x = Mathf.Lerp(torsoTwist.x, mechDfn.torso_limits.x, Time.deltaTime * _speed);

			if (torsoTwist.y < mechDfn.torso_limits.y)
				torsoTwist.y = Mathf.Lerp(torsoTwist.y, mechDfn.torso_limits.y, Time.deltaTime * _speed);
			else if (torsoTwist.y > mechDfn.torso_limits.z)
				torsoTwist.y = Mathf.Lerp(torsoTwist.y, mechDfn.torso_limits.z, Time.deltaTime * _speed);
		}
		//Ground collision
		RaycastHit hit;
		// The ray starts one hip height above the feet and is 0.9 of that long, so it only reaches
		// ground higher than a tenth of hip height above the feet. With hip height 5 it covers 5
		// down to 0.5, and the mech is lifted onto any hit.
		var shoot = Physics.Raycast(mNode.transform.position + (Vector3.up * hipStandPosition.magnitude), 
		Vector3.down, out hit, hipStandPosition.magnitude * 0.9f, Main.layer_noWalknoDamage);
		if (shoot)
		{
			mNode.transform.position = hit.point;
		}
		
		if (controlMode == ControlMode.Player)
		if (power)
		{
			var cam = Camera.main;
			if (cam != null)
			{
				// The aim point starts 1200 units into the screen under the saved reticle position
				// and is moved onto the first hit.
				var p = new Vector3(ui.reticle.savedMousePosition.x, ui.reticle.savedMousePosition.y, 1200f);
				aimPoint.position = cam.ScreenToWorldPoint(p);
				
				var myLayer = torsoCollider.gameObject.layer;
				// The torso collider goes to layer 2, Unity's Ignore Raycast layer, for the aim
				// rays and is restored afterwards.
				torsoCollider.gameObject.layer = 2;

				var foundSomething = false;
				var rayStart = cam.transform.position;
				RaycastHit aimHit;
				while (true)
				{
					var dir = aimPoint.position - rayStart;
					foundSomething = Physics.Raycast(rayStart, dir, out aimHit, dir.magnitude, Main.layer_WeaponCollidees);
					
					if (!foundSomething) break;
					
					var punch = true;
					if (aimHit.collider.gameObject != null)
					if (aimHit.collider.gameObject.layer == 10)
					{	
						var u = aimHit.collider.gameObject.GetComponent<UnitColliderPart>();
					
						//Move out of the own mech collider
						if (u != null)
						if (u.mechOwner == this)
						{
							// Hits on this mech's own collider parts restart the ray 0.125 past
							// the hit point, so the mech never aims at itself.
							rayStart = aimHit.point + (aimPoint.position - rayStart).normalized * 0.125f;
							foundSomething = false;
							punch = false;
						}
					}

					if (punch) break;
				}
				
				if (foundSomething)
				{
					aimPoint.position = aimHit.point;
					aimedObject = aimHit.collider.gameObject;

					if (InputNeedButtonDown("Target under reticle"))
					{
						object potentialTarget = null;
					
						// Targeting prefers the mech owning a hit collider part. Otherwise it
						// takes the aimed structure only if it still has health and can be hit,
						// and with neither it clears the target.
						if (aimedObject.layer == 10)
						{
							var rcp = aimedObject.GetComponent<UnitColliderPart>();
							if (rcp != null)
							{
								potentialTarget = rcp.mechOwner;
							}
						}
					
						if (potentialTarget == null) //couldn't target a mech
						{
							if (aimedZAnimRef != null)
							{
								if (aimedZAnimRef.parentAnimDef != null)
								{
									if (aimedZAnimRef.parentAnimDef.health > 0f)
									{
										var act = aimedZAnimRef.parentAnimDef.activation;
										if (act == AnimDef.AnimActivation.CollideHit ||
											act == AnimDef.AnimActivation.WeaponOrCollideHit || 
											act == AnimDef.AnimActivation.WeaponHit
										)
										{
											potentialTarget = aimedZAnimRef;
										}
									}
								}
							}
						}
						
						target = potentialTarget;
					}
				}
				else
				{
					//Invalid aim
					if (InputNeedButtonDown("Target under reticle"))
					{
						target = null;
					}
				}
				
				if (InputNeedButtonDown("Next Enemy"))
				{
					EnemyMechTargetCycle();
				}
				
				torsoCollider.gameObject.layer = myLayer;
			}
		}

		if (target != null)
		{
			if (targetMech != null)
			{
				// A target mech that drops off radar is released.
				if (!CanSeeInRadar(targetMech))
				{
					target = null;
				}
			}
		}
		
		if (targetStructure != null)
		{
			var anum = targetStructure.parentAnimDef;
			if (anum != null)
			{
				// A destroyed structure is released, and the frame ends here.
				if (anum.health <= 0f)
				{
					target = null;
					return;
				}
				
				var act = targetStructure.parentAnimDef.activation;
				if (act != AnimDef.AnimActivation.CollideHit &&
					act != AnimDef.AnimActivation.WeaponOrCollideHit && 
					act != AnimDef.AnimActivation.WeaponHit
				)
				{
					target = aimedZAnimRef; //attach to same akin
				}
			}
		}
	}
	
	void StartLegAutoReturn()
	{
		// Calling again while running recomputes the direction and starts a further LegAutoReturn.
		if (!_legAutoReturning)
		{
			_legAutoReturning = true;
			
		}
		else
		{
			StopCoroutine(LegAutoReturn());
		}
		
		// Takes the reverse of the torso's facing in world space and removes its vertical part in
		// the mech's local frame. It is then turned back into a normalized world direction.
		legAutoReturnDirection = torsoTwistRotation * transform.rotation * -Vector3.forward;
		
		legAutoReturnDirection = transform.InverseTransformVector(legAutoReturnDirection);
		legAutoReturnDirection.y = 0f;
		legAutoReturnDirection = legAutoReturnDirection.normalized;
		legAutoReturnDirection = transform.TransformVector(legAutoReturnDirection).normalized;
		
		StartCoroutine(LegAutoReturn());
	}
	
	IEnumerator LegAutoReturn()
	{
		while (true)
		{
			yield return null;
			// Waits a frame first, then measures how far the legs are from the torso's facing.
			var legsAngle = Vector3.Angle(transform.forward, -legAutoReturnDirection);
			
			var tm = Main.Remap(legsAngle, 0f, 90f, 1f, 5f);
			
			// The stop tolerance in degrees comes from Main.Remap of the turning speed, with an
			// upper bound that itself comes from Main.Remap of the remaining angle.
			if (legsAngle <= Main.Remap(mNode.absoluteTurningSpeed, 0f, mNode.maxTurningSpeed, 1f, tm))
			{
				break;
			}
			
			Quaternion r = 
			Quaternion.LookRotation(-legAutoReturnDirection, transform.up);
				
			// Yaw of the target direction relative to the body, with angles above 180 wrapped
			// negative (270 becomes -90). Setting it as the twist keeps the torso aimed at the
			// same world direction while the legs turn under it.
			r *= Quaternion.Inverse(transform.rotation);
			var e = r.eulerAngles;
			if (e.y > 180f) e.y = -(360f - e.y);
			torsoTwist.x = e.y;
			
			SteerTowardsPoint(transform.position + legAutoReturnDirection, 0f, true);
		}
		_legAutoReturning = false;
		yield return null;
	}
	
	void NextWeaponOrGroup()
	{
		switch (fireMode)
		{
			//Legacy compat, will fire all in group
			default: 	NextWeapon();						break;
			//Cycle all possible groups from an ongoing config, skip groups with no valid weapons
			case FireMode.Group: 
			{
				// Six groups advance one step per try, so 10 tries cover every group. A group
				// counts when a weapon in it has unlimited ammo or some ammo left; if none is
				// found, the group reached by the tenth step is kept.
				int tries = 10;
				bool foundAWeapon = false;

				do
				{
					tries -= 1;
				
					//move from 1 to 6
					switch (weaponGroup)
					{
						case Critical.Group.Group1: weaponGroup = Critical.Group.Group2; break;
						case Critical.Group.Group2: weaponGroup = Critical.Group.Group3; break;
						case Critical.Group.Group3: weaponGroup = Critical.Group.Group4; break;
						case Critical.Group.Group4: weaponGroup = Critical.Group.Group5; break;
						case Critical.Group.Group5: weaponGroup = Critical.Group.Group6; break;
						case Critical.Group.Group6: weaponGroup = Critical.Group.Group1; break;
						// With no group selected, cycling starts at Group1.
						case Critical.Group.None:	weaponGroup = Critical.Group.Group1; break;
					}

					foundAWeapon = false;

					foreach (var w in weapons.Values)
					{
						// Groups are tested with a bitwise and, so one weapon can belong to
						// several groups.
						if ((w.crit.group & weaponGroup) != 0)
						{
							if (w.crit.unlimitedAmmo)
							{
								foundAWeapon = true;
								break;
							}
							else
							{
								if (w.crit.usingAmmo != null)
								if (w.crit.totalAmmo > 0)
								{
									foundAWeapon = true;
									break;
								}
							}
						}
					}
				}
				while (!foundAWeapon && tries > 0);

				break;
			}
		}
	}
	
	
	float InputNeedThrottle()
	{
		// The axis helpers return 0 unless the player controls the mech and no UI is busy.
		if (controlMode == ControlMode.Player && !MainUI.interfaceBusy)
		{
			return (Main.inputAxes.upDown);
		}
		
		return 0f;
	}

	float InputNeedTurn()
	{
		if (controlMode == ControlMode.Player 
		&& !MainUI.interfaceBusy)
		{
			return Main.inputAxes.leftRightP;
		}
		
		return 0f;
	}
	
	bool InputNeedAnyButtonDown()
	{
		// Unlike the other input helpers, this one does not check whether a UI is busy.
		return (
		(controlMode == ControlMode.Player && ((UnityEngine.InputSystem.Controls.ButtonControl)Keyboard.current.anyKey).wasPressedThisFrame)
		);
	}

	bool InputNeedButtonDown(string iName)
	{
		// Pressed-this-frame and held checks go through named actions in world.inputs, gated on
		// player control and no busy UI.
		return (
		(controlMode == ControlMode.Player 
		&& !MainUI.interfaceBusy && world.inputs.actions[iName].WasPressedThisFrame())
		);
	}
	
	bool InputNeedButton(string iName)
	{
		return (
		(controlMode == ControlMode.Player 
		&& !MainUI.interfaceBusy && world.inputs.actions[iName].IsPressed())
		);
	}
}
