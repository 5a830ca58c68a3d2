using UnityEngine;

public class DrawDebug {

	/// <summary>
	/// The circle is flat in the XZ plane around position; the Y value stays at position.y.
	/// </summary>
	public static void DrawCircle (Vector3 position, float radius, int segmentCount, Color col)
	{
		// Calculate the angle between the points
		float angle = Mathf.PI * 2.0f / segmentCount;
		
		// Repeat once for each segment
		float currentAngle = 0.0f;
		
		// Only need to create 2D circles !
		Vector3 lastPosition = Vector3.zero;
		// Runs segmentCount + 1 times so the last vertex comes back to the first one and closes
		// the loop. A segmentCount of 0 makes the angle infinite.
		for(int i = 0; i <= segmentCount; ++i)
		{
			// Create a temporary vector which will hold the current position of the circle
			Vector3 vertex = new Vector3(Mathf.Sin(currentAngle), 0, Mathf.Cos(currentAngle)) * radius + position;
			
			
			// Make sure the vertex being drawn is not the first vertex (since we don't have anything to connect it to). 
			if(i > 0)
			{
				// Draw the debug line
				Debug.DrawLine(vertex, lastPosition, col);
			}
			
			// This vertex will now be stored as the lastPosition
			lastPosition = vertex;
			
			// Increase the angle so that it will draw the next part of the circle
			currentAngle += angle;
		}
	}

	public static void DrawBox(Bounds b, Color col)
	{
		Vector3 min = b.min;
		Vector3 max = b.max;
		// va..vd form the bottom face at min.y and ve..vh the top face; each pair vN and its
		// matching top vertex share x and z.
		var va = new Vector3(min.x, min.y, min.z);
		var vb = new Vector3(min.x, min.y, max.z);
		var vc = new Vector3(max.x, min.y, max.z);
		var vd = new Vector3(max.x, min.y, min.z);
		
		var ve = new Vector3(min.x, max.y, min.z);
		var vf = new Vector3(min.x, max.y, max.z);
		var vg = new Vector3(max.x, max.y, max.z);
		var vh = new Vector3(max.x, max.y, min.z);

		Debug.DrawLine(va, vb, col);
		Debug.DrawLine(vb, vc, col);
		Debug.DrawLine(vc, vd, col);
		Debug.DrawLine(vd, va, col);
		
		Debug.DrawLine(ve, vf, col);
		Debug.DrawLine(vf, vg, col);
		Debug.DrawLine(vg, vh, col);
		Debug.DrawLine(vh, ve, col);
		
		Debug.DrawLine(va, ve, col);
		Debug.DrawLine(vb, vf, col);
		Debug.DrawLine(vc, vg, col);
		Debug.DrawLine(vd, vh, col);

	}	public static void DrawRect(Bounds bounds, float posY, Color col)
	{
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		max.y = posY;
		var va = new Vector3(min.x, max.y, min.z);
		var vb = new Vector3(min.x, max.y, max.z);
		var vc = new Vector3(max.x, max.y, max.z);
		var vd = new Vector3(max.x, max.y, min.z);

		
		Debug.DrawLine(va, vb, col);
		Debug.DrawLine(vb, vc, col);
		Debug.DrawLine(vc, vd, col);
		Debug.DrawLine(vd, va, col);
	}
	
	/// <summary>
	/// Two lines through pos of length 2*radius, along X and Z; nothing is drawn along Y.
	/// </summary>
	public static void DrawCross(Vector3 pos, float radius, Color col)
	{
		var r1 = new Vector3(radius, 0f, 0f);
		var r2 = new Vector3(0f, 0f, radius);
		Debug.DrawLine(pos-r1, pos+r1, col);
		Debug.DrawLine(pos-r2, pos+r2, col);
	}
}
