using UnityEngine;

/// <summary>
/// Call Begin at the start of OnGUI and End at its end; between them one GUI unit is guiScale
/// screen pixels.
/// </summary>
public static class GUIScaler
{
	/// <summary>
	/// Density that draws one unit per pixel.
	/// </summary>
	public const float kBaseDpi = 160f;

	public static Vector3 guiScale = Vector3.one;

	private static Matrix4x4 previousMatrix = Matrix4x4.identity;

	public static void Begin()
	{
		float scale = Screen.dpi > 0 ? Mathf.Max(1f, Screen.dpi / kBaseDpi) : 1f;
		guiScale = new Vector3(scale, scale, 1f);
		previousMatrix = GUI.matrix;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, guiScale);
	}

	public static void End()
	{
		GUI.matrix = previousMatrix;
	}
}
