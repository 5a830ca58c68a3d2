/*
 * Fills one row of the recorded-track list from a TrackManagedObject and styles its icon and
 * toggles. InitItem picks the statistics for the speed and distance labels by season. Summer shows
 * average speed, ascent and total length, while other seasons show max speed, descent and descent
 * length, and the ruler icons swap places. Start applies targetSpriteName and the phone setting
 * once the row is live.
 */
using AssemblyCSharp;
using UnityEngine;

public class ListItemControllerTrackMenu : MonoBehaviour {

	public UIToggle listItemToggle;
	public UISprite listItemBg;
	public UIToggle sliderToggle;
	public UIButton upgradeButton;

	public UISprite icon;
	public UISprite arrowIcon;
	public int listItemIndex;
	public long trackId;
	public UILabel labelName;
	public UILabel labelDate;
	public UILabel labelLocation;
	public UILabel labelSpeed;
	public UILabel labelDistanceVertical;
	public UILabel labelDistanceHorizontal;

	public UISprite iconLeft;
	public UISprite iconMiddle;

	public bool hasToBeBought;
	public Color listItemSelectedBgColor;
	public Color listItemDefaultColor;
	public Color listItemDisabledColor;

	public string targetSpriteName = string.Empty; 
	
	public void InitItem(TrackManagedObject trackObject)
	{	
		TrackData track = trackObject.Track;
		trackId = trackObject.Track.Id;

		labelName.text = UIMainController.AbbreviateTextAsNeeded(track.Name.ToUpper());

		labelDate.text = track.Display_Day + " " + track.Display_Month;
		
		// The slider mirrors whether the track is enabled.
		sliderToggle.value = trackObject.Enabled;
		if( CurrentApplicationInfo.IsSummer)
		{
			labelSpeed.text 				= track.GetDisplay_AverageSpeed(true, true);
			labelDistanceHorizontal.text	= track.GetDisplay_VerticalAscent(true, true);
			labelDistanceVertical.text		= track.GetDisplay_TotalLength(true, true);
			iconLeft.spriteName = "ruler_horizontal_small";
			iconMiddle.spriteName= "ruler_vertical_small";
		}
		else{	
			labelSpeed.text 				= track.GetDisplay_MaxSpeedCorrected(true, true);
			labelDistanceVertical.text 		= track.GetDisplay_VerticalDescent(true, true);
			labelDistanceHorizontal.text 	= track.GetDisplay_DescentLength(true, true);
			iconLeft.spriteName = "ruler_vertical_small";
			iconMiddle.spriteName= "ruler_horizontal_small";
		};
	}

	private void Start()
	{
		if(targetSpriteName != string.Empty)
		{
			icon.spriteName = targetSpriteName;
			icon.MakePixelPerfect();
			// The sprite is made pixel-perfect and then halved, rounding down, e.g. 45x30 becomes
			// 22x15.
			icon.width = Mathf.FloorToInt(icon.width * 0.5f);
			icon.height = Mathf.FloorToInt(icon.height * 0.5f);
		}

		if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone){
			listItemToggle.optionCanBeNone = true;
		}
	}
	
	private void ChangeLookBasedOnBoughtState()
	{
		// A row that must be bought shows the upgrade button instead of the slider, a fully
		// transparent background, disabled colors and an inactive toggle. An owned row gets an
		// opaque background and default colors. The RGB comes from listItemSelectedBgColor in both
		// cases, and only the alpha differs.
		upgradeButton.gameObject.SetActive(hasToBeBought);
		sliderToggle.gameObject.SetActive(!hasToBeBought);
		Color newBgColor = listItemSelectedBgColor;
		if(hasToBeBought){
			listItemBg.color = new Color(newBgColor.r, newBgColor.g, newBgColor.b, 0.0f);
			icon.color = listItemDisabledColor;
			arrowIcon.color = listItemDisabledColor;
		}
		else{
			listItemBg.color = new Color(newBgColor.r, newBgColor.g, newBgColor.b, 1.0f);
			icon.color = listItemDefaultColor;
			arrowIcon.color = listItemDefaultColor;
		}
		listItemToggle.enabled = !hasToBeBought;
	}
}
