// Stand-in for Mech3DotNet's Types.Anim: an anim.zbd animation definition, with the members the game's AnimDef.FromLib reads.
using System.Collections.Generic;

namespace Mech3DotNet.Types.Anim
{
	public enum AnimActivation { WeaponHit = 0, CollideHit = 1, WeaponOrCollideHit = 2, OnCall = 3, OnStartup = 4 }

	public enum SeqActivation { Initial = 0, OnCall = 3 }

	public class NamePad
	{
		public string name;
	}

	public class NamePtr
	{
		public string name;
	}

	public class AnimDef
	{
		public string name;
		public NamePad animName;
		public NamePad animRoot;
		public string fileName;
		public float health;
		public float? resetTime;
		public AnimActivation activation;
		public Execution execution;
		public List<ActivationPrereq> activPrereqs;
		public List<NamePad> objects;
		public List<NamePtr> nodes;
		public List<NamePtr> lights;
		public List<NamePad> staticSounds;
		public List<NamePad> animRefs;
		public ResetState resetState;
		public List<SeqDef> sequences;
	}

	public sealed class Execution : Union<Execution.Variants>
	{
		public enum Variants { [Payload(typeof(Range))] ByRange, ByZone }

		public Execution(Variants variant, object value) : base(variant, value) { }

		public Range AsByRange() { return As<Range>(Variants.ByRange); }
	}

	public class PrereqAnimation
	{
		public string name;
	}

	public class PrereqObject
	{
		public string name;
	}

	public class PrereqParent
	{
		public string name;
	}

	public sealed class ActivationPrereq : Union<ActivationPrereq.Variants>
	{
		public enum Variants { [Payload(typeof(PrereqAnimation))] Animation, [Payload(typeof(PrereqObject))] Object, [Payload(typeof(PrereqParent))] Parent }

		public ActivationPrereq(Variants variant, object value) : base(variant, value) { }

		public PrereqAnimation AsAnimation() { return As<PrereqAnimation>(Variants.Animation); }
		public PrereqObject AsObject() { return As<PrereqObject>(Variants.Object); }
		public PrereqParent AsParent() { return As<PrereqParent>(Variants.Parent); }
	}

	public class ResetState
	{
		public List<Events.Event> events;
	}

	public class SeqDef
	{
		public string name;
		public SeqActivation activation;
		public List<Events.Event> events;
	}
}
