/*
 * Shows the selected map activity as an icon. It polls the shared current activity every frame and
 * redraws only when the value differs from the last one it applied.
 */
using UnityEngine;
using AssemblyCSharp;

public class ActivityButtonIcon : MonoBehaviour 
{
	#region Inspector variables
	public UISprite background;
	public UISprite icon;
	#endregion

	MapActivity? lastActivity = null;

	#region MonoBehaviour
	private void Start()
	{
		Apply(Terrascope.Instance.CurrentActivity);
	}

	private void Update()
	{
		var current = Terrascope.Instance.CurrentActivity;
		if (lastActivity != current) 
		{
			Apply(current);
		}
	}
	#endregion

	#region Private
	void Apply(MapActivity? activity)
	{
		// With no activity, the background becomes fully transparent and the icon keeps its
		// previous sprite.
		background.alpha = activity.HasValue ? 1 : 0;
		if (activity.HasValue) {
			icon.spriteName = UITools.GetMapActivityIconName(activity.Value);
		}
		lastActivity = activity;
	}
	#endregion
}
