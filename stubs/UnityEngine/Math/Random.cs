// Stand-in for the Unity engine: Random, a seedable generator.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		/// <summary>A float in [min, max] (both ends included).</summary>
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

		/// <summary>An int in [min, max) (max excluded); min if max is not above it.</summary>
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
	}
}
