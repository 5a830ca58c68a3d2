// Stand-in for NGUI: UISlider, a progress bar the user can drag.
using UnityEngine;

public class UISlider : UIProgressBar
{
	/// <summary>Sets the value from a drag over the background (delta in UI units).</summary>
	protected virtual void OnDrag(Vector2 delta)
	{
		if (!enabled || mBG == null) return;
		float size = isHorizontal ? mBG.width : mBG.height;
		if (size <= 0f) return;
		float d = (isHorizontal ? delta.x : delta.y) / size;
		value = mValue + (isInverted ? -d : d);
	}
}
