// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip: plain holders of clips and their
// states (time, weight, enabled, wrap mode); clips keep the curves set on them; nothing is sampled onto transforms.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		readonly List<AnimationCurve> curves = new List<AnimationCurve>();

		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }

		// the time of the last key of its curves
		public float length
		{
			get
			{
				float end = 0f;
				foreach (AnimationCurve c in curves)
					if (c.length > 0)
						end = Mathf.Max(end, c[c.length - 1].time);
				return end;
			}
		}

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { curves.Add(curve); }
	}

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }

		public float length { get { return clip == null ? 0f : clip.length; } }

		public float normalizedTime
		{
			get { return length == 0f ? 0f : time / length; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
		}

		public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }

		// would pose the transforms from the enabled states; the stand-in poses nothing
		public void Sample() { }
	}
}
