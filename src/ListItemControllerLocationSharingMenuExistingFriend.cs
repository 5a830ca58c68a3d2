/*
 * Drives one row of the friend list in the location-sharing menu: it shows a friend's name, last
 * known resort and how long ago they last broadcast, and it passes eye-toggle and delete actions
 * on to MenuControllerLocationSharingMenu. InitMenuItems binds the row to an FPUser and caches the
 * matching Person from PeopleManager. Update then refreshes the broadcast label from that cached
 * Person every frame. The isInitialized flag and initTime keep toggle events that fire during
 * setup, or within one second of it, from reaching the menu controller.
 */
using System;
using UnityEngine;
using AssemblyCSharp;

public class ListItemControllerLocationSharingMenuExistingFriend : MonoBehaviour {
	public UIToggle listItemToggle;
	public UISprite listItemBg;
	public UIToggle eyeToggle;
	public UISprite icon;
	[HideInInspector]
	public string targetSpriteName = string.Empty;
	public UISprite arrowIcon;
	
	[HideInInspector]
	public FPUser fpUser;
	public UILabel labelUsername;
	public UILabel labelLastKnownResort;
	public UILabel labelBroadcastInfo;
	
	public Color listItemSelectedBgColor;
	public Color listItemDefaultColor;
	public Color listItemDisabledColor;
	
	public GameObject iconBroadcastingOn;
	public GameObject iconBroadcastingOff;
	private bool isInitialized;
	
	private float initTime;
	
	private Person targetPerson;
	
	public void InitMenuItems(FPUser paramFPUser, string lastKnownResort,string broadcastInfo)
	{
		// Cleared during setup so that, if setting eyeToggle.value below fires an already
		// registered handler, HandleEyeTogglePress returns early instead of forwarding a change
		// the user never made.
		isInitialized = false;
		
		fpUser = paramFPUser;
		
		labelUsername.text = fpUser.DisplayName.ToUpper();
		labelLastKnownResort.text = lastKnownResort;
		labelBroadcastInfo.text = broadcastInfo;
		
		// The cached Person stays null when the id is not in People, and then Update and the
		// eye-toggle restore are both skipped.
		PeopleManager.instance.People.TryGetValue(fpUser.Id, out targetPerson);
		
		if(targetPerson != null){
			eyeToggle.value = targetPerson.userEnabledReceivingFromThisPerson;
			Debug.Log("InitMenuItems(): targetPerson.broadcastingDisplayStatus:" + targetPerson.broadcastingDisplayStatus);
			UpdateBroadcastInfoLabel(targetPerson);
		}
		
		// Restarts the one-second grace period that HandleEyeTogglePress checks.
		initTime = Time.time;
		
		// Clearing before adding keeps a reused row from collecting a second handler on every
		// InitMenuItems call.
		eyeToggle.onChange.Clear();
		eyeToggle.onChange.Add(new EventDelegate(this,"HandleEyeTogglePress"));
		iconBroadcastingOn.SetActive(false);
		iconBroadcastingOff.SetActive(true);
		
		isInitialized = true;
	}
	
	void Update()
	{
		// Uses the Person cached by InitMenuItems, so a row that was never initialised does
		// nothing here.
		if(targetPerson != null){
			UpdateBroadcastInfoLabel(targetPerson);
		}
	}
	
	public void UpdateBroadcastInfoLabel(Person targetPerson)
	{
		if(targetPerson == null)
			return;
		
		// Stays false when the text is not regenerated, so on those frames the off icon is shown
		// next to the stored status text.
		bool isWorkingBroadcast = false;
		//Regenerate text only if target freq has passed
		if(targetPerson.lastMarkerPosUpdatedTime != 0
		   && Time.time > targetPerson.lastMarkerPosUpdatedTime + PubnubLocationSharingController.instance.broadcastingInterval
		){
			// The text is rebuilt from the wall-clock gap since latestBroadcastDate. A gap under
			// one second, or a negative one, counts as live broadcasting.
			TimeSpan timeDeltaSinceLastBroadcast = System.DateTime.Now-targetPerson.latestBroadcastDate;
			
			string targetDisplayString = string.Empty;
			
			if(System.DateTime.Now == targetPerson.latestBroadcastDate || timeDeltaSinceLastBroadcast < (new TimeSpan(0,0,0,1)) 
			){
				isWorkingBroadcast = true;
				targetDisplayString = LocalizationUtils.LocationSharingStatusBroadcast;
				iconBroadcastingOn.SetActive(true);
				iconBroadcastingOff.SetActive(false);
			}else{//Fall back
				isWorkingBroadcast = false;
				iconBroadcastingOff.SetActive(true);
				
				// Zero units are skipped. For example, 1 day 2 h 0 min 5 s produces the day, hour
				// and seconds labels followed by the "ago" label, and the minutes label is left
				// out.
				if(timeDeltaSinceLastBroadcast.Days > 0){//Check for days
					targetDisplayString += LocalizationUtils.LabelDaysAbbr(timeDeltaSinceLastBroadcast.Days)+" ";
				}
				
				if(timeDeltaSinceLastBroadcast.Hours > 0){//2019-07-29: Piste Editor: Reusing translation for hr, no specific long versions: elements/utils.general.label.properties
					targetDisplayString += LocalizationUtils.LabelHoursAbbr(timeDeltaSinceLastBroadcast.Hours)+" ";
				}
				
				if(timeDeltaSinceLastBroadcast.Minutes > 0){//2019-07-29: Piste Editor: Reusing translation for min, no specific long versions: elements/utils.general.label.properties
					targetDisplayString += LocalizationUtils.LabelMinutesAbbr(timeDeltaSinceLastBroadcast.Minutes)+" ";
				}
				
				if(timeDeltaSinceLastBroadcast.Seconds > 0){//2019-07-29: Piste Editor: Reusing translation for sec, no specific long versions: elements/utils.general.label.properties
					targetDisplayString += LocalizationUtils.LabelSecondsAbbr(timeDeltaSinceLastBroadcast.Seconds)+" ";
				}
				
				if(targetDisplayString.Length > 0){//2019-07-29: Piste Editor: Reusing translation for ago, no specific long versions: elements/utils.general.label.properties
					targetDisplayString += LocalizationUtils.LabelAgo;
				}
			}
			
			// Stored on the shared Person rather than on the row, so later frames and other rows
			// for the same Person reuse the text until the interval passes again.
			targetPerson.broadcastingDisplayStatus = targetDisplayString;
		}
		
		labelBroadcastInfo.text = targetPerson.broadcastingDisplayStatus;
		
		if(isWorkingBroadcast){
			iconBroadcastingOn.SetActive(true);
			iconBroadcastingOff.SetActive(false);
		}else{
			iconBroadcastingOn.SetActive(false);
			iconBroadcastingOff.SetActive(true);
		}
	}
	
	public void HandleEyeTogglePress(){
		if(!isInitialized){return;}//Evaluate this goes throw before triggering comms
		if(Time.time < initTime+1f){return;}//Evaluate this goes throw before triggering comms
		
		Debug.Log("HandleEyeTogglePress(),value: "+UIToggle.current.value); //don't use eyeToggle.value
		// Reads the field's own toggle and not UIToggle.current, so the value always belongs to
		// this row.
		bool eyeValue = eyeToggle.value;
		
		MenuControllerLocationSharingMenu.instance.HandleEyeTogglePress(eyeValue, fpUser);
		
		Person targetPerson;
		// Looks the Person up again, because the cached field may be null or stale. The stored
		// flag is what InitMenuItems restores into the toggle later.
		PeopleManager.instance.People.TryGetValue(fpUser.Id, out targetPerson);
		
		if(targetPerson != null){
			targetPerson.userEnabledReceivingFromThisPerson = eyeValue;
		}
	}
	
	void Awake()
	{
		// Also starts the grace period before the first InitMenuItems.
		initTime = Time.time;
	}
	
	public void HandleButtonPressDeleteTrashCan(){
		if(!isInitialized){return;}
		MenuControllerOptionsDialogPopup.instance.ShowWithText(
			LocalizationUtils.LocationSharingRemoveFriendTitle
			,LocalizationUtils.LocationSharingRemoveFriendText(fpUser.DisplayName)
			,LocalizationUtils.LocationSharingRemoveCancel
			,LocalizationUtils.LocationSharingRemoveConfirm
			,new MenuControllerOptionsDialogPopup.DialogCallback(OnRemoveFriendDialogCallback)
			,false
			,false
		);
	}
	public void OnRemoveFriendDialogCallback(bool confirmChosen)
	{
		// Only the confirm choice removes the friend.
		if(!confirmChosen){
			return;
		}//Cancel was  pressed
		
		MenuControllerLocationSharingMenu.instance.TriggerRemoveFriend(fpUser);
	}
	
	void Start () {
		if(targetSpriteName != string.Empty){
			icon.spriteName = targetSpriteName;
			icon.MakePixelPerfect();
			// Halves the sprite's pixel-perfect size, rounding down: 64×33 becomes 32×16.
			icon.width = Mathf.FloorToInt(icon.width*.5f);
			icon.height = Mathf.FloorToInt(icon.height*.5f);
		}
		
		if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone){
			// On phones the toggle may end up with nothing selected.
			listItemToggle.optionCanBeNone = true;
		}
	}
}
