/*
 * Shows a map pop-up for a recorded track, with its name, start date, descent figures and maximum
 * speed, and hands the track to a flythrough button. Init or Format stores the track in
 * managedPiste. Show highlights the track on the map and reformats the pop-up with the stored
 * target, and Hide and ScrollOutToTop remove the highlight.
 */
using UnityEngine;
using AssemblyCSharp;
using System.Collections;

public class TrackPopUp : MenuController, IPopUp
{
	public FlythroughClickHandler flythroughClickHandler;
	/// <summary>
	/// Set by Init and Format, and dereferenced without a null check by the show, hide and scroll
	/// methods.
	/// </summary>
	TrackManagedObject managedPiste;
	public UILabel labelHeader;
	public UILabel labelDateValue;
	public UILabel labelVerticalValue;
	public UILabel labelHorizontalValue;
	public UILabel labelSpeedValue;
	public UITexture iconActivity;	

	Vector3 target;

	public float screenEdgeOffsetX { get; set; }
	public float screenEdgeOffsetY { get; set; }

	public bool IsActive { get { return gameObject.activeSelf; } }
	protected override void Start()
	{
	}

	public void Init (object dataObject)
	{
		managedPiste = (TrackManagedObject)dataObject;
	}

	/// <summary>
	/// The cast throws if dataObject is not a TrackManagedObject. The activity icon is shown only
	/// when the app is not in summer mode.
	/// </summary>
	public void Format (Vector3 modelPoint,object dataObject)
	{
		managedPiste = (TrackManagedObject)dataObject;
		
		target = modelPoint;

		//NAME
		name = "Track Pop-Up Info - " + managedPiste.Track.Name;

		iconActivity.gameObject.SetActive(!CurrentApplicationInfo.IsSummer);
		labelHeader.text = managedPiste.Track.Name.ToUpper();
		labelDateValue.text = managedPiste.Track.Display_StartDate;
		labelVerticalValue.text = managedPiste.Track.GetDisplay_DescentLength(false,false);
		labelHorizontalValue.text = managedPiste.Track.GetDisplay_VerticalDescent(false,false);
		labelSpeedValue.text = managedPiste.Track.GetDisplay_MaxSpeedCorrected(false,false);
		flythroughClickHandler.ManagedTrack = managedPiste;
	}

	/// <summary>
	/// Waits one frame and then ends.
	/// </summary>
	IEnumerator PositionInAFrame()
	{
		yield return 0;


		StopCoroutine("PositionInAFrame");
	}
	
	/// <summary>
	/// Closes the pop-up before moving the view to the track.
	/// </summary>
	public void OnEyeButtonPress()
	{
		Terrascope.Instance.HidePopUp();
		managedPiste.SnapToStandardView();
	}
	/// <summary>
	/// Closes the pop-up and opens the track detail menu from the left, with its back button
	/// hidden.
	/// </summary>
	public void OnButtonPressInfo()
	{
		Terrascope.Instance.HidePopUp();

		MenuControllerTrackDetailsMenu.instance.initMenuData(managedPiste,null);
		MenuControllerTrackDetailsMenu.instance.ScrollInFromLeft(true);
		MenuControllerTrackDetailsMenu.instance.SetButtonBackToPreviousMenuVisible(false);
	}

	/// <summary>
	/// Slides out to the left without resetting the position first, and does not remove the
	/// highlight itself.
	/// </summary>
	public void ScrollOutAndHide()
	{
		ScrollOutToLeft(false);
	}

	public void HandleClosePopupButtonClick()
	{
		ScrollOutAndHide();
		Terrascope.Instance.HidePopUp();
	}

	public override void ScrollOutToTop( bool resetToOffscreenPosFirst = true)
	{
		managedPiste.Highlight(false);
		base.ScrollOutToTop( resetToOffscreenPosFirst );
	}

	public override void ScrollInAndShow()
	{
		UIMainController.instance.CloseOpenMenu(false);

		managedPiste.Highlight(true);
		ScrollInFromTop(false);
	}

	/// <summary>
	/// Activates the object and highlights the track before registering the page and reformatting
	/// it.
	/// </summary>
	public override void Show()
	{
		base.Show();
		
		gameObject.SetActive(true);

		managedPiste.Highlight(true);

		UIMainController.instance.SetCurrentPage(this);
		
		Format(target,managedPiste);
	}
	
	/// <summary>
	/// Stops the frame-delay coroutine by name, deactivates the object and removes the track
	/// highlight.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		StopCoroutine("PositionInAFrame");

		gameObject.SetActive(false);

		managedPiste.Highlight(false);
	}
	
	/// <summary>
	/// Loads Textures/Icons/Icon_Skier from Resources, returning null if the asset is missing or
	/// not a Texture.
	/// </summary>
	private Texture GetPisteIconTexture()
	{
		string pistePath = "Textures/Icons/";
		pistePath += "Icon_Skier";
		return Resources.Load(pistePath) as Texture;
	}
}
