using UnityEngine;

public class ApplyColor : MonoBehaviour
{
	/// <summary>
	/// A value of the scheme's colour enum (e.g. FMColorScheme.ColorType).
	/// </summary>
	public int color;

	/// <summary>
	/// Keeps the widget's own alpha instead of the scheme colour's.
	/// </summary>
	public bool keepAlpha = true;

	void Start()
	{
		DoApplyColor();
	}

	public void DoApplyColor()
	{
		AppColorBase scheme = CurrentApplicationInfo.GetColorScheme<AppColorBase>();
		UIWidget widget = GetComponent<UIWidget>();
		if (scheme == null || widget == null)
		{
			return;
		}

		Color newColor = scheme.GetColor(color);
		if (keepAlpha)
		{
			newColor.a = widget.color.a;
		}
		widget.color = newColor;
	}
}
