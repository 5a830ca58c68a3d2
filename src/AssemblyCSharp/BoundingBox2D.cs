/*
 * Holds an axis-aligned rectangle on the ground plane, built from the x and z of 3D points or the
 * x and y of 2D points, and keeps four corner vectors in step with the bounds through SetCorners.
 * IsInBox tests a point against the bounds widened by a buffer, and IsOverlapping tests the
 * corners of each box against the other. The two conversion methods shift the box between screen
 * coordinates and a screen-centred origin.
 */
using System;
using System.Linq;
using UnityEngine;

namespace AssemblyCSharp
{
	[Serializable]
	public class BoundingBox2D
	{
		public float MinX {set;get;}
		public float MaxX {set;get;}
		public float MinY {set;get;}
		public float MaxY {set;get;}

		public Vector2 CornerTopLeft;
		public Vector2 CornerTopRight;
		public Vector2 CornerBottomLeft;
		public Vector2 CornerBottomRight;

		public BoundingBox2D(){}
		/// <summary>
		/// With an empty array the bounds stay 0 and the corners keep their default value, because
		/// SetCorners is skipped.
		/// </summary>
		public BoundingBox2D(Vector3[] points) {
			if (points.Length > 0) {
				MinX = points.Min (item => item.x);
				MinY = points.Min (item => item.z);
				MaxX = points.Max (item => item.x);
				MaxY = points.Max (item => item.z);
				SetCorners();
			}
		}
		
		public BoundingBox2D(Vector2[] points) {
			if (points.Length > 0) {
				MinX = points.Min (item => item.x);
				MinY = points.Min (item => item.y);
				MaxX = points.Max (item => item.x);
				MaxY = points.Max (item => item.y);
				SetCorners();
			}
		}

		
		private void SetCorners()
		{
			CornerBottomLeft = new Vector2(MinX,MinY);
			CornerTopLeft = new Vector2(MinX,MaxY);
			CornerBottomRight = new Vector2(MaxX,MinY);
			CornerTopRight = new Vector2(MaxX,MaxY);
		}

		public bool IsInBox(Vector2 point, float buffer)
		{
			bool result = false;
			// if we are within the box...
			if (point.x > (MinX-buffer) && point.x < (MaxX+buffer) && point.y > (MinY-buffer) && point.y < (MaxY+buffer))
			{
				result = true;
			}
			return result;
		}

		public bool IsOverlapping(BoundingBox2D box, float buffer)
		{
			bool result = false;
			// Checking one direction (us to them)
			if (IsInBox(box.CornerTopLeft,buffer))
			{
				result = true;
			}
			else if (IsInBox(box.CornerBottomLeft,buffer))
			{
				result = true;				
			}
			else if (IsInBox(box.CornerTopRight,buffer))
			{
				result = true;				
			}
			else if (IsInBox(box.CornerBottomRight,buffer))
			{
				result = true;				
			}
			// Checking other direction (them to us)
			else if ( box.IsInBox(this.CornerTopLeft,buffer))
			{
				result = true;				
			}
			else if (box.IsInBox(this.CornerBottomLeft,buffer))
			{
				result = true;				
			}
			else if (box.IsInBox(this.CornerTopRight,buffer))
			{
				result = true;				
			}
			else if (box.IsInBox(this.CornerBottomRight,buffer))
			{
				result = true;				
			}
			return result;

		}

		public void ConvertScreenToNguiCoordinates()
		{
 			// Screen.width / 2 is integer division: on a 1025-pixel screen it is 512, so MinX 600
 			// becomes 88.
 			MinX = MinX - Screen.width / 2;
			MaxX = MaxX - Screen.width / 2;
			MinY = MinY - Screen.height / 2;
			MaxY = MaxY - Screen.height / 2;
			this.SetCorners();
		}
		
		public void ConvertNguiToScreenCoordinates()
		{
 			MinX = MinX + Screen.width / 2;
			MaxX = MaxX + Screen.width / 2;
			MinY = MinY + Screen.height / 2;
			MaxY = MaxY + Screen.height / 2;
			this.SetCorners();
		}


	}
}
