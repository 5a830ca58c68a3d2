/*
 * Lifts a ground-plane point to a 3D model point by taking its height from the terrain, with the
 * plane's y becoming z.
 */
using UnityEngine;

public class CoordinateGeometryBase
{
	public static Vector3 PlaneToModel(Vector2 planePoint, bool surface, IMapDataInterface terrain)
	{
		return PlaneToModel (planePoint.x, planePoint.y, surface, terrain);
	}
	
	public static Vector3 PlaneToModel(float x, float z, bool surface, IMapDataInterface terrain)
	{
		float y = terrain.GetAltitude(x,z,surface);
		return new Vector3(x,y,z);
	}
}
