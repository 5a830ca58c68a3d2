/*
 * Builds one toggle per activity of the chosen area by copying a template. Switching a toggle on
 * sets the shared current activity and logs a "SwitchActivity" analytics event. The same component
 * serves two layouts: in the selection menu it also shows localized labels and runs the caller's
 * callback, and in an inline strip the copies are resized and laid side by side.
 */
using UnityEngine;
using AssemblyCSharp;

public class ActivityToggle : MonoBehaviour 
{	
	#region Inspector variables
	public UISprite icon;
	public UIToggle toggle;

	[Header("ActivitySelectionMenu")]
	public UISprite icon2;
	public UILabel label1;
	public UILabel label2;
	#endregion

	MapActivity activity;

	#region private functions
	void Init(bool activitySelectionMenu, EventDelegate.Callback extraCallback, MapActivity activity_, int count, int index)
	{
		activity = activity_;
		
		string iconName = UITools.GetMapActivityIconName(activity);
		icon.spriteName = iconName;
		name = iconName;
		
		// This is a lifted nullable comparison, so with no current activity it is false and no
		// toggle starts on.
		toggle.value = activity == Terrascope.Instance.CurrentActivity;
		EventDelegate.Add(toggle.onChange, OnToggle);

		if (activitySelectionMenu) {
			EventDelegate.Add(toggle.onChange, extraCallback);
			string text = LocalizationUtils.MapActivityText(activity).ToUpper();
			label2.text = label1.text = text;
			icon2.spriteName = icon.spriteName;
		} else {
			UIWidget widget = GetComponent<UIWidget>();
			// Takes three times the template's width and splits it over count copies, then shifts
			// each copy right by its index. For example, width 60 with 2 activities gives copies
			// 90 wide at offsets 0 and 90 from the copied position.
			float size = widget.width * 3.0f / count;
			widget.width = Mathf.RoundToInt(size);
			widget.transform.localPosition += Vector3.right * (size * index);
		}
	}

	void OnToggle()
	{
		if(toggle.value) {
			// True only when no activity had been chosen before this one; the event reports it as
			// IsInitialState.
			bool startState = ! Terrascope.Instance.CurrentActivity.HasValue;
			Terrascope.Instance.CurrentActivity = activity;
			var parameters = new mixpanel.Value();
			parameters["Activity"] = activity.ToString();
			parameters["IsInitialState"] = startState;
			MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("SwitchActivity", parameters);
		}
	}
	#endregion
	#region public functions
	public static void InitActivityToggles(bool activitySelectionMenu, EventDelegate.Callback extraCallback, GameObject activityToggleTemplate, params GameObject[] otherObjectsToKeep)
	{
		MenuControllerKeyAltitudeMenu.PrepareTemplate(activityToggleTemplate, otherObjectsToKeep);
		
		var activities = UIMainController.instance.chosenArea.Activities;
		if (activities == null) {
			Debug.LogWarning("Map has no activities");
			return;
		}

		for (int i = 0; i < activities.Count; i++) {
			var copy = MenuControllerKeyAltitudeMenu.CopyTemplate(activityToggleTemplate).GetComponent<ActivityToggle>();
			copy.Init(activitySelectionMenu, extraCallback, activities[i], activities.Count, i);
		}
	}
	#endregion

}
