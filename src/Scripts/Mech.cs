/*
 * Part of the Mech class: a per-tonnage table of default internal structure points, one-shot sound
 * triggers, and nested data types for targets, chassis, cached animation offsets, camera, control
 * and fire modes, and a cockpit sound player. CustomAnimator, a separate class, drives a legacy
 * Animation component by hand. It advances its own looping normalized time in Update and poses the
 * model by enabling states only around a single Sample call. Its state setter keeps the owner
 * Mech's State in step: falling moves Motion to Fallen, getting up moves Fallen to GetUp, and
 * returning to Motion moves GetUp back to Motion. A networked local player also sends its fall to
 * the network. Update then derives fallenBlend from that owner state.
 */
using System;
using Mech3DotNet;
using UnityEngine.Rendering;
using UnityEngine;
using System.Linq;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;

/// <summary>
/// controls mech animations, sounds, joint movements and collider scale
/// </summary>
public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Gives default value of internal structure points for "chassis", in tonnage, and of specific "part"
    /// </summary>
    /// <param name="tonnage">10 - 100 tons</param>
    /// <param name="part">body part</param>
    /// <returns>default max value of internal structure points for that part</returns>
    public static int Internals_Defaults(int tonnage, Critical.MechPart part)
    {
        // The head is checked before the tonnage switch, so it gets 3 at every tonnage, including
        // tonnages that are not in the table.
        if (part == Critical.MechPart.Head) return 3;
        // Only multiples of 5 from 10 to 100 have entries. Any other tonnage, such as 37, falls
        // through to the final return, so every part except the head gets 0.
        switch (tonnage)
        {
            case 10:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 3;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 1;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 2;
                }
                // Any part that is not the head, a side torso, an arm or a leg reaches this line
                // and gets the largest value for the tonnage. At 10 tons that is 4, against 3, 1
                // and 2 for the other parts.
                return 4;
            case 15:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 4;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 2;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 3;
                }
                return 5;
            case 20:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 5;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 3;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 4;
                }
                return 6;
            case 25:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 6;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 4;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        // From 25 tons upward, legs get the same value as the side torsos (6 here,
                        // 7 at 30 tons). From 10 to 20 tons, legs get one point less than the side
                        // torsos.
                        return 6;
                }
                return 8;
            case 30:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 7;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 5;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 7;
                }
                return 10;
            case 35:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 8;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 6;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 8;
                }
                return 11;
            case 40:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 10;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 6;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 10;
                }
                return 12;
            case 45:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 11;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 7;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 11;
                }
                return 14;
            case 50:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 12;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 8;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 12;
                }
                return 16;
            case 55:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 13;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 9;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 13;
                }
                return 18;
            case 60:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 14;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 10;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 14;
                }
                return 20;
            case 65:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 15;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 10;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 15;
                }
                return 21;
            case 70:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 15;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 11;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 15;
                }
                return 22;
            case 75:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 16;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 12;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 16;
                }
                return 23;
            case 80:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 17;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 13;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 17;
                }
                return 25;
            case 85:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 18;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 14;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 18;
                }
                return 27;
            case 90:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 19;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 15;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 19;
                }
                return 29;
            case 95:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 20;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 16;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 20;
                }
                return 30;
            case 100:
                switch (part)
                {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 21;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 17;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 21;
                }
                return 31;
        }
        // Reached only for a tonnage with no case above, so a caller cannot tell an unlisted
        // tonnage from a part that has no points.
        return 0;
    }

    // SOUND TRIGGERS
    public void Sound_Landing()
    {
        // PlayClipAtPoint plays a one-shot at the mech's position at the time of the call. The
        // sound stays at that point and does not follow the mech afterwards. Volume is read from
        // the world's quick settings on each call.
        AudioSource.PlayClipAtPoint(sound_landing.clip, transform.position, world.quickSettings.soundVolume);
    }
    public void Sound_Fallen()
    {
        AudioSource.PlayClipAtPoint(sound_fallen.clip, transform.position, world.quickSettings.soundVolume);
    }
    public void Sound_Flush()
    {
        AudioSource.PlayClipAtPoint(sound_flush.clip, transform.position, world.quickSettings.soundVolume);
    }

    // FOOT PLANT
    public bool footR_planted = true;
    /// <summary>
    /// Both feet start out planted.
    /// </summary>
    public bool footL_planted = true;

    // TORSO RECOIL
    public Quaternion torsoRecoil = Quaternion.identity;

    // PLAYER FIRE GROUP
    private Critical.Group _weaponGroup = Critical.Group.Group1;

    // Tasks

    public struct Task
    {
        /// <summary>
        /// Stores generic game object or null. You may want to convert it with "mTarget".
        /// </summary>
        public object target;
        public TaskType taskType;
        /// <summary>
        /// Returns target seen as "Mech", or null.
        /// </summary>
        public Mech mTarget
        {
            get
            {
                if (target != null)
                {
                    // Returns null both when target is null and when it holds an object that is
                    // not a Mech.
                    if (target is Mech) return target as Mech;
                }
                return null;
            }
        }
        public Transform mBody
        {
            get
            {
                // Gives the torso transform of the target mech. It is null whenever mTarget is
                // null, so callers must check before using it.
                if (mTarget != null) return mTarget.torso;
                return null;
            }
        }
        public enum TaskType
        {
            EngageAtWill,
            Escort,
            FullEngage
        }
    }

    // Animations

    public enum Chassis
    {
        Annihilator,
        Avatar,
        Blackhawk,
        Bushwacker,
        Cauldron,
        Champion,
        Daishi,
        Elemental,
        Firefly,
        Madcat,
        Orion,
        Owens,
        Puma,
        Shadowcat,
        Strider,
        Sunder,
        Supernova,
        Thor,
        Vulture,
        Last
    }
	
	/// <summary>
	/// Pairs a chassis and animation type with its clip and per-clip offsets and speeds. Each
	/// offset and speed is a reference wrapper rather than a bare Vector3 or float, so any of these
	/// fields can be null when no value has been assigned.
	/// </summary>
	public class CachedMechAnimation
	{
		public Chassis 			mechChassis;
		public MechAnimType 	mechAnimType;
		public string 			animationName;
		public AnimationClip 	finalClip;
		public CustomVectorOffset 	hipStandPosition;
		public CustomVectorOffset 	getupForwardOffset;
		public CustomFloat 			stepOffset;
		public CustomFloat 			walkOffset;
		public CustomFloat 			trotOffset;
		public CustomFloat 			runOffset;
		public CustomFloat 			stepSpeed;
		public CustomFloat 			walkSpeed;
		public CustomFloat 			trotSpeed;
		public CustomFloat 			runSpeed;

		public class CustomVectorOffset
		{
			public Vector3 position;

			public CustomVectorOffset(Vector3 pos)
			{
				position = pos;
			}
		}

		public class CustomFloat
		{
			public float distance;

			/// <summary>
			/// The parameter named pos is stored as the distance.
			/// </summary>
			public CustomFloat(float pos)
			{
				distance = pos;
			}
		}

	}

    public enum CameraMode
    {
        /// <summary>
        /// first person
        /// </summary>
        First,
        /// <summary>
        /// third person from the side
        /// </summary>
        ThirdSide,
        /// <summary>
        /// third person from above
        /// </summary>
        ThirdHigh,
        /// <summary>
        /// dead pilot first person, his body will tumble and cam will follow it from his head
        /// </summary>
        Ejected
    }

    /// <summary>
    /// How is this mech controlled?
    /// </summary>
    public enum ControlMode
    {
        /// <summary>
        /// Mech is being controlled by local player
        /// </summary>
        Player,
        /// <summary>
        /// Mech is being controlled by local/remote algorithm
        /// </summary>
        AI,
        /// <summary>
        /// Mech is being controlled somewhere by a remote player
        /// </summary>
        Networked,
        /// <summary>
        /// Local AI through a network instance (a bot playing on a client)
        /// </summary>
        NetAILocal,
        /// <summary>
        /// Remote AI through a network controller (a bot playing on another client)
        /// </summary>
        NetAIRemote,
        /// <summary>
        /// This mech doesn't have a driver
        /// </summary>
        Empty
    }

    public enum FireMode
    {
        Linked,
        Single,
        Group
    }

    private enum LastPacketType
    {
        Movement,
        Rotation,
        Torso,
        VerticalSpeed,
        Heat,
        Coordinates,
        Aim,
        TurnSpeedStick
    }

    public enum MechAnimType { Generic, Stand, Step, Walk, Trot, Run, Fallen, GetUp, Collapser }

    // Network updates
    int rapidNetworkTimer_length = 4;
    int slowNetworkTimer_length = 15;

    // Sounds

    public class CockpitSounds
    {
        public Mech owner;
        public ZSound snd_heatWarning;
        public ZSound snd_heatWarning1;
        public ZSound snd_coreMeltdown;
        public ZSound snd_shutdownSeq;
        public ZSound snd_shuttingDown;
        public ZSound snd_shutdownOverride;
        public ZSound snd_mascEngaged;
        public ZSound snd_criticalHit;
        public ZSound snd_gyro_overload;
        public ZSound snd_weaponLocking;
        public ZSound snd_weaponLocked;
        public ZSound snd_beep1;
        public ZSound mechlab_move;

        public AudioSource source;
        /// <summary>
        /// Each construction adds a new AudioSource to the owner's torso, so owner.torso must
        /// already be set. With spatialBlend 0, doppler off and effects bypassed, the source plays
        /// flat 2D audio that is not shaped by the mech's movement or position.
        /// </summary>
        public CockpitSounds(Mech newOwner)
        {
            owner = newOwner;
            source = owner.torso.gameObject.AddComponent<AudioSource>();
            source.bypassEffects = true;
            source.dopplerLevel = 0;
            source.spatialBlend = 0;

            // Each clip is loaded by name from a sound set folder. The mechlab move sound and the
            // beep come from folders other than the mech set.
            snd_heatWarning = QuickSoundLoad("mech_heat_warning", "SETS/mech");
            snd_heatWarning1 = QuickSoundLoad("mech_heat_warning1", "SETS/mech");
            snd_coreMeltdown = QuickSoundLoad("mech_shutdown_warning", "SETS/mech");
            snd_shutdownSeq = QuickSoundLoad("mech_shutdown_init", "SETS/mech");
            snd_shuttingDown = QuickSoundLoad("mech_shutdown", "SETS/mech");
            snd_shutdownOverride = QuickSoundLoad("mech_shutdown_off", "SETS/mech");
            snd_mascEngaged = QuickSoundLoad("masc_engaged", "SETS/mech");
            snd_criticalHit = QuickSoundLoad("mech_chit_main", "SETS/mech");
            snd_gyro_overload = QuickSoundLoad("snd_gyro_overload", "SETS/mech");
            snd_weaponLocking = QuickSoundLoad("mech_acquirelock", "SETS/mech");
            snd_weaponLocked = QuickSoundLoad("mech_missilelock", "SETS/mech");
            snd_beep1 = QuickSoundLoad("pckt_select", "SETS/common");
            mechlab_move = QuickSoundLoad("mechlab_move", "SETS/MECHLAB");
        }

        public void Play(ZSound z, bool loop = false, ulong delay = 0)
        {
            // Only a mech controlled by the local player makes cockpit sounds. For any other
            // control mode, or with no owner, the call does nothing.
            if (owner != null && owner.controlMode == Mech.ControlMode.Player)
            {
                // All cockpit sounds share one source, so a new sound cuts off the current one.
                // For example, playing the lock tone during a heat warning ends the warning, and
                // anyHeatAlarm turns false.
                Stop();
                source.clip = z.clip;
                source.loop = loop;
                // Volume is read when playing starts, so a settings change does not affect a sound
                // that is already playing.
                source.volume = Main.reader.quickSettings.soundVolume;
                // With a ulong argument, Unity's AudioSource.Play treats the delay as a count of
                // samples at 44.1 kHz, not seconds. A value of 44100 gives a delay of about one
                // second.
                source.Play(delay);
            }
        }

        public void Stop ()
        {
            if (source.isPlaying) source.Stop();
        }

        public bool anyHeatAlarm
        {
            get
            {
                // True while either heat warning clip is loaded and still playing. It relies on
                // Play having set source.clip, so a finished or replaced warning reads false.
                return (source.clip == snd_heatWarning.clip || source.clip == snd_heatWarning1.clip) && source.isPlaying;
            }
        }

        public bool topHeatAlarm
        {
            get
            {
                // Checks only the second heat warning clip, so it is true for a subset of the
                // cases that make anyHeatAlarm true.
                return source.clip == snd_heatWarning1.clip && source.isPlaying;
            }
        }
    }

    // State
    public enum State
    {
        Motion,
        Fallen,
        GetUp,
        Destroyed
    }
}

/// <summary>
/// Poses a legacy Animation component by explicit sampling with its own looping clock. It tracks
/// fall and get-up phases and mirrors them into the owner's Mech.State.
/// </summary>
public class CustomAnimator
{
    public Mech owner;
    AnimationState _lastStateBeforeFullStop;

    public AnimationState lastStateBeforeFullStop
    {
        get
        {
            // On first read with nothing assigned, this falls back to the owner's walk state. If
            // the owner or animComp is still missing it returns null, and the next read tries
            // again.
            if (_lastStateBeforeFullStop == null && owner != null && animComp != null)
            {
                _lastStateBeforeFullStop = animComp[owner.anim_Walk.name];
            }
            return _lastStateBeforeFullStop;
        }
        set
        {
            _lastStateBeforeFullStop = value;
        }
    }

    CustomAnimator.State _state;
    public enum State
    {
        Motion,
        FallenForward,
        GetUpForward,
        FallenBackward,
        GetUpBackward,
        Collapsed
    }

    public State state
    {
        get { return _state; }
        set
        {
            // Timers reset only on an actual change, so assigning the current state again keeps
            // the animation's progress.
            if (value != _state)
            {
                normalizedTime = 0f;
                customTimer = 0;
                turnInPlace = false;

                if (owner != null)
                {
                    switch (value)
                    {
                        case State.FallenForward:
                        case State.FallenBackward:
                            owner.Sound_Fallen();
                            // Only a mech in Motion becomes Fallen. A mech already Destroyed or in
                            // GetUp keeps its state, though the fall sound still plays.
                            if (owner.state == Mech.State.Motion) owner.state = Mech.State.Fallen;
                            if (owner.networkedLocalPlayer)
                            {
                                // Three reliable messages go out in this order: current speed, a
                                // forced main-state bundle, then the forward or backward fall
                                // trigger.
                                owner.netBench.SendReliableFile(owner.Network_FloatPacket(NetWrapper.DataType.Speed, owner.mNode.speed), 1);
                                owner.SendMainStateBundleForced();
                                if (value == State.FallenForward) owner.netBench.SendReliableFile(owner.Network_TriggerPacket(NetWrapper.DataType.FallenF), 1);
                                else owner.netBench.SendReliableFile(owner.Network_TriggerPacket(NetWrapper.DataType.FallenB), 1);
                            }

                            break;
                        case State.GetUpForward:
                        case State.GetUpBackward:
                            if (owner.state == Mech.State.Fallen)
                            {
                                owner.state = Mech.State.GetUp;
                            }
                            break;
                        case State.Motion:
                            if (owner.state == Mech.State.GetUp) owner.state = Mech.State.Motion;
                            // Stopping movement makes the isMoving setter set customTimer to 1.
                            // The resets that follow must come after it so the timer ends at 0.
                            // Speed is also zeroed, so Update stops advancing normalizedTime.
                            isMoving = false;
                            normalizedTime = 0;
                            customTimer = 0f;
                            speed = 0f;
                            break;
                        default:
                            break;
                    }
                }
            }
            // The new state is stored even when there is no owner, in which case only the timers
            // and turnInPlace are reset.
            _state = value;
        }
    }

    public Animation animComp;
    /// <summary>
    /// A phase in [0, 1) kept by Update. The blend methods pass it as an AnimationState's
    /// normalized time.
    /// </summary>
    public float normalizedTime = 0;
    public float speed = 1;
    /// <summary>
    /// Not read or written by the code shown here.
    /// </summary>
    public float speedMult = 0;
    /// <summary>
    /// Reset to 0 on every state change and set to 1 when movement stops. During GetUp, Update
    /// turns it into fallenBlend.
    /// </summary>
    public float customTimer = 0;
    /// <summary>
    /// Ranges from 0 to 1 and is written each Update from the owner's state: it rises while Fallen,
    /// follows customTimer during GetUp, and is 0 otherwise.
    /// </summary>
    public float fallenBlend = 0;
    public bool turnInPlace = false;

    bool _startMovement = false;
    public bool isMoving
    {
        get { return _startMovement; }
        set
        {
            if (value != _startMovement)
            {
                if (value == true)
                {
                    // Starting to move jumps the cycle to a quarter of the way in and clears
                    // customTimer. Stopping instead sets customTimer to 1. Neither happens when
                    // the value is unchanged.
                    normalizedTime = 0.25f;
                    customTimer = 0;
                }
                else
                {
                    customTimer = 1f;
                }
            }
            _startMovement = value;
        }
    }
    public void Update()
    {
        // The phase advances by speed per second and wraps into [0, 1). For example, 0.9 plus
        // speed 1 times 0.2 seconds gives 1.1, which wraps to 0.1.
        normalizedTime += (speed) * Time.deltaTime;
        normalizedTime = Mathf.Repeat(normalizedTime, 1f);
        if (owner != null)
        {
            switch (owner.state)
            {
                case Mech.State.Fallen:
                    // fallenBlend rises by one unit per second, so starting from 0 it reaches 1
                    // after one second in Fallen.
                    fallenBlend = Mathf.MoveTowards(fallenBlend, 1, Time.deltaTime);
                    break;
                case Mech.State.GetUp:
                    // Maps customTimer through Main.Remap with the range 0.75 to 1 onto 0 to 1,
                    // clamps the result, and inverts it. While the mapped value is 0, fallenBlend
                    // stays at 1, the full fallen blend.
                    fallenBlend = 1 - Mathf.Clamp01(Main.Remap(customTimer, (0.75f), 1, 0, 1));
                    break;
                default:
                    // Any state other than Fallen or GetUp snaps fallenBlend to 0 at once, with no
                    // easing.
                    fallenBlend = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Leaves the state's weight untouched, unlike Simple, which forces it to 1. The pose depends
    /// on whatever weight was set last.
    /// </summary>
    public void PlaySimple(AnimationState a, float normalizedTime)
    {
        a.normalizedTime = normalizedTime;
        a.enabled = true;
        // The state is enabled only around Sample, so the Animation component never advances it on
        // its own. The pose holds until the next explicit sample.
        animComp.Sample();
        a.enabled = false;
    }

    /// <summary>
    /// Weight goes to b and the rest to a. A weight of 0.3 gives a 0.7 and b 0.3, while 0 shows
    /// only a and 1 only b. Both states play at the same time.
    /// </summary>
    public void StraightBlend(AnimationState a, AnimationState b, float weight, float normalizedTime)
    {
        a.normalizedTime = normalizedTime;
        a.enabled = true;
        a.weight = 1 - weight;

        b.normalizedTime = normalizedTime;
        b.enabled = true;
        b.weight = (weight);
        animComp.Sample();
        a.enabled = false;
        b.enabled = false;
    }

    /// <summary>
    /// Same blend as StraightBlend, except each state gets its own time. This lets two clips at
    /// different phases be mixed.
    /// </summary>
    public void StraightBlend_DoubleTime(AnimationState a, AnimationState b, float weight, float normalizedTimeA, float normalizedTimeB)
    {
        a.normalizedTime = normalizedTimeA;
        a.enabled = true;
        a.weight = 1 - weight;

        b.normalizedTime = normalizedTimeB;
        b.enabled = true;
        b.weight = (weight);
        animComp.Sample();
        a.enabled = false;
        b.enabled = false;
    }

    /// <summary>
    /// Samples a single state at the given weight with no partner state to fill the remainder.
    /// </summary>
    public void StraightBlend(AnimationState b, float weight, float normalizedTime)
    {
        b.normalizedTime = normalizedTime;
        b.enabled = true;
        b.weight = (weight);
        animComp.Sample();
        b.enabled = false;
    }

    /// <summary>
    /// Forces full weight before sampling. This matters when an earlier blend left the state with a
    /// lower weight.
    /// </summary>
    public void Simple(AnimationState a, float normalizedTime)
    {
        a.normalizedTime = normalizedTime;
        a.enabled = true;
        a.weight = 1;
        animComp.Sample();
        a.enabled = false;
    }
}
