/*
 * Fills one resort or area row on the startup resort-selection screen from an FPArea. The row's
 * colours come from the app's FMColorScheme and depend on whether the area is coming soon or
 * already downloaded. Clicks on the row go to MenuControllerStartupResortSelection. The delete
 * button first opens a confirmation panel, and TriggerDeleteAreaData removes the area's data and
 * refreshes the list.
 */
using UnityEngine;
using AssemblyCSharp;

public class ListItemControllerResortSelectionMenu : MonoBehaviour
{
	public UIButton spriteBg;
	public Transform bgPattern;
    public UISprite spriteType;
	public UILabel labelText;
	public UILabel labelSubtext;
    public UISprite separator;
    public ActivityListGenerator activities;
	public UIButton buttonDelete;

	[HideInInspector] public bool isInitialized;
	public string areaId = string.Empty;
	public FPArea area;

	public void InitMenuItems(FPArea _area, bool isDownloaded)
	{
		area = _area;
		areaId = area.Id;

		FMColorScheme fmColorScheme = CurrentApplicationInfo.GetColorScheme<FMColorScheme>();
        
        // Turns on the child of bgPattern whose name matches the area type. The type's string form
        // also picks the "icon_" sprite below.
        UITools.EnableChild(bgPattern, area.Type.ToString());

        spriteType.spriteName = "icon_" + area.Type.ToString();
		labelText.text = area.DisplayName.ToUpper();
		// Delete is offered only once a download has started.
		buttonDelete.gameObject.SetActive(area.DownloadStarted());
		UITools.SetButtonColors(buttonDelete, fmColorScheme.GetColorByEnum(FMColorScheme.ColorType.PrimaryDark), true);

		if(area.IsComingSoonArea)
		{
			UITools.SetButtonColors(spriteBg, fmColorScheme.GetColorByEnum(FMColorScheme.ColorType.ComingSoon), true);
            separator.color = fmColorScheme.GetColorByEnum(FMColorScheme.ColorType.DarkGrey, .25f);
			// The subtext is built as the country/state, then " | " and a preview text, which is
			// added only when present. Coming-soon areas use PreviewText, and other areas use
			// About.
			labelSubtext.text = area.CountryState + (string.IsNullOrEmpty(area.PreviewText) ? string.Empty : " | " + area.PreviewText);
		}
		else
		{
            // Downloaded areas get the primary colour and the rest get the lighter variant, so
            // download status can be seen at a glance.
            var statusColor = isDownloaded ? FMColorScheme.ColorType.Primary : FMColorScheme.ColorType.PrimaryLight;
			UITools.SetButtonColors(spriteBg, fmColorScheme.GetColorByEnum(statusColor), true);
            separator.color = fmColorScheme.GetColorByEnum(FMColorScheme.ColorType.PrimaryDark, .25f);
			labelSubtext.text = area.CountryState + (string.IsNullOrEmpty(area.About) ? string.Empty : " | " + area.About);
        }

        activities.InitList(area);
		isInitialized = true;
	}

	public void HandleListItemClick()//Any click inside the item
	{
		// Clicks are ignored before initialisation and for coming-soon areas, which cannot be
		// opened.
		if(!isInitialized || area.IsComingSoonArea){return;}
		MenuControllerStartupResortSelection.instance.HandleListItemClick(area);
	}

	public void OnDeleteButtonClick()
	{
		// Passes this row to the confirmation panel. The actual deletion happens in
		// TriggerDeleteAreaData.
		MenuControllerConfirmDeleteAreaDataPanel.instance.ShowWithText(LocalizationUtils.DeleteAreaTitle(area.DisplayName), LocalizationUtils.DeleteAreaMessage(area.DisplayName), this);
	}

	public void TriggerDeleteAreaData()
	{
		// Deletes by reference, so the area field itself may be replaced. The list is refreshed
		// right after, so the row is rebuilt from current data.
		ModelDataManager.Delete(ref area);
		MenuControllerStartupResortSelection.instance.RefreshAreaList();
	}


}
