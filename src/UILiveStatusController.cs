/*
 * Adds UI behaviour around the live status controller's enabled flag: it opens and closes the
 * "live_status" status message and shows or hides the main menu's live status button. Start
 * subscribes to data updates and reapplies the current flag through the setter so its side effects
 * run once.
 */
using UnityEngine;


public class UILiveStatusController : MonoBehaviourSingleton<UILiveStatusController> {

	public bool LiveStatusEnabled
	{
		get { 
			return Terrascope.Instance.LiveStatusController.LiveStatusEnabled;
		}
		set{
			// Turning off closes any message; turning on while live status is available but has no
			// data yet shows the loading message before a fetch is forced.
			if(value==false){
				CloseMessage();
			} else if(Terrascope.Instance.LiveStatusController.IsLiveStatusAvailable() &&
				!Terrascope.Instance.LiveStatusController.IsDataRetrieved()){

				MonoBehaviourSingleton<UIStatusMessageController>.Instance.ShowMessage("live_status", 
					LocalizationUtils.MessageLiveStatusLoadingData, true);
			}

			Terrascope.Instance.LiveStatusController.LiveStatusEnabled = value;
			if(value){
				Terrascope.Instance.LiveStatusController.ForceRetrieveLiveStatus();
			}
		}
	}

	// Use this for initialization
	void Start () {
		Terrascope.Instance.LiveStatusController.dataUpdateDelegates += OnLiveStatusUpdate;

		// Self-assignment runs the setter, so the message and the forced fetch match the flag
		// already stored.
		LiveStatusEnabled = LiveStatusEnabled;
		RefreshLiveStatusButton();
	}

	private void RefreshLiveStatusButton(){
		LiveStatusButtonSetVisible(Terrascope.Instance.LiveStatusController.IsLiveStatusAvailable());
	}

	private void OnLiveStatusUpdate(LiveStatusController.ServerRequestStatus status){
		// A success, or any update that arrives while disabled, clears the message and rechecks
		// the button; any other result while enabled shows the could-not-update message.
		if(status == LiveStatusController.ServerRequestStatus.Success || !Terrascope.Instance.LiveStatusController.LiveStatusEnabled){
			CloseMessage();
			RefreshLiveStatusButton();
		}else{
			MonoBehaviourSingleton<UIStatusMessageController>.Instance.ShowMessage("live_status", 
				LocalizationUtils.MessageLiveStatusCouldntBeUpdated, false);
		}
		
	}

	private void LiveStatusButtonSetVisible(bool isVisible){
		MenuControllerMapMainMenu.instance.LiveSatusButtonSetVisible(isVisible);
	}

	private void CloseMessage(){
		MonoBehaviourSingleton<UIStatusMessageController>.Instance.CloseMessage("live_status");
	}
}
