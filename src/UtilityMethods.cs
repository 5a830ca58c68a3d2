using UnityEngine;

/// <summary>
/// Whether a model-space point shows on the screen.
/// </summary>
public static class UtilityMethods
{
	/// <summary>
	/// True when the point projects in front of the camera and inside its pixel rectangle.
	/// </summary>
	public static bool IsOnScreen(Camera camera, Vector3 point)
	{
		if (camera == null)
		{
			return false;
		}
		Vector3 screen = camera.WorldToScreenPoint(point);
		return screen.z > 0f && screen.x >= 0f && screen.y >= 0f && screen.x <= Screen.width && screen.y <= Screen.height;
	}

	/// <summary>
	/// True when nothing hides the point from the main camera: it is in front of it and within
	/// its clipping range.
	/// </summary>
	public static bool IsPointVisible(Vector3 point)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return false;
		}
		Vector3 screen = camera.WorldToScreenPoint(point);
		return screen.z >= camera.nearClipPlane && screen.z <= camera.farClipPlane;
	}
}
