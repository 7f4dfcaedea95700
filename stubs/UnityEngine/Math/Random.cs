// Stand-in for Unity's Random: Unity's API over System.Random (fixed start seed, so runs repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		// a new world starts from the same seed (EngineLoop.Reset)
		internal static void Reset() { rng = new System.Random(0); }

		// Uniform in [0, 1], both ends included.
		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

		// Float range: max is included.
		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

		// Int range: max is excluded (when max < min, the result lies in (max, min]).
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
				return minInclusive;
			if (minInclusive < maxExclusive)
				return (int)(minInclusive + (long)(rng.NextDouble() * ((long)maxExclusive - minInclusive)));
			return (int)(minInclusive - (long)(rng.NextDouble() * ((long)minInclusive - maxExclusive)));
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = rng.NextDouble() * 2.0 - 1.0;
				double t = rng.NextDouble() * 2.0 * Math.PI;
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * Math.Cos(t)), (float)(r * Math.Sin(t)), (float)z);
			}
		}

		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Cbrt(rng.NextDouble()); } }
	}
}
