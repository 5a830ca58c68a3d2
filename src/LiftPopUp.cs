/*
 * Shows a lift's details in a popup placed above the lift on screen. Init or Format stores the
 * lift. Show activates the object, runs Format again with the stored model point, then starts a
 * coroutine that waits one frame and places the container above the lift's screen point using the
 * background sprite's size. Format sets the header icon and name, then builds the type label line
 * by line from type, length, vertical, capacity and uplift when capacity is used, and opening
 * hours. Scrolling in highlights the lift and scrolling out to the top removes that highlight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;

public class LiftPopUp : MenuController, IPopUp
{
	LiftManagedObject managedLift;
	public Transform headerIcon;
	private Vector3 target;
	private	Vector2 screenTarget;
	
	private float width;
	private float height;
	
	public GameObject widgetsContainerGO;
	public UILabel labelNameValue;
	public UILabel labelTypeValue;
	public UILabel labelLengthValue;
	public UILabel labelVerticalValue;
	public UILabel labelCapacityValue;
	public UILabel labelUpliftValue;
    public UILabel labelDurationValue;
    public UISprite backgroundSprite;
	
	public float screenEdgeOffsetX{get;set;}
	public float screenEdgeOffsetY{get;set;}
	
	public bool IsActive{get{return gameObject.activeSelf;}}
	
	protected override void Update ()
	{
		base.Update ();
	}
	
	public void HandleClosePopupButtonClick(){
		ScrollOutAndHide();
		Terrascope.Instance.HidePopUp();
	}
	
	public void ScrollOutAndHide(){
		ScrollOutToLeft(false);
	}
	
	protected override void Start ()
	{
	}
	
	/// <summary>
	/// Stores the lift without formatting it; Show formats it later using the target kept from an
	/// earlier Format call.
	/// </summary>
	public void Init(object dataObject){
		managedLift = (LiftManagedObject)dataObject;
	}
	
	/// <summary>
	/// The cast throws InvalidCastException for anything other than a LiftManagedObject. Each
	/// property is appended to labelTypeValue after a newline, so the other value labels are not
	/// written here.
	/// </summary>
	public void Format (Vector3 modelPoint, object dataObject)
	{
		managedLift = (LiftManagedObject)dataObject;
		target = modelPoint;
		
		Vector3 screenPoint = Camera.main.WorldToScreenPoint (target);
		screenTarget = new Vector2(screenPoint.x, screenPoint.y);
		
		InitialiseLayoutVariables();
				
		Transform headerIcon = this.headerIcon;
		UITexture texture = headerIcon.GetComponent<UITexture>();
		texture.mainTexture = ListItemControllerLiftsMenu.GetLiftIconTexture(managedLift.Content.LiftType);
		texture.MakePixelPerfect();		
		// MakePixelPerfect sizes the icon to its texture and the scale then halves it, so a
		// 64-pixel texture shows at 32.
		headerIcon.localScale = new Vector3(0.5f,0.5f,1f);
		
		labelNameValue.text = managedLift.Content.Name.ToUpper();
		
		Transform openClosedGO = this.widgetsContainerGO.transform.Find("Lift PopUp OpenClosed Icon");        
		openClosedGO.gameObject.SetActive(false);
		// Width is converted from sprite units by the display ratio here; PositionInAFrame reads
		// it again after layout.
		width = backgroundSprite.width / DisplaySize.instance.ratio;
		
		labelTypeValue.text = LocalizationUtils.PropType(LocalizationUtils.LiftTypeDisplayText(managedLift.Content.LiftType));
		labelTypeValue.text +="\n"+LocalizationUtils.PropLength( UnitConverter.ConvertToString(managedLift.Line.Length, true, false));
		labelTypeValue.text +="\n"+LocalizationUtils.PropVertical(managedLift.Display_Vertical);
	
		if (managedLift.Content.UseCapacity)
		{
			labelTypeValue.text +="\n"+LocalizationUtils.PropCapacity(managedLift.Display_Capacity);
		}
		if (managedLift.Content.UseCapacity)
		{
			labelTypeValue.text +="\n"+LocalizationUtils.PropUplift(managedLift.Display_Uplift);
		}
		
		// Opening hours are added only when the app enables them and the live status returns info
		// for this lift whose working hours did not fail.
		if(CurrentApplicationInfo.GetGO().usesLiftOpenHours)
		{
			LiveStatusUtils.LiveStatusInfo info = Terrascope.Instance.LiveStatusController.GetLiftInfo(managedLift.Content.Id);
			
			if (info!=null && !info.isWorkingHoursFailed)
			{				
				labelTypeValue.text +=string.Format("\n{0} {1}", LocalizationUtils.LabelPistesItemOpen, info.GetFormattedWorkingHours());
			}
		}
	}
	
	/// <summary>
	/// Waits one frame so the background sprite has its laid-out size, then pads the height by 20
	/// and divides both sizes by the display ratio. With ratio 2 and a 200 by 120 sprite, the
	/// container is placed as 100 by 70 above screenTarget.
	/// </summary>
	private IEnumerator PositionInAFrame(){
				
		yield return 0;
		
		float verticalOffset = 20f;
		width = backgroundSprite.width / DisplaySize.instance.ratio;
		height = (backgroundSprite.height + verticalOffset) / DisplaySize.instance.ratio;
		
		PopUpHelper.PositionPopUp(widgetsContainerGO, this, screenTarget, width, height, true, PopUpHelper.ShowPosition.Above);

		StopCoroutine("PositionInAFrame");
	}
			
	public void OnButtonEyePress(){
		managedLift.SnapToStandardView();
	}
	
	public override void ScrollInAndShow ()
	{
		UIMainController.instance.CloseOpenMenu(false);
		managedLift.Highlight(true);
		
		this.ScrollInFromTop(false);
	}
	
	public override void Show ()
	{
		base.Show ();
		gameObject.SetActive(true);
		FMMapUIController.instance.HideAllKeys();
		UIMainController.instance.SetCurrentPage(this);
		// Reformats before positioning, because the coroutine places the popup at the screenTarget
		// that Format computes.
		Format(target, managedLift);
		// Placed next to the lift once the background has its laid-out size.
		StopCoroutine("PositionInAFrame");
		StartCoroutine("PositionInAFrame");
	}
	
	public override void Hide ()
	{
		base.Hide ();
		// Cancels a placement that is still waiting for its frame.
		StopCoroutine("PositionInAFrame");
		gameObject.SetActive(false);
	}
	
	public override void ScrollOutToTop (bool resetToOffscreenPosFirst = true)
	{
		// Clears the highlight set in ScrollInAndShow before the base animation runs.
		managedLift.Highlight(false);
		base.ScrollOutToTop (resetToOffscreenPosFirst);
	}
	
	private void InitialiseLayoutVariables(){
		
		// Placeholder size used until the background's real size is read.
		width = 200f;
		height = 120f;		
	}
}
