// Stand-in for UnityEngine.Random (engine stand-in): int Range excludes max, float Range and value include both ends.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly object s_Lock = new object();
		static int s_Seed = Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		public static int seed
		{
			get { lock (s_Lock) return s_Seed; }
			// A given seed yields System.Random's sequence here, so the same seed produces
			// different numbers than in Unity, which uses its own generator.
			set { lock (s_Lock) { s_Seed = value; s_Rng = new System.Random(value); } }
		}

		public static float value { get { lock (s_Lock) return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); } }

		public static float Range(float min, float max) => min + (max - min) * value;

		public static int Range(int min, int max)
		{
			lock (s_Lock)
			{
				if (min < max) return (int)(min + (long)(s_Rng.NextDouble() * ((long)max - min)));
				if (min > max) return (int)(min - (long)(s_Rng.NextDouble() * ((long)min - max)));
				return min;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), t = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(t), r * Mathf.Sin(t), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);

		public static Vector2 insideUnitCircle
		{
			get { float t = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(t), r * Mathf.Sin(t)); }
		}
	}
}
