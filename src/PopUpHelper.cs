using AssemblyCSharp;
using UnityEngine;

public static class PopUpHelper
{
	public enum ShowPosition
	{
		Above,
		Below
	}

	/// <summary>
	/// Centres the popup (width and height in screen pixels) above or below screenTarget; when
	/// keepOnScreen, it is pushed back inside the screen, at least the popup's edge offsets from
	/// each side. The result goes to the object's local position in UI pixels, counted from the
	/// screen centre.
	/// </summary>
	public static void PositionPopUp(GameObject popUpObject, IPopUp popUp, Vector2 screenTarget, float width, float height, bool keepOnScreen, ShowPosition position)
	{
		float x = screenTarget.x;
		float y = position == ShowPosition.Above ? screenTarget.y + height * 0.5f : screenTarget.y - height * 0.5f;

		if (keepOnScreen)
		{
			float edgeX = popUp != null ? popUp.screenEdgeOffsetX : 0f;
			float edgeY = popUp != null ? popUp.screenEdgeOffsetY : 0f;
			x = Clamp(x, edgeX + width * 0.5f, Screen.width - edgeX - width * 0.5f);
			y = Clamp(y, edgeY + height * 0.5f, Screen.height - edgeY - height * 0.5f);
		}

		float ratio = 1f;
		if (DisplaySize.instance != null && DisplaySize.instance.ratio > 0)
		{
			ratio = DisplaySize.instance.ratio;
		}

		Vector3 local = popUpObject.transform.localPosition;
		local.x = Mathf.Round((x - Screen.width * 0.5f) * ratio);
		local.y = Mathf.Round((y - Screen.height * 0.5f) * ratio);
		popUpObject.transform.localPosition = local;
	}

	/// <summary>
	/// A popup wider than the room left is centred.
	/// </summary>
	private static float Clamp(float value, float min, float max)
	{
		if (min > max)
		{
			return (min + max) * 0.5f;
		}
		return Mathf.Clamp(value, min, max);
	}
}
