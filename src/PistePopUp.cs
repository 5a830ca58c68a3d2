/*
 * Shows a piste or route popup with a title, properties, activity icon, loved and done toggles,
 * rating, social bar and coloured action buttons. Init wraps the object in a matching proxy, gives
 * that proxy to the flythrough and profile click handlers, and logs analytics events. Show then
 * fills every widget from the proxy in its menu colour. The navigation buttons hide the popup
 * before opening the comments menu or details menu, or snapping the camera; the toggles write
 * straight to the proxy. Format is empty, so a point-based call changes nothing here.
 */
using UnityEngine;
using System;
using AssemblyCSharp;

public class PistePopUp : MenuController, IPopUp {
				
	[Header("Popup Properties")]
	public UILabel labelTitle;
	public UILabel labelPopupProperties;
	public UISprite subHeaderBg;
	public UISprite subHeaderSeparator;
	public UISprite activityIcon;
	public UIScrollView contentsScrollview;
	
	public UIToggle toggleLovedIt;
	public UIToggle toggleDoneIt;
	
	public UIButton buttonFlythrough;
	public UIButton buttonProfile;
	public UIButton buttonLocate;
	public UIButton buttonMoreInfo;
	public FlythroughClickHandler flyClickHandler;
	public ProfileClickHandler profileClickHandler;
	
	public HeaderIconController headerIconController;
		
	public RatingStarsController ratingStarsController;
	
	public SocialBarControllerSpeechBubble socialBarControllerSpeechBubble;
	
	private IManagedObjectUIProxy managedObject;
	
	public UITexture skullIcon;
	
	public float screenEdgeOffsetX{get;set;}
	public float screenEdgeOffsetY{get;set;}
	
	public bool IsActive{get{return gameObject.activeSelf;}}
	
	/// <summary>
	/// Init must run before Show and the scroll methods, which read managedObject. Only
	/// PisteManagedObject and RouteManagedObject are wrapped; any other type logs an error and
	/// leaves the proxy null.
	/// </summary>
	public void Init(object mo){
		if(mo is PisteManagedObject){
			managedObject = new PisteManagedObjectProxy(mo as PisteManagedObject);
		}else if(mo is RouteManagedObject){
			managedObject = new RouteManagedObjectProxy(mo as RouteManagedObject);
		}else{
			Debug.LogError ("Unknown object type: " + mo.GetType());
			managedObject = null;
		}
		
		flyClickHandler.ManagedObject = managedObject;
		profileClickHandler.ManagedObject = managedObject;
		
		// Records the route name, freeride flag and activity for the open event, then increments
		// an overall counter and a per-activity counter.
		mixpanel.Value areaDetails = new mixpanel.Value();
		areaDetails["RouteName"] = managedObject.Name;
		areaDetails["IsFreeride"] = managedObject.IsOffPiste;
		areaDetails["Activity"] = Terrascope.Instance.CurrentActivity.ToString();
		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PageOpenedRoutePopup", areaDetails);	
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_Increment("PageOpenedRoutePopup");
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_Increment("PopupRoutes"+Terrascope.Instance.CurrentActivity.ToString()+"Opened");	
		
		// The tracked text has the form area/activity/name and is passed to People_Union under
		// RoutesUsedList.
		string trackedText = UIMainController.instance.chosenArea.CountryArea.ToString() + "/" + Terrascope.Instance.CurrentActivity.ToString() + "/" + managedObject.Name;
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_Union("RoutesUsedList", trackedText );	
	}
	
	private void InitData(Color mainColor){		
		labelTitle.text = managedObject.Name.ToUpper();
		labelPopupProperties.text = managedObject.PopupProperties;
		
		// The activity icon is replaced only when an activity is set; otherwise the previous
		// sprite stays.
		if (Terrascope.Instance.CurrentActivity.HasValue)
			activityIcon.spriteName = UITools.GetMapActivityIconName(Terrascope.Instance.CurrentActivity.Value);
		
		toggleLovedIt.value = managedObject.LovedIt;
		toggleDoneIt.value = managedObject.DoneIt;
		
		subHeaderBg.color = subHeaderSeparator.color = mainColor;
				
		// The separator takes the main colour and is shown only for dashed-colour objects.
		subHeaderSeparator.gameObject.SetActive(managedObject.IsDashedColor);
						
		UITools.SetButtonColors(buttonFlythrough, mainColor, true);
		UITools.SetButtonColors(buttonProfile, mainColor, true);
		UITools.SetButtonColors(buttonLocate, mainColor, true);	
		UITools.SetButtonColors(buttonMoreInfo, mainColor, true);	
		
		// A missing rating shows as zero stars.
		ratingStarsController.Init(managedObject.Rating.HasValue ? managedObject.Rating.Value : 0, Color.white);
		
		socialBarControllerSpeechBubble.InitItem(managedObject);
		
		// Resets the scroll view so each showing starts from its reset position.
		contentsScrollview.ResetPosition();
	}
	
	public void Format (Vector3 modelPoint, object dataObject)
	{
		
	}
	
	public override void ScrollInAndShow ()
	{
		UIMainController.instance.CloseOpenMenu(false);
		// Highlighting goes through the proxy's selectable, and ScrollOutToTop clears it the same
		// way.
		managedObject.GetISelectable().Highlight(true);
		
		ScrollInFromTop(false);
	}
	
	public override void ScrollOutToTop (bool resetToOffscreenPosFirst = true)
	{
		managedObject.GetISelectable().Highlight(false);
		base.ScrollOutToTop (resetToOffscreenPosFirst);
	}
	
	public override void Show (){
		base.Show ();
		FMMapUIController.instance.HideAllKeys();
		UIMainController.instance.SetCurrentPage(this);
		// Widgets are filled on every Show rather than in Init, so toggles and rating read the
		// proxy's current values.
		InitData(managedObject.MenuColor);
	}
	
	public void HandleClosePopupButtonClick(){
		ScrollOutToLeft(false);
		Terrascope.Instance.HidePopUp();
	}
	
	public void HandleButtonPressShowCommentsMenu(){
		// On desktop the comments menu slides in from the right; elsewhere it slides in from the
		// left. In both cases the popup closes before the menu items are filled.
		if(DisplayManager.instance.Device == DisplayManager.DeviceType.Desktop){
			MenuControllerCommentsMenu.instance.ScrollInFromRight();
			HandleClosePopupButtonClick();
		}else{
			MenuControllerCommentsMenu.instance.ScrollInFromLeft(true);
			HandleClosePopupButtonClick();
		}
		
		// The explicit cast throws InvalidCastException if the proxy does not implement
		// ICommentableObject.
		MenuControllerCommentsMenu.instance.InitMenuItems((ICommentableObject)managedObject);
	}
	
	public void LovedItToggleButtonPressed(){
		// UIToggle.current is the toggle raising this callback, so its new value goes straight to
		// the proxy.
		managedObject.LovedIt = UIToggle.current.value;
	}
	
	public void SkiedItToggleButtonPressed(){
		managedObject.DoneIt = UIToggle.current.value;
	}
	
	public void OnButtonPressInfo(){
		Terrascope.Instance.HidePopUp();
		MenuControllerPisteDetailsMenu.instance.SetDetails(managedObject, false);
		UIMainController.instance.SwitchToMenu(MenuControllerPisteDetailsMenu.instance);					
	}
	
	public void OnClickLocationButton(){
		Terrascope.Instance.HidePopUp();
		managedObject.SnapToStandardView();
	}
}
