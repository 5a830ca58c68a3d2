/*
 * On start, decides whether the chosen area needs an activity picked. With no activities it logs a
 * warning, and with exactly one it selects that one directly. With several, it opens a toggle
 * menu, but only in summer and only when nothing is chosen yet. The menu closes itself two seconds
 * after a toggle is switched on.
 */
using UnityEngine;
using System.Collections;

public class ActivitySelectionMenu : MonoBehaviour 
{
	#region Inspector variables
	public GameObject mainPanel;
	public GameObject activityToggleTemplate;
	public GameObject dialogTitle;
	public UITable table;
	#endregion

	#region MonoBehaviour
	void Start()
	{
		mainPanel.SetActive(false);

		var activities = UIMainController.instance.chosenArea.Activities;
		if (activities == null || activities.Count == 0) {
			Debug.LogWarning("Map has no activities");
			return;
		}

		if (activities.Count == 1) {
			Terrascope.Instance.CurrentActivity = activities[0];
			return;
		}

		if (!CurrentApplicationInfo.IsSummer) return;
		if (Terrascope.Instance.CurrentActivity.HasValue) return;

		ToggleMenu(true);

		ActivityToggle.InitActivityToggles(true, OnToggle, activityToggleTemplate, dialogTitle);
		table.Reposition();
	}

	void OnToggle()
	{
		// onChange also fires when a toggle is switched off, so only a toggle turning on starts
		// the delayed close.
		if (UIToggle.current.value) {
			StartCoroutine(CloseCo());
		}
	}

	IEnumerator CloseCo()
	{
		yield return new WaitForSeconds(2);
		ToggleMenu(false);
	}

	void ToggleMenu(bool show)
	{
		mainPanel.SetActive(show);
		if (show) {
			BlockerPanel.Instance.Show(false);
		} else {
			BlockerPanel.Instance.Hide();
		}
	}
	#endregion
}
