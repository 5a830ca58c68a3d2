/*
 * Read-only position, rotation and look-at point.
 */
using UnityEngine;

public interface ITransform 
{
	Vector3 Position { get; }
	Quaternion Rotation { get; }
	Vector3 LookAt { get; }
}
