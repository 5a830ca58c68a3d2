// Stand-in for the Unity engine: Mathf, float helpers.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		/// <summary>
		/// This is always the smallest denormal float; Unity uses the smallest normal float instead
		/// on platforms that flush denormals to zero.
		/// </summary>
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return MathF.Sin(f); }
		public static float Cos(float f) { return MathF.Cos(f); }
		public static float Tan(float f) { return MathF.Tan(f); }
		public static float Acos(float f) { return MathF.Acos(f); }
		public static float Sqrt(float f) { return MathF.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Pow(float f, float p) { return MathF.Pow(f, p); }
		public static float Exp(float power) { return MathF.Exp(power); }
		public static float Log(float f, float p) { return MathF.Log(f, p); }
		public static float Ceil(float f) { return MathF.Ceiling(f); }
		public static float Floor(float f) { return MathF.Floor(f); }
		/// <summary>Rounds half to even, as Unity does.</summary>
		public static float Round(float f) { return MathF.Round(f); }
		public static int CeilToInt(float f) { return (int)MathF.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)MathF.Floor(f); }
		public static int RoundToInt(float f) { return (int)MathF.Round(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Clamp(float value, float min, float max) { if (value < min) value = min; else if (value > max) value = max; return value; }
		public static int Clamp(int value, int min, int max) { if (value < min) value = min; else if (value > max) value = max; return value; }
		public static float Clamp01(float value) { return value < 0f ? 0f : (value > 1f ? 1f : value); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static bool Approximately(float a, float b) { return Abs(b - a) < Max(1e-06f * Max(Abs(a), Abs(b)), Epsilon * 8f); }
	}
}
