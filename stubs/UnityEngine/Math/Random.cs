// Stand-in for the Unity engine: Random, a seedable generator.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		public static int seed { set { InitState(value); } }

		/// <summary>A float in [min, max] (both ends included).</summary>
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

		/// <summary>An int in [min, max) (max excluded); min if max is not above it.</summary>
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }

		public static float value { get { return (float)s_Random.NextDouble(); } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 v;
				do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere { get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; } }

		public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }

		public static Color ColorHSV() { return Color.HSVToRGB(value, value, value); }
	}
}
