/*
 * Shows a lift's or piste's live opening state on a label and refreshes it from the openings
 * controller once a minute. The id must be supplied through SetId. Status text and colour follow
 * the controller's result. The "opening in N minutes" line and its separator appear only for valid
 * data with a non-negative minute count.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;
using SimpleJSON;

public class TordelorOpeningUI : MonoBehaviour
{
	#region Data
	public enum OpeningType
	{
		Lift, Piste
	}
	#endregion

	#region Variables
	public TordelorOpeningsInfoController controller;
	public OpeningType type;
	#endregion
	string id;
	public bool showWorkHours;

	public bool hasTimeInfoLabel = true;

	#region Inspector variables
	public UILabel labelWorkHours;
	public UILabel labelStatus;
	public UILabel labelTimeInfo;
	public GameObject labelTimeInfoSeparator;
	#endregion

	#region Private variables
	float timeTillUpdate;
	#endregion

	#region public functions
	public void SetId(string id_)
	{
		this.id = id_;
		// Zeroing the timer makes the next Update refresh immediately instead of waiting out the
		// current minute.
		this.timeTillUpdate = 0.0f;
	}
	#endregion

	#region MonoBehaviour
	void Update()
	{
		timeTillUpdate -= Time.deltaTime;
		if (timeTillUpdate < 0.0f) {
			// The timer is reset before the id check, so a missing id is logged at most once a
			// minute.
			timeTillUpdate = 60.0f;
			if (string.IsNullOrEmpty(id)) {
				Debug.LogError("Id for " + type + " is not set", this);
				return;
			}
			bool open = false; int openingInNMinutes = 0;
			bool validData = type == OpeningType.Lift ? controller.GetLiftStatus(id, out open, out openingInNMinutes) : controller.GetPisteStatus(id, out open, out openingInNMinutes);
			if (type == OpeningType.Lift && showWorkHours) {
				labelWorkHours.text = controller.GetLiftWorkHours(id);
			}
			// The controller reports -1 when no opening is pending, which hides the time info.
			bool validTimeInfo = openingInNMinutes >= 0;

			if(hasTimeInfoLabel)
			{
				labelTimeInfo.gameObject.SetActive(validData && validTimeInfo);
			
				//Hide separator label when there is no time info
				labelTimeInfoSeparator.SetActive(validData && validTimeInfo);
			}

			var scheme = CurrentApplicationInfo.GetColorScheme<TordelorColorScheme>();
			if (!validData) {
				labelStatus.text = LocalizationUtils.StatusNotAvailable;
				labelStatus.color = scheme.statusNotAvailable;
			} else {
				labelStatus.text = LocalizationUtils.Status(open);
				labelStatus.color = open ? scheme.statusOpen : scheme.statusClosed;
				if(hasTimeInfoLabel)
				{
					if (validTimeInfo) {
						labelTimeInfo.text = LocalizationUtils.OpeningInNMinutes(openingInNMinutes);
					}
				}
			}
		}
	}
	#endregion
}
