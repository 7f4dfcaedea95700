// Stand-in for Mech3DotNet's Types.Anim.Events: the events of an animation sequence and their payloads, as the game reads them.
using System.Collections.Generic;

namespace Mech3DotNet.Types.Anim.Events
{
	public enum StartOffset { Animation = 1, Sequence = 2, Event = 3 }

	public struct EventStart
	{
		public StartOffset offset;
		public float time;
	}

	public class Event
	{
		public EventData data;
		public EventStart? start;
	}

	public sealed class EventData : Union<EventData.Variants>
	{
		public enum Variants
		{
			[Payload(typeof(Sound))] Sound,
			[Payload(typeof(SoundNode))] SoundNode,
			[Payload(typeof(LightState))] LightState,
			[Payload(typeof(ObjectActiveState))] ObjectActiveState,
			[Payload(typeof(ObjectTranslateState))] ObjectTranslateState,
			[Payload(typeof(ObjectScaleState))] ObjectScaleState,
			[Payload(typeof(ObjectMotion))] ObjectMotion,
			[Payload(typeof(ObjectMotionFromTo))] ObjectMotionFromTo,
			[Payload(typeof(ObjectOpacityState))] ObjectOpacityState,
			[Payload(typeof(ObjectOpacityFromTo))] ObjectOpacityFromTo,
			[Payload(typeof(ObjectAddChild))] ObjectAddChild,
			[Payload(typeof(CallSequence))] CallSequence,
			[Payload(typeof(StopSequence))] StopSequence,
			[Payload(typeof(CallAnimation))] CallAnimation,
			[Payload(typeof(StopAnimation))] StopAnimation,
			[Payload(typeof(ResetAnimation))] ResetAnimation,
			[Payload(typeof(InvalidateAnimation))] InvalidateAnimation,
			[Payload(typeof(FogState))] FogState,
			[Payload(typeof(Loop))] Loop,
			[Payload(typeof(If))] If,
			Else,
			[Payload(typeof(ElseIf))] ElseIf,
			Endif,
		}

		public EventData(Variants variant, object value) : base(variant, value) { }

		public Sound AsSound() { return As<Sound>(Variants.Sound); }
		public SoundNode AsSoundNode() { return As<SoundNode>(Variants.SoundNode); }
		public LightState AsLightState() { return As<LightState>(Variants.LightState); }
		public ObjectActiveState AsObjectActiveState() { return As<ObjectActiveState>(Variants.ObjectActiveState); }
		public ObjectTranslateState AsObjectTranslateState() { return As<ObjectTranslateState>(Variants.ObjectTranslateState); }
		public ObjectScaleState AsObjectScaleState() { return As<ObjectScaleState>(Variants.ObjectScaleState); }
		public ObjectMotion AsObjectMotion() { return As<ObjectMotion>(Variants.ObjectMotion); }
		public ObjectMotionFromTo AsObjectMotionFromTo() { return As<ObjectMotionFromTo>(Variants.ObjectMotionFromTo); }
		public ObjectOpacityState AsObjectOpacityState() { return As<ObjectOpacityState>(Variants.ObjectOpacityState); }
		public ObjectOpacityFromTo AsObjectOpacityFromTo() { return As<ObjectOpacityFromTo>(Variants.ObjectOpacityFromTo); }
		public ObjectAddChild AsObjectAddChild() { return As<ObjectAddChild>(Variants.ObjectAddChild); }
		public CallSequence AsCallSequence() { return As<CallSequence>(Variants.CallSequence); }
		public StopSequence AsStopSequence() { return As<StopSequence>(Variants.StopSequence); }
		public CallAnimation AsCallAnimation() { return As<CallAnimation>(Variants.CallAnimation); }
		public StopAnimation AsStopAnimation() { return As<StopAnimation>(Variants.StopAnimation); }
		public ResetAnimation AsResetAnimation() { return As<ResetAnimation>(Variants.ResetAnimation); }
		public InvalidateAnimation AsInvalidateAnimation() { return As<InvalidateAnimation>(Variants.InvalidateAnimation); }
		public FogState AsFogState() { return As<FogState>(Variants.FogState); }
		public Loop AsLoop() { return As<Loop>(Variants.Loop); }
		public If AsIf() { return As<If>(Variants.If); }
		public ElseIf AsElif() { return As<ElseIf>(Variants.ElseIf); }
	}

	public class AtNode
	{
		public string node;
		public Vec3 translation;
	}

	public class Sound
	{
		public string name;
		public AtNode atNode;
	}

	public class SoundNode
	{
		public string name;
		public AtNode atNode;
	}

	public class LightState
	{
		public string name;
		public AtNode atNode;
		public bool activeState;
		public float? ambient;
		public Color? color;
		public bool? directional;
		public bool? saturated;
		public bool? static_;
		public bool? subdivide;
		public Range? range;
	}

	public class ObjectActiveState
	{
		public string node;
		public bool state;
	}

	public class ObjectTranslateState
	{
		public string node;
		public Vec3 translate;
	}

	public class ObjectScaleState
	{
		public string node;
		public Vec3 scale;
	}

	public sealed class RotateState : Union<RotateState.Variants>
	{
		public enum Variants { [Payload(typeof(Vec3))] Absolute, AtNodeXYZ, AtNodeMatrix }

		public RotateState(Variants variant, object value) : base(variant, value) { }

		public Vec3 AsAbsolute() { return As<Vec3>(Variants.Absolute); }
	}

	public class ObjectRotateState
	{
		public string node;
		public RotateState rotate;
	}

	public enum GravityMode { Local, Complex, NoAltitude }

	public struct Gravity
	{
		public GravityMode mode;
		public float value;
	}

	public class XyzRotation
	{
		public Vec3 value;
		public Vec3 unk;
	}

	public class ObjectMotionScale
	{
		public Vec3 value;
		public Vec3 unk;
	}

	public class ObjectMotionTranslation
	{
		public Vec3 delta;
		public Vec3 initial;
		public Vec3 unk;
	}

	public class ForwardRotationTime
	{
		public float v1;
		public float v2;
	}

	public class ForwardRotationDistance
	{
		public float v1;
	}

	public sealed class ForwardRotation : Union<ForwardRotation.Variants>
	{
		public enum Variants { [Payload(typeof(ForwardRotationTime))] Time, [Payload(typeof(ForwardRotationDistance))] Distance }

		public ForwardRotation(Variants variant, object value) : base(variant, value) { }

		public bool IsTime() { return Variant == Variants.Time; }
		public bool IsDistance() { return Variant == Variants.Distance; }
		public ForwardRotationTime AsTime() { return As<ForwardRotationTime>(Variants.Time); }
		public ForwardRotationDistance AsDistance() { return As<ForwardRotationDistance>(Variants.Distance); }
	}

	public class BounceSequence
	{
		public string seqName0;
		public string seqName1;
		public string seqName2;
	}

	public class ObjectMotion
	{
		public string node;
		public bool impactForce;
		public Gravity? gravity;
		public XyzRotation xyzRotation;
		public ObjectMotionScale scale;
		public ObjectMotionTranslation translation;
		public Quaternion? translationRangeMin;
		public Quaternion? translationRangeMax;
		public ForwardRotation forwardRotation;
		public float? runtime;
		public BounceSequence bounceSequence;
	}

	public class FloatFromTo
	{
		public float from;
		public float to;
		public float delta;
	}

	public class Vec3FromTo
	{
		public Vec3 from;
		public Vec3 to;
		public Vec3 delta;
	}

	public class ObjectMotionFromTo
	{
		public string node;
		public float runTime;
		public FloatFromTo morph;
		public Vec3FromTo translate;
		public Vec3FromTo rotate;
		public Vec3FromTo scale;
	}

	public class TranslateData
	{
		public Vec3 value;
	}

	public class RotateData
	{
		public Quaternion value;
	}

	public class ScaleData
	{
		public Vec3 value;
	}

	public class ObjectMotionSiFrame
	{
		public float startTime;
		public float endTime;
		public TranslateData translation;
		public RotateData rotation;
		public ScaleData scale;
	}

	public class ObjectMotionSiScript
	{
		public string node;
		public List<ObjectMotionSiFrame> frames;
	}

	public class ObjectConnector
	{
		public string node;
		public string fromNode;
		public Vec3 fromPos;
		public Vec3 toPos;
		public float? maxLength;
	}

	public class CallObjectConnector
	{
		public string node;
		public string fromNode;
		public string toNode;
		public Vec3 toPos;
	}

	public class ObjectOpacity
	{
		public float value;
		public short state;
	}

	public class ObjectOpacityState
	{
		public string node;
		public bool isSet;
		public bool state;
		public float opacity;
	}

	public class ObjectOpacityFromTo
	{
		public string node;
		public ObjectOpacity opacityFrom;
		public ObjectOpacity opacityTo;
		public float runtime;
	}

	public class ObjectAddChild
	{
		public string parent;
		public string child;
	}

	public class CallSequence
	{
		public string name;
	}

	public class StopSequence
	{
		public string name;
	}

	public class CallAnimationAtNode
	{
		public string node;
		public Vec3 translation;
	}

	public class CallAnimationTargetNode
	{
		public string operandNode;
	}

	public sealed class CallAnimationParameters : Union<CallAnimationParameters.Variants>
	{
		public enum Variants { [Payload(typeof(CallAnimationAtNode))] AtNode, [Payload(typeof(CallAnimationTargetNode))] TargetNode }

		public CallAnimationParameters(Variants variant, object value) : base(variant, value) { }

		public CallAnimationAtNode AsAtNode() { return As<CallAnimationAtNode>(Variants.AtNode); }
		public CallAnimationTargetNode AsTargetNode() { return As<CallAnimationTargetNode>(Variants.TargetNode); }
	}

	public class CallAnimation
	{
		public string name;
		public ushort? waitForCompletion;
		public CallAnimationParameters parameters;
	}

	public class StopAnimation
	{
		public string name;
	}

	public class ResetAnimation
	{
		public string name;
	}

	public class InvalidateAnimation
	{
		public string name;
	}

	public enum FogType { Off, Linear, Exponential }

	public class FogState
	{
		public string name;
		public FogType fogType;
		public Color color;
		public Range altitude;
		public Range range;
	}

	public class Loop
	{
		public int start;
		public int loopCount;
	}

	public class RandomWeight
	{
		public float value;
	}

	public class PlayerRange
	{
		public float value;
	}

	public class PlayerFirstPerson
	{
		public bool value;
	}

	public class AnimationLod
	{
		public uint value;
	}

	public class HwRender
	{
		public bool value;
	}

	// The condition of an If event.
	public sealed class If : Union<If.Variants>
	{
		public enum Variants
		{
			[Payload(typeof(RandomWeight))] RandomWeight,
			[Payload(typeof(PlayerRange))] PlayerRange,
			[Payload(typeof(AnimationLod))] AnimationLod,
			[Payload(typeof(HwRender))] HwRender,
			[Payload(typeof(PlayerFirstPerson))] PlayerFirstPerson,
		}

		public If(Variants variant, object value) : base(variant, value) { }

		public RandomWeight AsRandomWeight() { return As<RandomWeight>(Variants.RandomWeight); }
		public PlayerRange AsPlayerRange() { return As<PlayerRange>(Variants.PlayerRange); }
		public AnimationLod AsAnimationLod() { return As<AnimationLod>(Variants.AnimationLod); }
		public HwRender AsHwRender() { return As<HwRender>(Variants.HwRender); }
		public PlayerFirstPerson AsPlayerFirstPerson() { return As<PlayerFirstPerson>(Variants.PlayerFirstPerson); }
	}

	// The condition of an ElseIf event, with the same cases as If.
	public sealed class ElseIf : Union<ElseIf.Variants>
	{
		public enum Variants
		{
			[Payload(typeof(RandomWeight))] RandomWeight,
			[Payload(typeof(PlayerRange))] PlayerRange,
			[Payload(typeof(AnimationLod))] AnimationLod,
			[Payload(typeof(HwRender))] HwRender,
			[Payload(typeof(PlayerFirstPerson))] PlayerFirstPerson,
		}

		public ElseIf(Variants variant, object value) : base(variant, value) { }

		public RandomWeight AsRandomWeight() { return As<RandomWeight>(Variants.RandomWeight); }
		public PlayerRange AsPlayerRange() { return As<PlayerRange>(Variants.PlayerRange); }
		public AnimationLod AsAnimationLod() { return As<AnimationLod>(Variants.AnimationLod); }
		public HwRender AsHwRender() { return As<HwRender>(Variants.HwRender); }
		public PlayerFirstPerson AsPlayerFirstPerson() { return As<PlayerFirstPerson>(Variants.PlayerFirstPerson); }
	}
}
