// Stand-in for the spline and easing scripts: CRSpline, a Catmull-Rom curve through points, sampled by arc length.
using System.Collections.Generic;
using UnityEngine;

public static class CRSpline
{
	/// <summary>The point on the Catmull-Rom segment from p1 to p2 (p0 and p3 its neighbours) at u in 0..1.</summary>
	public static Vector3 Point(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
	{
		float u2 = u * u;
		float u3 = u2 * u;
		return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
	}

	/// <summary>A curve through every point, with a table of arc lengths for constant-speed sampling.</summary>
	public class Interpolator
	{
		const int SamplesPerSegment = 16;

		readonly Vector3[] points;
		readonly float[] lengths;
		readonly float totalLength;

		public Interpolator(Vector3[] points)
		{
			this.points = points != null ? (Vector3[])points.Clone() : new Vector3[0];
			int segments = Mathf.Max(this.points.Length - 1, 0);
			lengths = new float[segments * SamplesPerSegment + 1];
			float sum = 0f;
			Vector3 prev = segments > 0 ? this.points[0] : Vector3.zero;
			for (int i = 1; i < lengths.Length; ++i)
			{
				Vector3 p = Interp((float)i / (lengths.Length - 1));
				sum += (p - prev).magnitude;
				lengths[i] = sum;
				prev = p;
			}
			totalLength = sum;
		}

		/// <summary>Length of the curve.</summary>
		public float Length { get { return totalLength; } }

		public Vector3[] Points { get { return points; } }

		/// <summary>The curve at parameter t in 0..1, each segment taking an equal share of t.</summary>
		public Vector3 Interp(float t)
		{
			int n = points.Length;
			if (n == 0) return Vector3.zero;
			if (n == 1) return points[0];
			t = Mathf.Clamp01(t);
			int segments = n - 1;
			int seg = Mathf.Min(Mathf.FloorToInt(t * segments), segments - 1);
			float u = t * segments - seg;
			Vector3 p1 = points[seg];
			Vector3 p2 = points[seg + 1];
			Vector3 p0 = seg > 0 ? points[seg - 1] : 2f * p1 - p2;
			Vector3 p3 = seg + 2 < n ? points[seg + 2] : 2f * p2 - p1;
			return Point(p0, p1, p2, p3, u);
		}

		/// <summary>The point at the fraction t of the curve's length, after easing t.</summary>
		public Vector3 InterpConstantSpeed(float t, EasingType ease, bool easeIn, bool easeOut)
		{
			if (points.Length < 2) return points.Length == 1 ? points[0] : Vector3.zero;
			float target = Easing.Ease(t, ease, easeIn, easeOut) * totalLength;
			if (totalLength <= 0f) return points[0];
			int lo = 0;
			int hi = lengths.Length - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (lengths[mid] < target) lo = mid;
				else hi = mid;
			}
			float span = lengths[hi] - lengths[lo];
			float f = span > 0f ? (target - lengths[lo]) / span : 0f;
			float param = (lo + f) / (lengths.Length - 1);
			return Interp(param);
		}

		/// <summary>Points at equal lengths along the curve.</summary>
		public List<Vector3> Sample(int count)
		{
			List<Vector3> result = new List<Vector3>(count);
			for (int i = 0; i < count; ++i) result.Add(InterpConstantSpeed(count > 1 ? (float)i / (count - 1) : 0f, EasingType.Linear, false, false));
			return result;
		}
	}
}
