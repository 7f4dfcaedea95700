/*
 * Runs a mech's AI each frame, picks and cycles its targets, decides radar visibility, steers its
 * movement and updates its heat. AI() hands AI-controlled mechs to AutoPilot, which restores
 * power, looks for a target, twists the torso, chooses how to move and drifts the aim point.
 * Movement passes through EngageTowardsTaskMech, FollowPath and DriveTowardsPoint, which set
 * mNode's turn flags and speedTarget. The path and aim fields carry state from one frame to the
 * next. HeatUpdate changes heat by ambient temperature, movement and heatsinks, and skips one
 * frame after skipCoolingThisCycle is set.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Cycles ammo on the current weapon in Single or Linked mode, or on every weapon of the active
    /// group in Group mode. A weapon switches only if it has an ammoDef and its recharge is exactly
    /// 1. Its recharge then drops to 0, so a switch costs a full reload. Returns true if at least
    /// one weapon switched.
    /// </summary>
    public bool NextAmmo()
    {
        bool shifted = false;
        switch (fireMode)
        {
            case Mech.FireMode.Single:
            case Mech.FireMode.Linked:
                {
                    if (currentWeapon != null && currentWeapon.ammoDef != null && currentWeapon.recharge == 1f)
                    {
                        currentWeapon.crit.NextAmmo();
                        currentWeapon.recharge = 0f;
                        shifted = true;
                        break;
                    }
                }
                break;
            case Mech.FireMode.Group:
                {
                    Dictionary<int, Weapon>.ValueCollection col = weapons.Values;
                    foreach (Weapon w in col)
                    {
                        // Group membership is a bitmask test: a weapon with group 0b0101 matches
                        // weaponGroup 0b0100, because they share a bit.
                        if ((w.crit.group & weaponGroup) != 0)
                        {
                            if (w.ammoDef != null && w.recharge == 1f)
                            {
                                w.crit.NextAmmo();
                                w.recharge = 0f;
                                shifted = true;
                            }
                        }
                    }
                }
                break;
        }
        return shifted;
    }
    /// <summary>
    /// Null for any mech not under player control, so reticleZoomed is false for AI mechs.
    /// </summary>
    public ReticleZoom retZoom { get { if (controlMode == ControlMode.Player) return ui.retZoom; else return null; } }
	public bool reticleZoomed { get { if (retZoom != null && retZoom.mode == ReticleZoom.Mode.Open) return true; else return false; } }
	public float maxInstability
    {
        get
        {
            // u is the tonnage remapped from 30–80 onto 0–1 and clamped, so a 30-ton mech gets
            // gyroMult and an 80-ton mech gets 1.5 × gyroMult. With the base multiplier of 3, that
            // is 3 and 4.5.
            float u = Mathf.Clamp01(Main.Remap(tonnage, 30, 80, 0, 1f));
            float gyroMult = 3f;

            if (variant.gyro != null)
            {

                // A non-functional gyro makes the result 0 at every tonnage.
                if (!variant.gyro.functional)
                    gyroMult = 0f;
                else
                {
                    // customInt1 == 3 raises the multiplier by 15%, from 3 to 3.45.
                    if (variant.gyro.customInt1 == 3)
                        gyroMult += gyroMult * 0.15f;
                }
            }

            return Mathf.Lerp(gyroMult, gyroMult * 1.5f, u);
        }
    }
	/// <summary>
	/// Within 1000 units, a living target is visible if it is powered or we have an active probe. A
	/// powered-down target without a probe shows only inside 120 units. Beyond 1000 units,
	/// visibility comes only from the C3 network, and that branch does not check whether the target
	/// is destroyed.
	/// </summary>
	public bool CanSeeInRadar(Mech b)
	{
		if (Vector3.Distance(torso.position, b.torso.position) < 1000f) //If he's within vision range
		{
			if (b.power || (!b.power && activeProbe))
			{
				if (b.state != State.Destroyed)
					return true;
			}
			else if (b.state != State.Destroyed && Vector3.Distance(torso.position, b.torso.position) < 120f)
			{return true;
			}
		}
		else
		{
            // As a C3 master, the target counts as seen if it is in the enemies list of any other
            // allied slave or allied master.
            if (c3Master)
            {
                foreach (Mech m in variant.c3MasterComs.alliedSlaves)
                {
                    if(m != this && m.c3Slave)
                    {
                        foreach (Mech m2 in m.variant.c3SlaveComs.enemies)
                        {
                            if (b == m2)
                                return true;
                        }
                    }
                }
                foreach (Mech m in variant.c3MasterComs.alliedMasters)
                {
                    if (m != this && m.c3Master)
                    {
                        foreach (Mech m2 in m.variant.c3MasterComs.enemies)
                        {
                            if (b == m2)
                                return true;
                        }
                    }
                }
            }
            // As a C3 slave, the target counts as seen if it is in the enemies list of an allied
            // master or of another slave of that master.
            if (c3Slave)
            {
                foreach (Mech m in variant.c3SlaveComs.alliedMasters)
                {
                    if (m != this && m.c3Master)
                    {
                        foreach (Mech m2 in m.variant.c3MasterComs.enemies)
                        {
                            if (b == m2)
                                return true;
                        }
                        foreach (Mech m2 in m.variant.c3MasterComs.alliedSlaves)
                        {
                            if (m2 != this && m2.c3Slave)
                            {
                                foreach (Mech m3 in m2.variant.c3SlaveComs.enemies)
                                {
                                    if (b == m3)
                                        return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
	}

	/// <summary>
	/// Needs working sensors. It first drops a target that is no longer an enemy or has been
	/// destroyed. With no target, it takes the first living, powered enemy in targetedBy, and
	/// otherwise the nearest enemy. With a target, it may switch as described below.
	/// </summary>
	public void EnemyMechTargetCycle()
	{
		
		if (sensors)
		{
			if (targetMech != null && !iff.IsEnemy(targetMech.iff))
				target = null;
			if (targetMech != null && targetMech.state == State.Destroyed)
				target = null;

			if (targetMech == null)
			{
                foreach (Mech m in targetedBy)
                {
                    if (m.iff.IsEnemy(iff))
                        if (m.state != State.Destroyed)
                            if (m.power)
                                if (m != this)
                                {
                                    target = m;
                                    break;
                                }
                }
                if (target == null)
                    target = GetNearestEnemyMech();
			}
			else
			{
                Mech o = targetMech;
                
				switch (controlMode)
				{
					// AI mechs whose target is not aiming at them switch to the first living,
					// powered enemy that is aiming at them.
					case ControlMode.AI:
					case ControlMode.NetAILocal:
						if (targetMech.targetMech != this)
						{
							foreach (Mech m in Main.reader.mechs)
								if (m != this)
									if (iff.IsEnemy(m.iff))
										if (m.state != State.Destroyed)
											if (m.power)
												if (m.targetMech == this)
												{
													target = m;
													break;
												}
						}
						break;
				}
                
                // The cycle runs only if the AI branch kept the same target, so in player modes it
                // runs on every call with a target.
                if (o == targetMech)
                {
                    // Collects every enemy within 1000 units that is powered, or that is
                    // probe-visible while unpowered.
                    LinkedList<Mech> mechs = new LinkedList<Mech>();
                    foreach (Mech m in Main.reader.mechs)
                        if (m != this)
                            if (iff.IsEnemy(m.iff))
                                if (m.power || (!m.power && activeProbe))
                                    if (Vector3.Distance(m.mNode.transform.position, mNode.transform.position) < 1000f)
                                        mechs.AddLast(m);

                    // If the current target is not in the list, Find returns null, the loop is
                    // skipped and the target stays. Otherwise the loop advances and wraps around.
                    // With list [A,B,C] and current B, C is chosen; with current C, it wraps to A.
                    // If the target is the only entry, the loop comes back to it and stops.
                    LinkedListNode<Mech> node = mechs.Find(targetMech);
                    while (node != null)
                    {
                        if (node == node.List.Last)
                            node = node.List.First;
                        else
                            node = node.Next;
                        if (node.Value == o)
                            break;
                        if (node.Value.iff.IsEnemy(iff) && (node.Value.power || (!node.Value.power && activeProbe)))
                            break;
                    }
                    if(node != null)
                        target = node.Value;
                }
                
			}

		}
	}
	/// <summary>
	/// Returns null without sensors or before _began. The first visible mech sets maxDist whatever
	/// its distance, so the radius limit comes from CanSeeInRadar, and C3-linked mechs beyond 1000
	/// units can win. Later mechs replace it only if they are strictly closer.
	/// </summary>
	public Mech GetNearestEnemyMech()
	{
		if (sensors)
		{
			if (_began)
			{
				float maxDist = 1000f;
				Mech closestMech = null;
				foreach (Mech m in Main.reader.mechs)
				{
					if (m.iff.IsEnemy(iff))
						if (m.state != State.Destroyed)
							if(m != this)
								if (m.power || (!m.power && activeProbe))
								{
									float d = Vector3.Distance(m.mNode.transform.position, mNode.transform.position);
									if (CanSeeInRadar(m))
										if (closestMech == null)
										{
											closestMech = m;
											maxDist = d;
										}
										else
										{
											if (d < maxDist)
											{
												closestMech = m;
												maxDist = d;
											}
										}
								}
				}
				return closestMech;
			}
			return null;
		}
		return null;
	}


	AStar.Path path;
	/// <summary>
	/// aimInaccuracy is the current offset added to the target position. aimInaccuracyMax is the
	/// random goal offset it moves toward. aimInaccuracyTimer counts the seconds until a new goal
	/// is picked.
	/// </summary>
	Vector3 aimInaccuracy;
	Vector3 aimInaccuracyMax;
	float aimInaccuracyTimer;
	/// <summary>
	/// Current drift of the AI's aim point towards its target
	/// </summary>
	Vector3 aimVelocity;

	/// <summary>
	/// Steers toward the last node of currentPath with a 7.5-degree dead zone and checkDistance as
	/// its approach range. When the path is empty it is cleared, so GetPathToSubject builds a fresh
	/// one next time.
	/// </summary>
	public void FollowPath()
	{
		if (path != null)
		{
			mNode.allMovementNeed = false;
			path.Update();

			if (path.currentPath.Count > 0)
			{
				AStar.Node n = path.currentPath.Last.Value;
				// Projects the node onto the mech's local horizontal plane, so height differences
				// do not affect steering.
				Vector3 p = mNode.transform.InverseTransformPoint(n.position);
				p.y = 0;
				p = mNode.transform.TransformPoint(p);
				DriveTowardsPoint(p, 7.5f, 0f, path.checkDistance);
			}
			else
			{
				path = null;
			}
		}
	}
	/// <summary>
	/// Clears a destroyed target, and clears task.target too when the task was aimed at that mech.
	/// </summary>
	private void TargetIdleSearch()
    {
	    if (target == null)
        {
            EnemyMechTargetCycle();
        }
	    else
        {
            if (targetMech != null && targetMech.state == State.Destroyed)
            {
                if (task.mTarget == targetMech)
                    task.target = null;
                target = null;
            }
        }
    }
    public void AI()
    {
        switch (controlMode)
        {
            case ControlMode.AI:
            case ControlMode.NetAILocal:
                AutoPilot();
                break;
        }
    }
    
	 /// <summary>
	 /// The order matters: power and get-up, then target search, torso twist, movement and aim. The
	 /// reset checks at the end run last, so they override any speedTarget set earlier in the
	 /// frame.
	 /// </summary>
	 void AutoPilot()
	{
		if (state != State.Destroyed)
		{
            if (!power)
            {
                // A powered-down mech powers back on once heat falls below 30.
                if (heat < 30)
                    power = true;
            }
			if (power)
			{
				if (state == State.Fallen && myAnimator.customTimer >= 1)
					state = State.GetUp;
                switch (task.taskType)
				{
					case Task.TaskType.EngageAtWill:
					case Task.TaskType.Escort:
					case Task.TaskType.FullEngage:
                        TargetIdleSearch();
                        switch (task.taskType)
                        {
                            case Task.TaskType.EngageAtWill:
                            case Task.TaskType.FullEngage:
                                if (target != null)
                                {
                                    if (target != task.target)
                                        task.target = target;
                                }
                                // EngageAtWill becomes FullEngage after its first target search.
                                if (task.taskType == Task.TaskType.EngageAtWill)
                                    task.taskType = Task.TaskType.FullEngage;
                                break;
                        }
						break;
				}



                switch (task.taskType)
                {
                    case Task.TaskType.EngageAtWill:
                    case Task.TaskType.Escort:
                    case Task.TaskType.FullEngage:
                        if (targetMech != null) {
                            Quaternion prevRot = torso.rotation;
                            // The torso faces -forward here and in the aim code below. signediffX
                            // is the horizontal angle to the target. signediffY is the elevation,
                            // measured between the flattened and the actual local direction.
                            float signediffX = Main.SignedVectorAngle(-torso.parent.forward, (targetMech.torso.position - torso.parent.position).normalized, torso.parent.up);
                            Vector3 abandenemy = torso.parent.InverseTransformPoint(targetMech.torso.position);
                            Vector3 lookenemy = torso.parent.InverseTransformPoint(targetMech.torso.position); lookenemy.y = 0;
                            float signediffY = Main.SignedVectorAngle(lookenemy, abandenemy, Vector3.right);

                            float speed = 240;
                            // Twist moves at up to 240 degrees per second. Restoring prevRot
                            // afterwards leaves only torsoTwist changed by this block.
                            torsoTwist.x = Mathf.MoveTowards(torsoTwist.x, -signediffX, Time.deltaTime * speed);
                            torsoTwist.y = Mathf.MoveTowards(torsoTwist.y, -signediffY, Time.deltaTime * speed);
                            torso.rotation = prevRot;
                        }
                        break;
                }
				switch(task.taskType)
				{
					case Task.TaskType.Escort:
						EngageTowardsTaskMech();
						break;
					case Task.TaskType.EngageAtWill:
					case Task.TaskType.FullEngage:
						// Beyond 90 units it closes in. Closer, with line of sight, it drives to a
						// point 10 units from the target along a random mix of the target's right
						// and forward, chosen again every frame. Without sight, it closes in.
						if (task.mTarget != null)
							if (Vector3.Distance(task.mBody.position, torso.position) > 90)
								EngageTowardsTaskMech();
							else
							{
                                if (CanSeePoint(targetMainBodyCenter))
                                    DriveTowardsPoint(task.mBody.position - Vector3.Slerp(task.mTarget.mNode.transform.right, task.mTarget.mNode.transform.forward, Random.Range(0f, 1f)) * 10f, 0, 0, 20);
                                else
                                    EngageTowardsTaskMech();
							}
						break;
				}

				

                // Every 0.5–1.5 s it picks a new random goal offset up to 2 units long. The actual
                // offset slides toward it at 10 units per second.
                aimInaccuracyTimer = Mathf.MoveTowards(aimInaccuracyTimer, 0, Time.deltaTime);
                if(aimInaccuracyTimer == 0)
                {
                    aimInaccuracyMax = Random.insideUnitSphere * 2;
                    aimInaccuracyTimer = Random.Range(.5f, 1.5f);
                }
                aimInaccuracy = Vector3.MoveTowards(aimInaccuracy, aimInaccuracyMax, Time.deltaTime * 10);

                if (targetMainBody != null)
				{
					Vector3 tPos = targetMainBody.position + aimInaccuracy; //Add inaccuracy here
					// Forces the aim point at least 1 unit in front of the torso along local -z.
					// Local z=+5, behind the torso, becomes -1, while z=-20 stays unchanged.
					tPos = torso.InverseTransformPoint(tPos);
					tPos.z *= -1;
					tPos.z = Mathf.Max(1, tPos.z);
					tPos.z *= -1;
					tPos = torso.TransformPoint(tPos);

					float dist = Vector3.Distance(aimPoint.position, tPos);

					// Turn rate is 720 degrees per second at 30 units and 180 at 240 units. Move
					// speed scales from 30 at distance 0 to 480 at 120, so far-off aim points are
					// reached quickly.
					float slerpSpeed = Main.Remap(dist, 30f, 240f, 720, 180);
                    aimVelocity = Vector3.RotateTowards(aimVelocity, (tPos - aimPoint.position).normalized, Mathf.Deg2Rad * slerpSpeed * Time.deltaTime, 1f * Time.deltaTime);
                    aimPoint.position += (aimVelocity) * (Time.deltaTime * Main.Remap(dist, 0, 120, 30, 480));
				}
				else
				{
					// With no target, the aim point returns to 30 units in front of the torso and
					// aimVelocity decays to zero.
					aimPoint.position = Vector3.MoveTowards(aimPoint.position, torso.position + (-((torso.forward)) * 30), Time.deltaTime * 60);
                    aimVelocity = Vector3.MoveTowards(aimVelocity, Vector3.zero, 60 * Time.deltaTime);
                }
            }


			// Movement stops unless the mech is in Motion state with a target mech and a task
			// target.
			if (state != State.Motion)
			{
				ResetAllMovementNeed();
			}
			else
			{
				if (targetMech == null)
				{
					ResetAllMovementNeed();
				}
			}
			if(task.target == null)
			{
				ResetAllMovementNeed();
				return;
			}
		}
		else
		{
			ResetAllMovementNeed();
		}
	}

	/// <summary>
	/// Also clears the path, so the next engagement plans a new route.
	/// </summary>
	public void ResetAllMovementNeed()
	{
		mNode.allMovementNeed = false;
		path = null;
		mNode.speedTarget = 0;
	}

	public bool CanSeePoint(Vector3 point)
	{
		bool see = true;
		RaycastHit hit;
		// Layer 2 is Unity's Ignore Raycast layer. Layers 9 and 11 are excluded as well.
		int layerMask = ~((1 << 11) + (1 << 9) + (1 << 2));
		float maxDist = Vector3.Distance(torso.position, point);
		// The ray stops 10 units short, so any hit in the last 10 units before the point does not
		// block sight.
		if (Physics.Raycast(torso.position, point - torso.position, out hit, maxDist - 10, layerMask))
		{
			see = false;
		}
		return see;
	}
	/// <summary>
	/// Returns the signed angle from mNode's forward to the point around its up axis. Outside
	/// ±faceAngle it sets rightNeed for negative angles or leftNeed for positive ones; inside that
	/// range it sets neither. Passing apply=false only measures.
	/// </summary>
	public float SteerTowardsPoint(Vector3 point, float faceAngle, bool apply = true)
	{
		float signedDiff = Main.SignedVectorAngle(mNode.transform.forward, (point - mNode.transform.position).normalized, mNode.transform.up);
		if (apply)
		{
			mNode.rightNeed = (signedDiff < -faceAngle) ? true : false;
			mNode.leftNeed = (signedDiff > faceAngle) ? true : false;
		}
		return signedDiff;
	}
	public float SteerTowardsPoint(Vector3 point, float faceAngle, float away, bool apply = true)
	{
		float signedDiff = Main.SignedVectorAngle(mNode.transform.forward, (point - mNode.transform.position).normalized, mNode.transform.up);
		// away offsets the angle before the dead-zone test, so the mech steers to hold that angle
		// off the point.
		signedDiff += away;
		if (apply)
		{
			mNode.rightNeed = (signedDiff < -faceAngle) ? true : false;
			mNode.leftNeed = (signedDiff > faceAngle) ? true : false;
		}
		return signedDiff;
	}
	/// <summary>
	/// Does nothing while a path exists. If no AI net is found, path stays null and
	/// EngageTowardsTaskMech falls back to direct driving.
	/// </summary>
	public void GetPathToSubject(GameObject sbj)
	{
		if (path == null)
		{
			AStar.Net n = AStar.ClosestToPoint(Main.reader.world.aiNets, torso.position, false);
			if (n != null)
			{
				path = new AStar.Path(mNode.gameObject, 20f);
				path.BuildPath(mNode.transform.position, sbj.transform.position, n);
			}
		}
	}
	public void EngageTowardsTaskMech()
	{
		if (task.mTarget != null)
		{
			float dist = Vector3.Distance(torso.position, task.mBody.position);
			bool pathNeeded = true;

			bool driveDirect = false;
			RaycastHit hit;
			int layerMask = ~((1 << 9) + (1 << 2));
			// Any hit on the ray to the task mech's body, ignoring layers 9 and 2, means a planned
			// path is needed.
			pathNeeded = Physics.Raycast(torso.position, task.mBody.position - torso.position, out hit, dist, layerMask);
			if (pathNeeded)
			{
				GetPathToSubject(task.mTarget.mNode.gameObject);
				if (path != null)
					FollowPath();
				else
					driveDirect = true;
			}
            else
            {
                path = null;
                driveDirect = true;
            }

			if (driveDirect)
			{
				// faceAngle is 80 at 20 units or less, for loose steering up close. At 40 units or
				// more it narrows to 5.
				float x = Mathf.Clamp01(Main.Remap(dist, 20, 40, 0, 1));
				float maxFA = 80;

				maxFA = Mathf.Lerp(80, 5, x);
				DriveTowardsPoint(task.mTarget.mNode.transform.position, maxFA, 20, 20);
			}
		}
	}
	public void DriveTowardsPoint_Old(Vector3 point, float faceAngle, float approachMargin = 0, float maxDist = 20)
	{
		float spNow = mNode.speedTarget;
		// Same as DriveTowardsPoint, except the chosen speed is applied without the bias scaling.
		float steerAngle = SteerTowardsPoint(point, faceAngle, false);
		float approach =  Mathf.Clamp(Vector3.Distance(point, mNode.transform.position), approachMargin, float.PositiveInfinity);
		float driveFactor = Mathf.Clamp(Main.Remap(Mathf.Abs(steerAngle), 0f, 24.5f, 1f, 0f), -1f, 1f) * Mathf.Clamp01(Main.Remap(approach, approachMargin, maxDist, 0, 1));
		SteerTowardsPoint(point, faceAngle);
		if (driveFactor >= 0.5f)
			spNow = mNode.topForwardSpeed;
		if (driveFactor <= -0.5f)
		{
			if (mNode.speedForward > mNode.speedBackward)
				spNow = -mNode.topBackwardSpeed;
		}
		mNode.speedTarget = spNow;
	}

	/// <summary>
	/// bias is 1 when facing the point, 0 at 24.5 degrees off and clamped to -1..1. Distance is
	/// clamped up to approachMargin, so the proximity factor is 0 at the margin and 1 at maxDist. A
	/// factor of 0.5 or more gives top forward speed. A factor of -0.5 or less gives reverse, and
	/// only when speedForward exceeds speedBackward. Otherwise the previous speedTarget is kept.
	/// </summary>
	public void DriveTowardsPoint(Vector3 point, float faceAngle, float approachMargin = 0, float maxDist = 20)
	{
		float spNow = mNode.speedTarget;
		float steerAngle = SteerTowardsPoint(point, faceAngle, false);
		float approach = Mathf.Clamp(Vector3.Distance(point, mNode.transform.position), approachMargin, float.PositiveInfinity);
		float bias = Mathf.Clamp(Main.Remap(Mathf.Abs(steerAngle), 0f, 24.5f, 1f, 0f), -1f, 1f);
		float driveFactor = bias * Mathf.Clamp01(Main.Remap(approach, approachMargin, maxDist, 0, 1));
		SteerTowardsPoint(point, faceAngle);
		if (driveFactor >= 0.5f)
			spNow = mNode.topForwardSpeed;
		if (driveFactor <= -0.5f)
		{
			if (mNode.speedForward > mNode.speedBackward)
				spNow = -mNode.topBackwardSpeed;
		}
		// The multiplier is (bias+1)/2, so bias 1 gives full speed and bias 0 gives half.
		mNode.speedTarget = spNow * Mathf.Lerp(bias, 1f, 0.5f);
	}

	/// <summary>
	/// Set by a weapon fired this frame, so that the heatsinks don't cool in the same cycle
	/// </summary>
	public bool skipCoolingThisCycle;
	float temperature { get { return Main.temperature; } }
	float Outside_Heatpoints
	{
		get
		{
			// Heat per second from ambient temperature: -40 gives -1, 70 gives +2, and anything
			// from -30 to 50 gives 0.
			if (temperature < -30)
				return (temperature + 30) / 10f;
			if (temperature > 50)
				return (temperature - 50) / 10f;
			return 0;
		}
	}
	/// <summary>
	/// Not run for remote AI or online players. A set skipCoolingThisCycle freezes heat for one
	/// frame, then clears. At heat 0 or below, heat is pinned to 0 and nothing is added. Powered,
	/// it gains 3 per second at top forward speed and loses heatsinkPower per second. Unpowered, it
	/// cools at twice the heatsink rate. For example, at top speed with heatsinkPower 2 and mild
	/// weather, heat rises by 1 per second.
	/// </summary>
	void HeatUpdate()
	{
		if (!remoteAIorOnlinePlayer)
		{
			if (skipCoolingThisCycle == false)
			{
				float delta = Time.deltaTime;
				if (heat > 0)
				{
					if (power)
					{
						heat += Outside_Heatpoints * delta;
						heat += (mNode.absoluteSpeed * 3 / mNode.topForwardSpeed) * delta;
						heat -= delta * heatsinkPower;
					}
					else
					{
						heat += Outside_Heatpoints * delta;
						heat -= 2 * delta * heatsinkPower;
					}
				}
				else
				{
					heat = 0;
				}
			}
			else
			{
				skipCoolingThisCycle = false;
			}
		}
	}
	/// <summary>
	/// Read-only from outside, since no setters are declared in this part of the class.
	/// </summary>
	int _heatsinkNumber;
	float _heatsinkPower;
	public int heatsinkNumber
	{
		get
		{
			return _heatsinkNumber;
		}
	}
	public float heatsinkPower
	{
		get
		{
			return _heatsinkPower;
		}
	}
}
