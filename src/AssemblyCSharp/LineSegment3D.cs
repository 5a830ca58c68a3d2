/*
 * Measures a segment between two points with y as height: horizontal length over x and z, full
 * length, rise, and slope angle in degrees.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
	public class LineSegment3D
	{
		public LineSegment3D(Vector3 startPoint, Vector3 endPoint)
		{
			StartPoint = startPoint;
			EndPoint = endPoint;
		}

		public Vector3 StartPoint { get; set; }

		public Vector3 EndPoint { get; set; }

		public Vector3 Displacement { get { return EndPoint - StartPoint; } }

		public float Length2D
		{
			get
			{
				return (new Vector2(EndPoint.x - StartPoint.x, EndPoint.z - StartPoint.z)).magnitude;
			}
		}

		public float Length3D
		{
			get
			{
				return Displacement.magnitude;
			}
		}

		public float Ascent
		{
			get
			{
				return EndPoint.y - StartPoint.y;
			}
		}

		public float Gradient
		{
			get 
			{ 
				return Ascent < 0.0f ? -AbsGradient : AbsGradient; 
			}
		}

		public float AbsGradient
		{
			get
			{
				// Angle of rise over horizontal run: 100 up over 100 across gives 45, and a zero
				// run gives 0 even for a vertical segment.
				return Length2D > 0.0f ? (float)(Math.Atan(Mathf.Abs(Ascent) / Length2D)) * Mathf.Rad2Deg : 0.0f;
			}
		}
	}
}
