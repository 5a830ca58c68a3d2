// Stand-in for the spline and easing scripts: Spline, a path of points sampled along a Catmull-Rom curve at constant speed.
using UnityEngine;

public static class Spline
{
	/// <summary>A path through points; a Vector3[] converts to one.</summary>
	public class Path
	{
		readonly CRSpline.Interpolator curve;

		public Path(Vector3[] points)
		{
			curve = new CRSpline.Interpolator(points);
		}

		public Vector3[] points { get { return curve.Points; } }

		public float Length { get { return curve.Length; } }

		internal CRSpline.Interpolator Curve { get { return curve; } }

		public static explicit operator Path(Vector3[] points)
		{
			return new Path(points);
		}
	}

	/// <summary>The point at the fraction t of the path's length, after easing t.</summary>
	public static Vector3 InterpConstantSpeed(Path path, float t, EasingType ease, bool easeIn, bool easeOut)
	{
		return path.Curve.InterpConstantSpeed(t, ease, easeIn, easeOut);
	}

	/// <summary>The point at parameter t, each segment of the path taking an equal share of t.</summary>
	public static Vector3 Interp(Path path, float t, EasingType ease, bool easeIn, bool easeOut)
	{
		return path.Curve.Interp(Easing.Ease(t, ease, easeIn, easeOut));
	}
}
