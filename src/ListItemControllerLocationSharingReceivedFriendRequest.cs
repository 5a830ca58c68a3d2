using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Row for an incoming friend request, with accept and reject buttons.
/// </summary>
public class ListItemControllerLocationSharingReceivedFriendRequest : MonoBehaviour {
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
		// This is cleared first so that presses arriving during re-init are ignored.
		isInitialized = false;
		
		fpUser = paramFPUser;
		
		labelUsername.text = LocalizationUtils.LocationSharingFriendRequest(fpUser.DisplayName.ToUpper());
		
		isInitialized = true;
	}
	
	public void HandleButtonPressAccept(){
		if(!isInitialized){return;}
		// The row is hidden right after the call, so the other button cannot also be pressed for
		// the same request.
		MenuControllerLocationSharingMenu.instance.TriggerAcceptFriendRequest(fpUser);
		//Update right away,just to prevent a in the meantime withdraw, server part should be protected anyway
		this.gameObject.SetActive(false);
	}
	
	public void HandlerButtonPressReject(){
		if(!isInitialized){return;}
		MenuControllerLocationSharingMenu.instance.TriggerRejectFriendRequest(fpUser);
		//Update right away,just to prevent a in the meantime accept, server part should be protected anyway
		
		this.gameObject.SetActive(false);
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
