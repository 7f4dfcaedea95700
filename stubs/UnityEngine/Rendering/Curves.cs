// Stand-in for Unity's Gradient (with its keys) and AnimationCurve (with Keyframe): the gradient holds its keys, sorted
// by time; the curve evaluates for real, by Hermite segments over the keys' tangents.
using System;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public class Gradient
	{
		GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])colors.Clone(); }
			set { colors = Sorted(value, k => k.time); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])alphas.Clone(); }
			set { alphas = Sorted(value, k => k.time); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			T[] copy = (T[])keys.Clone();
			Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
			return copy;
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	public class AnimationCurve
	{
		Keyframe[] keyframes;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// kept sorted by time, as Unity keeps them
		public Keyframe[] keys
		{
			get { return (Keyframe[])keyframes.Clone(); }
			set
			{
				keyframes = (Keyframe[])value.Clone();
				Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return keyframes.Length; } }

		public Keyframe this[int index] { get { return keyframes[index]; } }

		// clamped before the first key and after the last one (Unity's default wrap modes)
		public float Evaluate(float time)
		{
			if (keyframes.Length == 0)
				return 0f;
			if (time <= keyframes[0].time)
				return keyframes[0].value;
			for (int i = 1; i < keyframes.Length; i++)
			{
				Keyframe k0 = keyframes[i - 1], k1 = keyframes[i];
				if (time > k1.time)
					continue;
				float dt = k1.time - k0.time;
				if (dt <= 0f)
					return k1.value;
				if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
					return k0.value;
				float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
				return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
					+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
			}
			return keyframes[keyframes.Length - 1].value;
		}
	}
}
