/*
 * Curve helpers used by Record during playback. MonotonicCubic evaluates a monotone piecewise
 * cubic Hermite spline through sample points at the requested x values; it uses Fritsch–Carlson
 * tangent limiting so it never overshoots the data. Hermite builds end tangents for one segment of
 * a point list and passes them to Geometry.HermiteInterpolate.
 */
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using System.Linq;

public static class Interpolate
{
	/// <summary>
	/// xs must ascend. This is an iterator, so all work, including the tangent setup, runs only
	/// when the result is enumerated; Record takes First().
	/// </summary>
	public static IEnumerable<float> MonotonicCubic(float[] xs, float[] ys, params float[] x_interp) {
    int length = xs.Length;
    
		// Get consecutive differences and slopes
		float[] delta = new float[length - 1];
		float[] m = new float[length];
		for (int i = 0; i < length - 1; i++)
		{
			delta[i] = (ys[i + 1] - ys[i]) / (xs[i + 1] - xs[i]);
			if (i > 0)
			{
				// An interior tangent starts as the mean of its two neighbouring slopes, so slopes
				// 2 and 4 give 3. Each end tangent takes the one adjacent slope.
				m[i] = (delta[i - 1] + delta[i]) / 2f;
			}
		}
		
		// Get alpha and beta and fix values
		List<int> toFix = new List<int>();
		for (int i = 1; i < length - 1; i++)
		{
			// A change of slope sign marks a local extremum, so its tangent is flattened to stop
			// overshoot.
			if (delta[i] > 0 && delta[i - 1] < 0 || delta[i] < 0 && delta[i - 1] > 0)
			{
				toFix.Add(i);
			}
		}
		foreach (int i in toFix) m[i] = 0;
		m[0] = delta[0];
		m[length - 1] = delta[length - 2];
		toFix.Clear();
		for (int i = 0; i < length - 1; i++)
		{
			if (delta[i] == 0)
			{
				toFix.Add(i);
			}
		}
		foreach (int i in toFix)
		{
			m[i] = 0;
			m[i + 1] = 0;
		}
		float[] alpha = new float[length - 1]; float[] beta = new float[length - 1]; float[] dist = new float[length - 1]; float[] tau = new float[length - 1];
		for (int i = 0; i < length - 1; i++)
		{
			alpha[i] = m[i] / delta[i];
			beta[i] = m[i + 1] / delta[i];
			dist[i] = Mathf.Pow(alpha[i], 2.0f) + Mathf.Pow(beta[i], 2.0f);
			tau[i] = 3f / Mathf.Sqrt(dist[i]);
		}
		toFix.Clear();
		for (int i = 0; i < length - 1; i++)
		{
			// When alpha² + beta² exceeds 9, both tangents are scaled back onto radius 3. With
			// alpha = beta = 3, dist is 18 and tau is about 0.707, so each tangent becomes about
			// 2.12 times the slope.
			if (dist[i] > 9)
			{
				toFix.Add(i);
			}
		}
		foreach (int i in toFix)
		{
			m[i] = tau[i] * alpha[i] * delta[i];
			m[i + 1] = tau[i] * beta[i] * delta[i];
		}
		
		// Interpolate
		foreach (float x in x_interp)
		{
			// Picks the segment starting at the last knot ≤ x; an x past the final knot
			// extrapolates along the final segment.
			int i = xs.Length - 2;
      while(i >= 0)
      {
        if(xs[i] <= x)
        {
          break;
        }
        i--;
      }
			
			float h = xs[i + 1] - xs[i];
			float t = (x - xs[i]) / h;
			
			float t2 = Mathf.Pow(t, 2.0f);
			float t3 = Mathf.Pow(t, 3.0f);
			
			// Cubic Hermite basis on t; the tangents are multiplied by h because they are slopes
			// per unit x.
			float h00 = 2f * t3 - 3f * t2 + 1;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			
			yield return h00 * ys[i] + h10 * h * m[i] + h01 * ys[i+1] + h11 * h * m[i+1];
		}
	}		

  /// <summary>
  /// Blends points[i-1] to points[i] at f. Inner tangents follow the chord across neighbouring
  /// points, scaled to this segment's length. At a list end, the missing tangent is the other one
  /// reflected across the segment direction.
  /// </summary>
  public static Vector3 Hermite(int i, IList<Vector3> points, float f)
  {
    var lookD = (points[i] - points[i - 1]);
    var magnitudeD = lookD.magnitude;
    var preD = i > 1 ? (points[i] - points[i - 2]).normalized * magnitudeD : lookD; // pre-function goes in the same direction as i-1..i
    var postD = i + 1 < points.Count ? (points[i - 1] - points[i + 1]).normalized * magnitudeD : -lookD; // post goes in opposite direction to i..i+1
    if (i <= 1) // silly but it works!
      preD = postD - lookD.normalized * Vector3.Dot(lookD.normalized, postD) * 2;
    if (i + 1 >= points.Count)
      postD = preD - lookD.normalized * Vector3.Dot(lookD.normalized, preD) * 2;
    return Geometry.HermiteInterpolate(f, points[i - 1], preD, -postD, points[i]);
  }
}
