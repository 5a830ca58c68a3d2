/*
 * Shows one outgoing friend request in the location-sharing menu. InitMenuItems fills in the
 * recipient's upper-cased name and the given status text. Start optionally swaps in an icon,
 * scaled to half its pixel-perfect size and rounded down. On phones it also allows the row's
 * toggle to be left unselected.
 */
using UnityEngine;
using AssemblyCSharp;


public class ListItemControllerLocationSharingSentFriendRequest : MonoBehaviour {
	public UIToggle listItemToggle;
	public UISprite listItemBg;
	public UISprite icon;
	[HideInInspector]
	public string targetSpriteName = string.Empty;
	public UISprite arrowIcon;
	
	private FPUser fpUser;
	public UILabel labelUsername;
	public UILabel labelStatus;
	
	public Color listItemSelectedBgColor;
	public Color listItemDefaultColor;
	public Color listItemDisabledColor;
	
	public void InitMenuItems(FPUser paramFPUser, string status)
	{
		fpUser = paramFPUser;
		
		labelUsername.text = fpUser.DisplayName.ToUpper();
		
		labelStatus.text = status;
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
