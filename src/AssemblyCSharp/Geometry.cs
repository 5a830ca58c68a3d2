using UnityEngine;

namespace AssemblyCSharp
{
	public static class Geometry
	{
		/// <summary>
		/// The ground-plane part (x, z) of a model vector.
		/// </summary>
		public static Vector2 ToVectorXZ(this Vector3 v)
		{
			return new Vector2(v.x, v.z);
		}

		/// <summary>
		/// Returns the steepest angle in degrees, from 0 to 90, found by sampling the path about
		/// every sampleLength along the straight start-to-end distance. The result is never below
		/// the overall start-to-end gradient. Coincident ends return 0 without sampling.
		/// </summary>
		public static float GetMaxInterpolatedGradient(
				this Vector3[] points,
				float sampleLength = 30f
		)
		{
			Vector3 displacement = points[points.Length-1]-points[0];

			if(displacement.sqrMagnitude == 0f)
			{
				return 0f;
			}
			
			
			float maximumGradient = Geometry.GetAverageGradient(displacement);
			// Step in the spline parameter; with ends 100 apart and sampleLength 10 it is 0.1,
			// giving about nine samples. A sampleLength of zero makes the step 0 and the loop
			// never ends.
			float ratio = sampleLength/(points[points.Length-1]-points[0]).magnitude;

			float t = ratio;
			Vector3 currentPoint = points[0];
			while(t<1f)
			{
				Vector3 newPoint = Spline.InterpConstantSpeed((Spline.Path) points,t,EasingType.BounceEaseInEaseOut,true,true);
				Vector3 subDisplacement = newPoint-currentPoint;
				// A purely vertical step divides by zero, and Atan of infinity gives 90 degrees.
				float subGradient = (float) (System.Math.Atan(Mathf.Abs(subDisplacement.y)/new Vector2(subDisplacement.x,subDisplacement.z).magnitude)*Mathf.Rad2Deg);
				if(subGradient > maximumGradient)
				{
					maximumGradient = subGradient;
				}
				t += ratio;
				currentPoint = newPoint;
			}

			return maximumGradient;
		}
		
		public static float GetAverageGradient(Vector3 displacement)
		{
			if(displacement.sqrMagnitude == 0f)
			{
				return 0f;
			}
			// Angle of the rise over the horizontal run; a rise of 10 over a run of 10 gives 45
			// degrees.
			float averageGradient = (float) (System.Math.Atan(Mathf.Abs(displacement.y)/new Vector2(displacement.x,displacement.z).magnitude)*Mathf.Rad2Deg);
			return averageGradient;
		}

		/*
		 * An implementation of an InterTangentNormalisedHermite interpolator.
		 * t							- the parameter of interpolation - range should be 0 to 1 (inclusive)
		 * p0 m0						- the first known point in the sequence and the starting tangent
		 * m1 p1						- the last known point in the sequence, and the ending tangent
		 */
		public static Vector3 HermiteInterpolate(
				float t,
				Vector3 p0,
				Vector3 m0,
				Vector3 m1,
				Vector3 p1
		)
		{
			float t2 = t*t;
			float t3 = t2*t;
			
			float h00 = 2f*t3 - 3f*t2 + 1f;
			float h10 = t3 - 2f*t2 + t;
			float h01 = t3 - t2; 
			float h11 = -2f*t3 + 3f*t2;
			
			return h00*p0 + h10*m0 + h01*m1 + h11*p1;
		}

		/*
		 * An implementation of an InterTangentNormalisedHermite interpolator.
		 * t							- the parameter of interpolation - range should be 0 to 1 (inclusive)
		 * p0 m0						- the first known point in the sequence and the starting tangent
		 * m1 p1						- the last known point in the sequence, and the ending tangent
		 */
		public static float HermiteInterpolate(
				float t,
				float p0,
				float m0,
				float m1,
				float p1
		)
		{
			float t2 = t*t;
			float t3 = t2*t;
			
			float h00 = 2f*t3 - 3f*t2 + 1f;
			float h10 = t3 - 2f*t2 + t;
			float h01 = t3 - t2; 
			float h11 = -2f*t3 + 3f*t2;
			
			return h00*p0 + h10*m0 + h01*m1 + h11*p1;
		}
	}
}
