/*
 * Shows one search result in the location-sharing menu as a user who can be sent a friend request.
 * InitMenuItems binds the FPUser and fills in the name. HandleButtonPressSendFriendRequest passes
 * that user to the menu controller, but only after initialisation. Start swaps in an optional icon
 * at half its native size and lets the toggle be deselected on phones.
 */
using UnityEngine;
using AssemblyCSharp;

public class ListItemControllerLocationSharingMenuSearchResultPotentialFriend : MonoBehaviour {
	public UIToggle listItemToggle;
	public UISprite listItemBg;
	public UISprite icon;
	[HideInInspector]
	public string targetSpriteName = string.Empty;
	public UISprite arrowIcon;
	
	private FPUser fpUser;
	public UILabel labelUsername;
	
	public Color listItemSelectedBgColor;
	public Color listItemDefaultColor;
	public Color listItemDisabledColor;
	
	private bool isInitialized;
	
	public void InitMenuItems(FPUser paramFPUser)
	{
		fpUser = paramFPUser;
		
		labelUsername.text = fpUser.DisplayName.ToUpper();
		
		// Until this is set, the send button is ignored, because fpUser would still be null.
		isInitialized = true;
	}
	
	public void HandleButtonPressSendFriendRequest()
	{
		if(!isInitialized){return;}
		MenuControllerLocationSharingMenu.instance.TriggerSendFriendRequest(fpUser);
	}
	
	void Awake()
	{
	}
	
	void Start () {
		if(targetSpriteName != string.Empty){
			icon.spriteName = targetSpriteName;
			icon.MakePixelPerfect();
			icon.width = Mathf.FloorToInt(icon.width*.5f);
			icon.height = Mathf.FloorToInt(icon.height*.5f);
		}
		
		if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone){
			listItemToggle.optionCanBeNone = true;
		}
	}
}
