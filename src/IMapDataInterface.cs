/*
 * Returns the altitude at an x, z position, surface or not.
 */
using UnityEngine;

public interface IMapDataInterface
{
	float GetAltitude(float x, float z, bool isSurface);
}
