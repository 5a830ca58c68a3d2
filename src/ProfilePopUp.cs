/*
 * Shows a profile popup for either a piste or route proxy or a track. Init and Format store the
 * object through two as-casts, one into each field, and the methods branch on whichever field is
 * non-null, checking the proxy first. Show logs an analytics event, activates the popup, reformats
 * from the stored target and starts a one-frame coroutine that places the popup above the target's
 * screen point. On the first showing only, it also builds a gradient texture from the material's
 * colours. Format clears the value labels, colours the listed sprites and buttons, and wires the
 * flythrough and profile handlers. Scrolling out to the top removes the highlight and hides the
 * profile once per showing.
 */
using UnityEngine;
using System.Collections;
using System;
using AssemblyCSharp;

/// <summary>
/// Profile pop up.
/// </summary>
public class ProfilePopUp : MenuController, IPopUp {
		
	private IManagedObjectUIProxy managedObject;
	private TrackManagedObject managedTrack;
	
	[Header("ProfilePopUp")]
	public UISprite[] spritesToBeColoredInPistedColor;
	public UIButton[] buttonsToBeColoredInPistedColor;
	public GameObject subheaderSeparatorLineFreeride;
	
	public Material gradientColorsMaterial;
	public UITexture gradientUITexture;
	/// <summary>
	/// Set when ScrollOutToTop asks the profile manager to hide and reset in Show, so the hide is
	/// requested once per showing.
	/// </summary>
	private bool alreadyTriggeredProfileManagerHide = false;
	
	/// <summary>
	/// Makes the gradient texture get built only on the first Show.
	/// </summary>
	private bool firstShowing = true;
	
	public Gradient gradient;
	public GradientObject gradientObject;
	
	public int targetMaterialId;
	public Texture2D _texture;
	
	private Vector3 target;
	private	Vector2 screenTarget;
	
	private float width;
	private float height;
	
	private float topOffset;
	private float buttonVerticalSpacing;
	
	public Color iconColorDefault;
	public Color iconColorFreeride;
	/// <summary>
	/// Holds -1 until prepareGradientTexture sets it to 0.
	/// </summary>
	private int _selectedKey=-1;
	/// <summary>
	/// Colour given in Format to every sprite and button in the two arrays; it is white by default.
	/// </summary>
	private Color myTargetPisteColor = Color.white;
	
	public GameObject widgetsContainerGO;
	public HeaderIconController iconController;
	public GameObject goOpenClosedIconGO;
	public UISprite backgroundSprite;
	
	public UILabel labelGradeValue;
	public UILabel labelNameValue;
	public UILabel labelLiftValue;
	public UILabel labelLengthValue;
	public UILabel labelVerticalValue;	
	public UILabel labelShortDescriptionValue;
    public UILabel labelMoreInfoButton;
	
	public int SelectedKey 
	{ 
		get
		{
			return _selectedKey;
		}
		set 
		{
			_selectedKey = value;
		}
	}

	public float screenEdgeOffsetX{get;set;}
	public float screenEdgeOffsetY{get;set;}
	
	public bool IsActive{get{return gameObject.activeSelf;}}
	
	protected override void Update ()
	{
		base.Update ();
	}
	
	protected override void Start ()
	{
	}
	
	/// <summary>
	/// Uses gradientObject's gradient when one is assigned. The loop writes _Colour1 to _Colour8
	/// into keys 0 to 7, then key 7 is overwritten with _Colour9, so key 7 ends up with _Colour9.
	/// The gradient needs at least eight colour keys, or the loop throws IndexOutOfRangeException.
	/// colorKeys returns a copy, so SetKeys writes the keys back with the existing alpha keys
	/// before they are baked into a 256-wide RGB24 texture.
	/// </summary>
	protected void prepareGradientTexture()
	{
		if (gradientObject)	
			gradient = gradientObject.gradient;
		
		GradientColorKey[] colorKeys = gradient.colorKeys;
		
		SelectedKey = 0;
			
		
		for (int i=0;i<8;i++){
			colorKeys[i].color = gradientColorsMaterial.GetColor("_Colour"+(i+1)); 
		}		
		colorKeys[7].color = gradientColorsMaterial.GetColor("_Colour9"); //Last color for 100%grade if greater than finalColorGradeValue 
		gradient.SetKeys(colorKeys,gradient.alphaKeys);
		
		_texture = GradientMappingUtils.CreateGradientTextureForNGUI(gradient, 256, TextureFormat.RGB24, false);	
		gradientUITexture.mainTexture = _texture;
	}
	
	public void HandleClosePopupButtonClick(){
		ScrollOutAndHide();
	}
	
	public void Init(object dataObject){
		// The as-casts give null instead of throwing, so an object of neither type leaves both
		// fields null.
		managedObject = dataObject as IManagedObjectUIProxy;
		managedTrack = dataObject as TrackManagedObject;
	}
	
	/// <summary>
	/// Activates the object before filling it, so Format also works when called without Show.
	/// </summary>
	public void Format (Vector3 modelPoint, object dataObject)
	{
		gameObject.SetActive(true);
		managedObject = dataObject as IManagedObjectUIProxy;
		managedTrack = dataObject as TrackManagedObject;
		
		target = modelPoint;
		
		Vector3 screenPoint = Camera.main.WorldToScreenPoint (target);
		screenTarget = new Vector2(screenPoint.x, screenPoint.y);
		
		InitialiseLayoutVariables();
		
		labelNameValue.text = labelShortDescriptionValue.text = labelVerticalValue.text = labelLengthValue.text = string.Empty;
		// The grade label is optional and is skipped when it is not assigned.
		if (labelGradeValue)
		  labelGradeValue.text = string.Empty;
		
		if(managedObject != null){
			// Names the object after the item, so a track named Valley Loop gives "Track Pop-Up
			// Info - Valley Loop".
			gameObject.name = "Piste/Route Pop-Up Info - "+managedObject.Name;
		}else if(managedTrack != null){
			gameObject.name = "Track Pop-Up Info - "+managedTrack.Track.Name;
		}
				
		// iconController receives the proxy field even when only a track is set, in which case it
		// receives null.
		iconController.Init(managedObject);
				
		labelMoreInfoButton.color = CurrentApplicationInfo.GetAppSkin().ControlLabelColorNonBlackPistes;
		
		for (int i = 0; i < spritesToBeColoredInPistedColor.Length; i++){
			spritesToBeColoredInPistedColor[i].color = myTargetPisteColor;
		}
		
		for (int i = 0; i < buttonsToBeColoredInPistedColor.Length; i++){
			// Hover, pressed and default all get the same colour, and UpdateColor(true) applies it
			// immediately.
			buttonsToBeColoredInPistedColor[i].hover = buttonsToBeColoredInPistedColor[i].pressed = myTargetPisteColor;
			buttonsToBeColoredInPistedColor[i].defaultColor = myTargetPisteColor;
			buttonsToBeColoredInPistedColor[i].hover = myTargetPisteColor;
			buttonsToBeColoredInPistedColor[i].UpdateColor(true);
		}
		// Adds one button spacing to the offset set by InitialiseLayoutVariables: 40 + 26 = 66.
		topOffset += buttonVerticalSpacing;

		// The handlers are found by child name under the container and are assigned only when a
		// proxy is set.
		Transform flythroughBtnTransform = this.widgetsContainerGO.transform.Find("Piste PopUp Flythrough Button");
		Transform profileBtnTransform = this.widgetsContainerGO.transform.Find("Piste PopUp Profile Button");
		
		if(managedObject != null){
			FlythroughClickHandler flythroughClickHandler = flythroughBtnTransform.GetComponent<FlythroughClickHandler>();
			flythroughClickHandler.ManagedObject = managedObject;
			
			ProfileClickHandler profileClickHandler = profileBtnTransform.GetComponent<ProfileClickHandler>();
			profileClickHandler.ManagedObject = managedObject;
		}
				
		// First estimate of the size; PositionInAFrame reads it again one frame later.
		float verticalOffset = 20f;
		width = backgroundSprite.width / DisplaySize.instance.ratio;
		height = (backgroundSprite.height + verticalOffset) / DisplaySize.instance.ratio;
	}
	
	/// <summary>
	/// After one frame the size is recomputed; a 406 by 328 background with ratio 2 gives 203 by
	/// 174. The whole popup object, not the container, is placed above screenTarget.
	/// </summary>
	private IEnumerator PositionInAFrame(){
			
		yield return 0;
		
		float verticalOffset = 20f;
		width = backgroundSprite.width / DisplaySize.instance.ratio;
		height = (backgroundSprite.height + verticalOffset) / DisplaySize.instance.ratio;
		
		PopUpHelper.PositionPopUp(this.gameObject, this, screenTarget, width, height, true, PopUpHelper.ShowPosition.Above);
		StopCoroutine("PositionInAFrame");
	}
	
	public override void ScrollInAndShow ()
	{
		Debug.Log("ScrollInAndShow()");
		UIMainController.instance.CloseOpenMenu(false);
		if(managedObject != null){
			managedObject.GetISelectable().Highlight(true);
		}else if(managedTrack != null){
			managedTrack.Highlight(true);
		}else{
			Debug.LogError("Unknown object");
		}
		
		ScrollInFromTop(false);
	}
	
	public override void ScrollOutToTop (bool resetToOffscreenPosFirst = true)
	{
		if(managedObject != null){
			managedObject.GetISelectable().Highlight(false);
		}else if(managedTrack != null){
			managedTrack.Highlight(false);
		}else{
			Debug.LogError("Unknown object");
		}
		base.ScrollOutToTop (resetToOffscreenPosFirst);
		// Ensures repeated scroll-outs within one showing hide the profile only once.
		if(alreadyTriggeredProfileManagerHide == false){
			alreadyTriggeredProfileManagerHide = true;
			Terrascope.Instance.ProfileManager.HideProfile();
		}
	}
	
	public void ScrollOutAndHide(){
		ScrollOutToTop(false);
	}
	
	public override void Show ()
	{
		Debug.Log("PistePopUp.Show()");
		mixpanel.Value areaDetails = new mixpanel.Value();
		// The analytics record uses the type and name of whichever object is set; a track uses the
		// fixed type Track.
		if(managedObject != null){
			areaDetails["Type"] = managedObject.GetObjectTypeName();
			areaDetails["Name"] = managedObject.Name;
		}else if(managedTrack != null){
			areaDetails["Type"] = "Track";
			areaDetails["Name"] = managedTrack.Track.Name;
		}else{
			Debug.LogError("Unknown object");
		}
		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("ShowProfile", areaDetails);	
		
		base.Show ();
		// Reset after base.Show so the next scroll-out can hide the profile again.
		alreadyTriggeredProfileManagerHide = false;
		gameObject.SetActive(true);
		FMMapUIController.instance.HideAllKeys();
		// Reformats from the stored target; the coroutine then reads the screenTarget that this
		// call sets.
		if(managedObject != null){
			Format(target, managedObject);
		}
		if(managedTrack != null){
			Format(target, managedTrack);
		}
		// Placed next to its target once the background has its laid-out size.
		StopCoroutine("PositionInAFrame");
		StartCoroutine("PositionInAFrame");
		if (firstShowing)
		{
			prepareGradientTexture();
			firstShowing = false;
		}
	}
	
	public override void Hide ()
	{
		base.Hide ();
		// If IsShowing still reports true after base.Hide, the app-level popup is hidden as well.
		if(IsShowing())
			Terrascope.Instance.HidePopUp();
		
		if(managedObject != null){
			managedObject.GetISelectable().Highlight(false);
		}else if(managedTrack != null){
			managedTrack.Highlight(false);
		}else{
			Debug.LogError("Unknown object");
		}
		
		StopCoroutine("PositionInAFrame");
		gameObject.SetActive(false);
	}
	
	public void OnButtonPressInfo(){
		Debug.LogError("NOT IMPLEMENTED");
	}
	
	/// <summary>
	/// Returns null when there is no proxy; otherwise loads Textures/Icons/Icon_Skier from
	/// Resources, which gives null if no Texture is found there.
	/// </summary>
	private Texture GetPisteIconTexture(){
		if(managedObject == null)
			return null;
		
		string iconPath = "Textures/Icons/";
		
		iconPath+= "Icon_Skier";
	
		return Resources.Load(iconPath) as Texture;
	}
	
	private void InitialiseLayoutVariables(){
		
		// Default size and spacing, reset on each Format before the real size is read.
		width = 203f;
		height = 174f;
		
		topOffset = 40f;
		buttonVerticalSpacing = 26f;
		
	}
}
