/*
 * Moves this object each frame like a ground vehicle or walker. It eases forward and backward
 * speeds toward a clamped target, eases turning speeds from the left and right need flags, and
 * applies gravity while airborne. It then translates along a hidden slope-aligned helper transform
 * and snaps to ground found by a linecast or a short downward raycast. Steep ground builds up a
 * slide nudge. When the owning Mech is the networked local player, changes to throttle and turn
 * flags are sent as packets. Start creates the helper transforms that Update uses.
 */
using UnityEngine;

public class MovementNode : MonoBehaviour
{
	public enum MovementType
	{
		Bipedal = 0,
		Wheeled = 1,
		Tracked = 2,
	}

	public MovementType type;

	/// <summary>
	/// Maximum angle in degrees between a surface normal and world up for that surface to count as
	/// walkable.
	/// </summary>
	private float slopeLimit = 37.5f;

	private bool _constantThrottle = false;
	public bool constantTurning = false;

	public object user = null;
	private Transform slopeNode = null;
	public Transform slopeDir = null;

	public Vector3 slopeNormal = Vector3.up;
	/// <summary>
	/// Most recent walkable value given to realSlopeNormal; it is the plane normal that limits
	/// sliding on steep ground.
	/// </summary>
	private Vector3 _lastWalkableNormal = Vector3.up;

	/// <summary>
	/// The setter acts only on a change: it sends ConstantThrottleOn or ConstantThrottleOff when
	/// userMech is the networked local player, and the field is updated either way.
	/// </summary>
	public bool constantThrottle
	{
		get
		{
			return _constantThrottle;
		}
		set
		{
			if(value!=_constantThrottle)
			{
				if(userMech!=null && userMech.networkedLocalPlayer)
				{
					NetBenchPacket pk = null;
					if(value)
						pk = userMech.Network_TriggerPacket(NetWrapper.DataType.ConstantThrottleOn);
					else
						pk = userMech.Network_TriggerPacket(NetWrapper.DataType.ConstantThrottleOff);
					userMech.netBench.SendReliableFile(pk);
				}
				_constantThrottle = value;
			}
		}
	}

	/// <summary>
	/// Gives user as a Mech, or null when user is null or of another type.
	/// </summary>
	public Mech userMech
	{
		get
		{
			if(user != null)
			{
				if(user is Mech)
					return user as Mech;
				return null;
			}
			else
				return null;
		}
	}

	public float acceleration;
	public float deceleration;

	public float topForwardSpeed;
	public float topBackwardSpeed;

	private bool _leftNeed;
	private bool _rightNeed;

	public bool net_fwdTarget = false;
	public bool net_bwdTarget = false;

	[Space]
	public float maxTurningSpeed;
	public float turningAcceleration;
	public float turningDeceleration;

	[Space]
	public float turningDampenByForwardSpeedRatio;

	[Space]
	public float speedForward;
	public float speedBackward;
	public float speedVertical;

	private float _speedTarget;

	public Vector3 finalTranslate;

	public Vector3 nudgeVectorDown;
	public Vector3 nudgeVectorOut;

	public float turningSpeed_L;
	public float turningSpeed_R;

	public bool airborne;

	private Vector3 collisionBounce;

	/// <summary>
	/// leftNeed drives turningSpeed_R and rightNeed drives turningSpeed_L in Update. A change sends
	/// LeftNeed or LeftUnNeed for a networked local player.
	/// </summary>
	public bool leftNeed
	{
		get
		{
			return _leftNeed;
		}
		set
		{
			if(value!=_leftNeed)
			{
				if(userMech!=null && userMech.networkedLocalPlayer)
				{
					NetBenchPacket pk;
					if(value)
						pk = userMech.Network_TriggerPacket(NetWrapper.DataType.LeftNeed);
					else
						pk = userMech.Network_TriggerPacket(NetWrapper.DataType.LeftUnNeed);
					userMech.netBench.SendReliableFile(pk);
				}
				_leftNeed = value;
			}
		}
	}
	public bool rightNeed
	{
		get
		{
			return _rightNeed;
		}
		set
		{
			if(value!=_rightNeed)
			{
				if(userMech!=null && userMech.networkedLocalPlayer)
				{
					NetBenchPacket pk;
					if(value)
						pk = userMech.Network_TriggerPacket(NetWrapper.DataType.RightNeed);
					else
						pk = userMech.Network_TriggerPacket(NetWrapper.DataType.RightUnNeed);
					userMech.netBench.SendReliableFile(pk);
				}
				_rightNeed = value;
			}
		}
	}
	/// <summary>
	/// Write-only. False clears both turn flags, each sending its own packet if it changed; true
	/// does nothing.
	/// </summary>
	public bool allMovementNeed
	{
		set
		{
			if(value==false)
			{
				leftNeed = false;
				rightNeed = false;
			}
		}
	}

	/// <summary>
	/// On a change, a NetAILocal mech sends the new value as ConstantThrottleSpeed. NetAILocal and
	/// NetAIRemote mechs also mirror its sign into net_fwdNeed and net_bwdNeed, so -5 gives fwd
	/// false and bwd true, and 0 clears both.
	/// </summary>
	public float speedTarget
	{
		get
		{
			return _speedTarget;
		}
		set
		{
			if(value!=_speedTarget)
			{
				if(userMech!=null)
				{
					switch(userMech.controlMode)
					{
						case Mech.ControlMode.NetAILocal:
							NetBenchPacket spPk = userMech.Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, value);
							userMech.netBench.SendReliableFile(spPk);
							break;
					}

					if(userMech.controlMode == Mech.ControlMode.NetAILocal || userMech.controlMode == Mech.ControlMode.NetAIRemote)
					{
						if(value!=0)
						{
							userMech.net_fwdNeed = value > 0;
							userMech.net_bwdNeed = value < 0;
						}
						else
						{
							userMech.net_fwdNeed = false;
							userMech.net_bwdNeed = false;
						}
					}
				}
				_speedTarget = value;
			}
		}
	}

	private Vector3 _realSlopeNormal = Vector3.up;
	public Vector3 realSlopeNormal
	{
		get
		{
			return _realSlopeNormal;
		}
		set
		{
			if(value != _realSlopeNormal)
			{
				// When leaving steep ground for walkable ground, the nudge vectors are projected
				// onto the new surface plane and keep their length, so they stop pointing into or
				// out of it.
				bool walkable = Vector3.Angle(Vector3.up, value) <= slopeLimit;
				if(Vector3.Angle(Vector3.up, _realSlopeNormal) > slopeLimit)
				{
					if(walkable)
					{
						nudgeVectorOut = Vector3.ProjectOnPlane(nudgeVectorOut, value).normalized * nudgeVectorOut.magnitude;
						nudgeVectorDown = Vector3.ProjectOnPlane(nudgeVectorDown, value).normalized * nudgeVectorDown.magnitude;
					}
				}
				if(walkable)
					_lastWalkableNormal = value;
			}
			_realSlopeNormal = value;
		}
	}

	public float absoluteSpeed
	{
		get
		{
			return Mathf.Max(Mathf.Abs(speedForward), Mathf.Abs(speedBackward));
		}
	}

	public float speed
	{
	    get
		{
			return Mathf.Abs(speedForward) - Mathf.Abs(speedBackward);
		}
	}

	/// <summary>
	/// Example: topForwardSpeed 20 and speedForward 10 with no backward speed gives 0.5.
	/// </summary>
	public float speedNormalized
	{
		get
		{
			return (Mathf.Abs(speedForward) / topForwardSpeed) - (Mathf.Abs(speedBackward) / topBackwardSpeed);
		}
	}

	public float absoluteSpeedNormalized
	{
		get
		{
			// Divides by topForwardSpeed even when the larger speed is backward.
			return Mathf.Max(Mathf.Abs(speedForward), Mathf.Abs(speedBackward)) / topForwardSpeed;
		}
	}

	public float absoluteTurningSpeed
	{
		get
		{
			return Mathf.Max(Mathf.Abs(turningSpeed_R), Mathf.Abs(turningSpeed_L));
		}
	}

	public float absoluteTurningSpeedNormalized
	{
		get
		{
			return Mathf.Max(Mathf.Abs(turningSpeed_R), Mathf.Abs(turningSpeed_L)) / maxTurningSpeed;
		}
	}

	/// <summary>
	/// Heading built up by turning, as slopeDir's yaw relative to slopeNode; 0 before Start has
	/// run.
	/// </summary>
	public float nodeDirection
  {
    get
		{
      if(slopeDir!=null)
        return slopeDir.localEulerAngles.y;
			return 0;
		}
	}

	private float _turningSpeedStick = 1;
	/// <summary>
	/// Multiplier folded into turnDmp in Update, scaling both the turn target and the turn rate.
	/// </summary>
	public float turningSpeedStick
	{
		get
		{
			return _turningSpeedStick;
		}
		set
		{
			if(value!=_turningSpeedStick)
				_turningSpeedStick = value;
		}
	}

	/// <summary>
	/// slopeNode is a root object at the origin whose up follows slopeNormal. Its child slopeDir
	/// collects yaw, so slopeDir's forward runs along the slope in the current heading.
	/// </summary>
	void Start()
	{
		slopeNode = new GameObject("SlopeNode").transform;
		slopeNode.localRotation = Quaternion.identity;
		slopeNode.localPosition = Vector3.zero;
		slopeNode.localScale = Vector3.one;

		slopeDir = new GameObject("SlopeDir").transform;
		slopeDir.SetParent(slopeNode);
		slopeDir.localRotation = Quaternion.identity;
		slopeDir.localPosition = Vector3.zero;
		slopeDir.localScale = Vector3.one;
	}
	void OnDestroy()
	{
		// Destroying slopeNode also takes its child slopeDir with it.
		if(slopeNode!=null)
			Destroy(slopeNode.gameObject);
	}
	void Update()
	{
		float dmp = Time.deltaTime * Main.throttleAcc;

		// Goes through the property, so a clamp that changes the value can send a packet.
		speedTarget = Mathf.Clamp(speedTarget, topBackwardSpeed, topForwardSpeed);

		// The positive part of the target drives speedForward and the negative part drives
		// speedBackward. For a target of -8: spUp is 0 and speedForward eases to 0 at the
		// acceleration rate, while spDn is -8 and speedBackward eases toward it at the
		// deceleration rate.
		float spUp = Mathf.Clamp(speedTarget, 0, float.PositiveInfinity);
		speedForward = Mathf.MoveTowards(speedForward, spUp, acceleration * dmp);
		// With constant throttle, a second step while above the target lets slowing down use
		// acceleration plus deceleration in one frame.
		if(constantThrottle)
		{
			if(speedForward > spUp)
				speedForward = Mathf.MoveTowards(speedForward, spUp, deceleration * dmp);
		}

		float spDn = Mathf.Clamp(speedTarget, float.NegativeInfinity, 0);
		speedBackward = Mathf.MoveTowards(speedBackward, spDn, deceleration * dmp);
		if(constantThrottle)
		{
			if(speedBackward < spDn)
				speedBackward = Mathf.MoveTowards(speedBackward, spDn, acceleration * dmp);
		}

		// Mathf.Lerp clamps its factor to 0..1. Example: a ratio of 0.5 at half top speed gives
		// 0.75, which is then multiplied by turningSpeedStick.
		float turnDmp = Mathf.Lerp(1, turningDampenByForwardSpeedRatio, absoluteSpeed / topForwardSpeed) * turningSpeedStick;

		if(rightNeed)
			turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, maxTurningSpeed * turnDmp, turningAcceleration * turnDmp * Time.deltaTime);
		else
			turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, 0, turningDeceleration * turnDmp * Time.deltaTime);

		if(leftNeed )
			turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, maxTurningSpeed * turnDmp, turningAcceleration * turnDmp * Time.deltaTime);
		else
			turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, 0, turningDeceleration * turnDmp * Time.deltaTime);

		// Gravity builds up only while airborne; on the ground vertical speed is reset each frame.
		if(airborne)
			speedVertical += Physics.gravity.y * Time.deltaTime;
		else
			speedVertical = 0;

		// slopeDir gets the same yaw that the body gets further down, so both headings stay
		// matched.
		slopeNode.up = slopeNormal;
			slopeDir.Rotate(0, (turningSpeed_L - turningSpeed_R) * Time.deltaTime, 0, Space.Self);

		// slopeNode sits at the origin with unit scale, so TransformPoint gives the rotated step,
		// which is a world-space displacement along the slope.
		finalTranslate = slopeDir.TransformPoint((Vector3.forward) * (speedForward + speedBackward) * Time.deltaTime);
		finalTranslate.y += speedVertical * Time.deltaTime;

		// The position before the move is the start of the linecast that catches passing through
		// geometry.
		Vector3 oldPosition = transform.position;
		transform.Translate(finalTranslate + collisionBounce, Space.World);
		
		Debug.DrawRay(transform.position, nudgeVectorDown);
		transform.Translate(nudgeVectorDown * Time.deltaTime, Space.World);

		RaycastHit hit;
		// Only an airborne pass through geometry counts as a landing. The position is set to the
		// hit point plus the remaining motion projected onto the hit surface, and slopeNormal is
		// taken only from a walkable normal.
		if(Physics.Linecast(oldPosition, transform.position, out hit, Main.layer_noWalknoDamage))
		{
			if(airborne)
			{
				airborne = false;
				transform.position = hit.point + Vector3.ProjectOnPlane(transform.position - hit.point, hit.normal);
				if(Vector3.Angle(Vector3.up, hit.normal) <= slopeLimit)
					slopeNormal = hit.normal;
				realSlopeNormal = slopeNormal;
			}
		}
		else
		{
			// Probes from one unit above down to 0.25 below the position; nothing found means
			// airborne.
			if(Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 1.25f, Main.layer_noWalknoDamage))
			{
				bool hitWallFromBelow = false;
				#region check against hitting a wall from below
				// A hit below the local origin whose normal differs from slopeNormal by more than
				// 20 degrees counts as a wall met from below and is treated as airborne.
				Vector3 localRelative = transform.InverseTransformPoint(hit.point);
				if(localRelative.y < 0)
				{
					if(Vector3.Angle(slopeNormal, hit.normal) > 20.0f)
					{
						hitWallFromBelow = true;
					}
				}
				#endregion

				if(!hitWallFromBelow)
				{
					if(Vector3.Angle(Vector3.up, hit.normal) <= slopeLimit)
					{
						transform.position = hit.point;
						slopeNormal = hit.normal;
						this.realSlopeNormal = hit.normal;
					}
					else
					{
						if(transform.position.y < hit.point.y)
						{
							// The current _realSlopeNormal is swapped for the hit normal so
							// ComputeSlideVector slides down the steep face. The slide ray from
							// the hit point is stopped at the plane through the current position
							// with the last walkable normal. The old value is then restored, so
							// the property setter sees the proper previous normal.
							Vector3 last_lastWalkableNormal = _realSlopeNormal;
							_realSlopeNormal = hit.normal;
							Vector3 slideVector = ComputeSlideVector();
							Ray raySlide = new Ray(hit.point, slideVector);
							Plane plane = new Plane(_lastWalkableNormal, transform.position);
							
							float enter;
							if(plane.Raycast(raySlide, out enter))
							{
								Vector3 slideLimit = raySlide.GetPoint(enter);
								transform.position = slideLimit;
								Debug.DrawRay(slideLimit, Vector3.up, Color.red);
							}
							else
								transform.position = hit.point; //this shouldn't happen
							_realSlopeNormal = last_lastWalkableNormal;
							this.realSlopeNormal = hit.normal;
						}
						else
						{
							this.realSlopeNormal = hit.normal;
						}
					}

					if(airborne)
					{
						if(userMech != null)
						{
							// A landing faster than 30 units per second downward knocks a local
							// mech that is in motion to the ground, forward or backward by the
							// sign of its net speed.
							if(speedVertical < -30)
							{
								if(!userMech.remoteAIorOnlinePlayer && userMech.state == Mech.State.Motion)
								{
									if(speedForward + speedBackward >= 0)
										userMech.myAnimator.state = CustomAnimator.State.FallenForward;
									else
										userMech.myAnimator.state = CustomAnimator.State.FallenBackward;
								}
							}
							else
							{
								// A softer landing adds a downward torso nudge, from length 1 when
								// still to 0.75 at top speed, and caps the total at length 1.
								userMech.torsoNudge += Vector3.Lerp(Vector3.down, Vector3.down * 0.75f, absoluteSpeedNormalized);
								userMech.torsoNudge = Vector3.ClampMagnitude(userMech.torsoNudge, 1.0f);
								// speedVertical is clamped to -30..-20 and passed to Main.Remap
								// with ranges -20..-30 and 7..15. The pitch kick is applied only
								// when the current recoil pitch is below it.
								float kick = Main.Remap(Mathf.Clamp(speedVertical, -30, -20), -20, -30, 7, 15);
								Vector3 kickEuler = userMech.torsoRecoil.eulerAngles;
								if(Mathf.Abs(kickEuler.x) < kick)
								{
									kickEuler.x -= kick;
									userMech.torsoRecoil = Quaternion.Euler(kickEuler);
								}
								userMech.Sound_Landing();
							}
						}

					}

					airborne = false;
				}
				else
				{
					airborne = true;
				}
			}
			else
				airborne = true;
		}

		// On steep ground the nudges grow by 60 times deltaTime per second, about one unit per
		// frame at 60 fps: down along the slide direction and out along half the normal. Otherwise
		// both decay toward zero at the same rate.
		if(Vector3.Angle(realSlopeNormal, Vector3.up) > slopeLimit)
		{
			float dmpVar = Time.deltaTime * 60;
			nudgeVectorDown += ComputeSlideVector() * dmpVar;
			nudgeVectorOut += (realSlopeNormal / 2) * dmpVar;
		}
		else
		{
			float dmpVar = Time.deltaTime * 60;
			nudgeVectorDown = Vector3.MoveTowards(nudgeVectorDown, Vector3.zero, dmpVar);
			nudgeVectorOut = Vector3.MoveTowards(nudgeVectorOut, Vector3.zero, dmpVar);
		}

			transform.Rotate(0, (turningSpeed_L - turningSpeed_R) * Time.deltaTime, 0, Space.Self);

		collisionBounce = Vector3.MoveTowards(collisionBounce, Vector3.zero, Time.deltaTime);

		// Remote AI or online players without constant throttle get their target rebuilt from
		// net_fwdTarget and net_bwdTarget. For online players it becomes the sum, so a forward
		// flag alone gives topForwardSpeed.
		if(userMech!=null && userMech.remoteAIorOnlinePlayer && !constantThrottle)
		{
			float nfTarget = 0;
			float nbTarget = 0;
			if(net_fwdTarget)
			{
				nfTarget = topForwardSpeed;
				constantThrottle = false;
			}
			else if(!constantThrottle)
				speedTarget = 0;
			if(net_bwdTarget)
			{
				nbTarget = topBackwardSpeed;
				constantThrottle = false;
			}
			else if(!constantThrottle)
			{
				if(userMech.onlinePlayer)
					speedTarget = 0;
			}
			if(userMech.onlinePlayer)
				speedTarget = (nfTarget + nbTarget);
		}
	}

	/// <summary>
	/// LookRotation toward the normal with a down hint gives an up axis equal to down projected off
	/// the normal. That is the unit downhill direction along the surface. slopeNode's rotation is
	/// borrowed for this and then restored.
	/// </summary>
	private Vector3 ComputeSlideVector()
	{
		Quaternion oldr = slopeNode.rotation;
		Quaternion lookr = Quaternion.LookRotation(realSlopeNormal , Vector3.down);
		slopeNode.rotation = lookr;
		Vector3 retSlide = slopeNode.up;
		slopeNode.rotation = oldr;
		return retSlide;
	}

	/// <summary>
	/// Sets only the position; speeds, airborne state and nudges are kept.
	/// </summary>
	public void TeleportToPosition(Vector3 newPosition)
	{
		transform.position = newPosition;
	}

	void OnCollisionEnter(Collision collision)
	{
		if(userMech!=null)
		{
			ZAnimDefInstance pAnimVictim = null;
			#region DANGER: projectile hit detection
			// For a local or player mech only the first contact is passed to the projectile
			// collision check.
			if(userMech.isLocalOrPlayer)
				foreach(ContactPoint ctc in collision.contacts)
				{
					Weapon.ProjectileDef.Collide(ctc.otherCollider.gameObject, 100, AnimDef.AnimActivation.WeaponOrCollideHit, out pAnimVictim);
					break;
				}
			if(pAnimVictim == null)
			#endregion
			{
				// If no hit animation came back, a collision above forward speed 60 stops the
				// mech, and a local mech in motion falls backward.
				if(speedForward>60)
				{
					speedForward = 0;
					speedBackward = 0;
					if(userMech.state == Mech.State.Motion && userMech.isLocalOrPlayer)
						userMech.myAnimator.state = CustomAnimator.State.FallenBackward;
				}
			}
		}
	}
}
