using UnityEngine;

public static class NGUIUtilities
{
	/// <summary>
	/// NGUI puts (0, 0) in the middle of the screen; the screen puts it bottom left.
	/// </summary>
	public static Vector2 NguiToScreen(Vector2 nguiPosition)
	{
		return new Vector2(nguiPosition.x + Screen.width * 0.5f, nguiPosition.y + Screen.height * 0.5f);
	}
}
