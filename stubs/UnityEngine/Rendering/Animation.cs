// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip: plain holders of clips and their
// states (time, weight, enabled, wrap mode); clips keep the curves set on them; Sample poses the local position and
// rotation of the transforms they name from the enabled states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		internal readonly List<(string path, string property, AnimationCurve curve)> curves = new List<(string, string, AnimationCurve)>();

		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }

		// the time of the last key of its curves
		public float length
		{
			get
			{
				float end = 0f;
				foreach (var c in curves)
					if (c.curve.length > 0)
						end = Mathf.Max(end, c.curve[c.curve.length - 1].time);
				return end;
			}
		}

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { curves.Add((relativePath, propertyName, curve)); }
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

		// poses the transforms from the enabled states: each curve's value at its state's time, weighted (weights above one
		// in all scaled to one); where they add up to less than one, the rest of the transform's own value stays
		public void Sample()
		{
			var sums = new Dictionary<(string, string), Vector2>();
			foreach (AnimationState s in states)
				if (s.enabled && s.weight > 0f)
					foreach (var c in s.clip.curves)
						sums[(c.path, c.property)] = sums.GetValueOrDefault((c.path, c.property)) + new Vector2(c.curve.Evaluate(s.time) * s.weight, s.weight);
			foreach (var part in sums.GroupBy(e => e.Key.Item1))
			{
				Transform t = transform;
				foreach (string name in part.Key.Split('/'))
					t = t == null ? null : t.children.Find(c => c.name == name);
				if (t == null)
					continue;
				Vector3 p = t.localPosition;
				Quaternion r = t.localRotation;
				float[] pose = { p.x, p.y, p.z, r.x, r.y, r.z, r.w };
				foreach (var e in part)
				{
					float w = Mathf.Min(e.Value.y, 1f);
					int i = "xyzw".IndexOf(e.Key.Item2[e.Key.Item2.Length - 1]) + (e.Key.Item2.StartsWith("localPosition") ? 0 : 3);
					pose[i] = pose[i] * (1f - w) + e.Value.x / Mathf.Max(e.Value.y, 1f);
				}
				t.localPosition = new Vector3(pose[0], pose[1], pose[2]);
				t.localRotation = Quaternion.Normalize(new Quaternion(pose[3], pose[4], pose[5], pose[6]));
			}
		}
	}
}
