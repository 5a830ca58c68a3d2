/*
 * Fills a piste detail menu from a piste object: colour, heart toggle, title, length, live opening
 * status and a generated list of the lifts serving it. Its buttons write the heart state back,
 * centre the camera on the piste, or start a fly-through. The last two also close the menu.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public class TordelorPisteDetails : MenuControllerBase
{
	#region Setting variables

	#endregion
	public PisteManagedObject piste;
	public LiftListGenerator liftGenerator;
	public GameObject[] liftsGameObjects;

	#region Inspector variables
	public UISprite iconLogo;
	public UIToggle toggleHeart;
	public UILabel labelTitle;
	public UILabel labelInfo;
	public UILabel labelNoItems;
	public string heartOn;
	public string heartOff;
	#endregion

	#region Public methods
	public void SetData(PisteManagedObject obj)
	{
		piste = obj;
		PisteContent content = obj.Content;

		//Set specific data
		iconLogo.color = obj.GetMenuColor();
		toggleHeart.value = obj.LovedIt;
		labelTitle.text = obj.Display_Name_UpperCase;
		labelInfo.text = LocalizationUtils.LengthOfPiste(obj.Display_Length);

		//Update opening status
		this.MainMenuPanelGO.GetComponent<TordelorOpeningUI> ().SetId (content.Id);

		//Search for lifts
		var hasLifts = content.LiftIds != null && content.LiftIds.Count > 0;
		// The whole lift section is hidden when the piste lists no lift ids.
		foreach(var go in liftsGameObjects) {
			go.SetActive(hasLifts);
		}
		if (!hasLifts) {
			return;
		}
		var lifts = new List<LiftManagedObject>();
		foreach (var id in content.LiftIds) {
			var lift = Terrascope.Instance.LiftManager.GetLiftById(id);
			// Ids the lift manager cannot resolve are skipped, so the "no items" label can appear
			// even when ids were listed.
			if(lift != null) {
				lifts.Add(lift);
			}
		}
		liftGenerator.Generate (lifts);
		labelNoItems.gameObject.SetActive(lifts.Count == 0);
	}
	#endregion

	#region Functions
	public void OnClickHeart()
	{
		piste.LovedIt = toggleHeart.value;
	} 

	public void OnClickLocate()
	{
		piste.SnapToStandardView();
		PageSwitcher.instance.CloseMenu();
	}

	public void OnClickFly()
	{
		Terrascope.Instance.FlyThroughController.StartFlyThrough(false, piste.DefaultLine, piste.Content.Filename, piste.GetPisteTypeName(), piste);
		PageSwitcher.instance.CloseMenu();
	}
	#endregion
}
