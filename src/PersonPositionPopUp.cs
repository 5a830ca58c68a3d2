/*
 * Shows a popup with the latitude, longitude and altitude of a point picked for a person. Format
 * converts the model point to a world location and measures the distance to the user's own
 * location when one is known. It also sets layout offsets from the device type. Show only
 * activates the popup and hides the map keys. MyView moves the camera to look at the person from
 * above and behind.
 */
using UnityEngine;
using System.Collections;
using AssemblyCSharp;


public class PersonPositionPopUp : MenuController, IPopUp {
	
	[HideInInspector]		
	public Person managedSymbol;
	
	private Vector3 target;
	
	private float topOffset;
	private float labelVerticalSpacing;
	
	public Transform goBackground;
	public Transform edgeArrow;
	public UISprite backgroundSprite;
	public UILabel labelHeader;
	public UILabel labelBodyText;
	public UILabel labelLatitude;
	public UILabel labelLongitude;
	public UILabel labelAltitude;
	
	private bool isEditor;
	
	public float screenEdgeOffsetX{get;set;}
	public float screenEdgeOffsetY{get;set;}
	
	public bool IsActive{get{return gameObject.activeSelf;}}

	/// <summary>
	/// Overridden as empty, so the base Awake is not run.
	/// </summary>
	public override void Awake ()
	{
		//Do nothing
	}

	protected override void Start ()
	{
	}
	
	protected override void Update ()
	{
		base.Update ();
	}
	
	public void ScrollOutAndHide(){
		ScrollOutToLeft(false);
	}

	public void HandleClosePopupButtonClick(){
		ScrollOutAndHide();
		Terrascope.Instance.HidePopUp();
	}
	
	public void Init(object dataObject){
		managedSymbol = (Person)dataObject;
	}
	
	public void Format (Vector3 modelPoint,  object dataObject)
	{
        Debug.Log("FORMATTING A PERSON!!!");
		managedSymbol = (Person)dataObject;
		target = modelPoint;
		
		// The coordinate labels come from the point passed in, not from the person's stored
		// location.
		WorldLocation loc = new WorldLocation(target);
		WorldLocation me = Terrascope.Instance.PeopleManager.GetMyLocation();
		
		// Stays null when no own location is available, which selects the layout without the extra
		// offset below.
		float? distToMe = null;
		
		if (me != null)
		{
			distToMe = Vector3.Distance(target, me.ModelLocation);
		}
		
		InitialiseLayoutVariables(!distToMe.HasValue);
		
		gameObject.name =	"Position Pop-Up Info";
		
		labelLatitude.text = loc.DisplayLatitude;
		labelLongitude.text = loc.DisplayLongitude;
		labelAltitude.text = loc.DisplayAltitude;
		
		labelBodyText.text = string.Empty;
		if (distToMe.HasValue)
		{
			// With a known distance, the top offset grows by two label spacings, 14 times 2 = 28.
			topOffset += labelVerticalSpacing*2f;
			
			string text = string.Empty;
			
			labelBodyText.text = text;			
		}
			
	}
	
	
	/// <summary>
	/// Aims at a point 10 units above the person, from a camera position 50 units up and 50 back
	/// along z from the person.
	/// </summary>
	public void MyView(){
		
		Vector3 target = new Vector3(managedSymbol.Location.ModelLocation.x, 
					 					     managedSymbol.Location.ModelLocation.y + 10f , 
					 					     managedSymbol.Location.ModelLocation.z);		
		
		Vector3 offset = new Vector3(00,50,-50);
		
		Vector3 position = managedSymbol.Location.ModelLocation;		
		position += offset;
		CameraController.instance.LerpTo(position, target, 2f, true);
	}
	
	private IEnumerator PositionInAFrame(){
		
		yield return 0;
		StopCoroutine("PositionInAFrame");
	}
	
	public override void Show ()
	{
		base.Show ();
		gameObject.SetActive(true);
		FMMapUIController.instance.HideAllKeys();
	}
	
	public override void Hide ()
	{
		base.Hide ();
		StopCoroutine("PositionInAFrame");
		gameObject.SetActive(false);
	}
	
	public override void ScrollInAndShow ()
	{
		UIMainController.instance.CloseOpenMenu(false);
		managedSymbol.Highlight(true);
		
		this.ScrollInFromTop(false);
	}
	
	public override void ScrollOutToTop (bool resetToOffscreenPosFirst = true)
	{
		managedSymbol.Highlight(false);
		base.ScrollOutToTop (resetToOffscreenPosFirst);
	}
	
	private void InitialiseLayoutVariables(bool noGPS){
		float diskConversionFactorTV = 1f;
		
		// On non-desktop devices outside the editor, the offset scales with the physical-size
		// factor; a factor of 1.5 gives a top offset of -88.5.
		if (DisplayManager.instance.Device!=DisplayManager.DeviceType.Desktop && isEditor==false)
		{
			diskConversionFactorTV = UIRootFixedPhysicalSizeEnforcer.instance.targetScaleFactor;
		}
		
		
		topOffset = -(59f * diskConversionFactorTV);
		
		labelVerticalSpacing = 14f;
	}

	
}
