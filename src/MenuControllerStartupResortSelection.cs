using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// One ListItemControllerResortSelectionMenu row per area of FPManager's list: downloaded areas
/// first, then the others, then the "coming soon" ones. A click opens a downloaded area, or
/// downloads it through ModelDataManager (size and progress in labelStatus) and then opens it.
/// </summary>
public class MenuControllerStartupResortSelection : MenuController
{
	public GameObject listItemsContainerGO;
	public GameObject listItemPrefab;
	public UITable listItemsContainerTable;
	/// <summary>
	/// Shows "no areas", and the size and progress of a running download.
	/// </summary>
	public UILabel labelStatus;

	protected static MenuControllerStartupResortSelection _instance;

	private List<ListItemControllerResortSelectionMenu> listItems = new List<ListItemControllerResortSelectionMenu>();
	private FPArea downloadingArea;
	private int listedAreaCount = -1;

	/// <summary>
	/// Found in the scene on first access; logs and stays null when there is none.
	/// </summary>
	public static MenuControllerStartupResortSelection instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MenuControllerStartupResortSelection)) as MenuControllerStartupResortSelection;
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerStartupResortSelection in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Points the asset manager at the area and loads the map scenes. A streaming area also starts
	/// the cache of streamed files (BigMap stops it when the map unloads).
	/// </summary>
	public static void OpenMap(FPArea area)
	{
		Debug.Log("Opening map of " + area.Country + "/" + area.Name);
		AssetManager.Instance.SetArea(area.Country, area.Name);
		AssetManager.Instance.IsStreaming = area.IsStreaming();
		UIMainController.instance.chosenArea = area;

		if (area.IsStreaming())
		{
			var streamingAreas = FPManager.Instance.GetStreamedAreas(false).Select(a => a.CountryArea);
			MonoBehaviourSingleton<DownloadableFileCache>.Instance.StartCacheChecker(streamingAreas, area.CountryArea);
		}

		SceneLoader.Instance.LaunchMapScenes();
	}

	public override void Show()
	{
		base.Show();
		RefreshAreaList();
	}

	/// <summary>
	/// The area list may still be loading from Parse, and the areas' data checked, behind the page; the rows follow
	/// both (a row offers delete once its area's download has started).
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (IsShowing() && (FPManager.Instance.cacheObject.AreaList.Count != listedAreaCount ||
			listItems.Exists(item => item != null && item.buttonDelete.gameObject.activeSelf != item.area.DownloadStarted())))
		{
			RefreshAreaList();
		}
	}

	/// <summary>
	/// Rebuilds the rows from FPManager's area list.
	/// </summary>
	public void RefreshAreaList()
	{
		foreach (var item in listItems)
		{
			if (item != null)
			{
				Destroy(item.gameObject);
			}
		}
		listItems.Clear();

		var fpManager = FPManager.Instance;
		listedAreaCount = fpManager.cacheObject.AreaList.Count;
		var areas = fpManager.GetDownloadedAreas(false)
			.Concat(fpManager.GetNonDownloadedAreas(false))
			.Concat(fpManager.GetComingSoonAreas(false))
			.ToList();

		for (int i = 0; i < areas.Count; i++)
		{
			GameObject listItemGO = NGUITools.AddChild(listItemsContainerGO, listItemPrefab);
			listItemGO.name = "Control_ListItem_ResortSelection_" + (i + 1);

			var listItem = listItemGO.GetComponent<ListItemControllerResortSelectionMenu>();
			listItem.InitMenuItems(areas[i], areas[i].DownloadStatus == ModelDataManager.DownloadStatus.Complete);
			// A row that shows the area's picture loads it (and fetches a newer one).
			var image = listItemGO.GetComponent<AreaImageController>();
			if (image != null)
			{
				image.Init(areas[i]);
			}
			listItems.Add(listItem);
		}

		if (downloadingArea == null)
		{
			SetStatus(areas.Count == 0 ? LocalizationUtils.MessageZeroAreas : string.Empty);
		}

		if (listItemsContainerTable != null)
		{
			listItemsContainerTable.Reposition();
		}
	}

	/// <summary>
	/// Opens a fully downloaded area; any other area is downloaded first (premium only), then
	/// opened. Clicks while a download (or the area's check) runs are ignored.
	/// </summary>
	public void HandleListItemClick(FPArea area)
	{
		if (downloadingArea != null)
		{
			Debug.Log("Download of " + downloadingArea.Name + " is running; click on " + area.Name + " ignored");
			return;
		}

		UIMainController.instance.chosenArea = area;
		AssetManager.Instance.SetArea(area.Country, area.Name);
		StartCoroutine(OpenOrDownloadCo(area));
	}

	/// <summary>
	/// An area the list's background update check has not reached yet is checked first (online, as
	/// that check runs): until then its status does not tell whether its data is on disk.
	/// </summary>
	private IEnumerator OpenOrDownloadCo(FPArea area)
	{
		if (!area.ActiveDownloadInfo.HadUpdateCheck && ApplicationController.instance.HasInternetConnection())
		{
			downloadingArea = area;
			yield return StartCoroutine(MonoBehaviourSingleton<ModelDataManager>.Instance.CheckAreaDataForUpdates(area, false));
			downloadingArea = null;
		}

		if (area.DownloadStatus == ModelDataManager.DownloadStatus.Complete)
		{
			OpenMap(area);
		}
		else if (!CurrentApplicationInfo.DynamicInfo.CanDownloadMaps())
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.MessageUpgradePremium, string.Empty);
		}
		else if (!ApplicationController.instance.HasInternetConnection())
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.ErrorMessageNoInternetTitle, LocalizationUtils.ErrorMessageInternetUpdate(area.DisplayName));
		}
		else
		{
			StartCoroutine(DownloadAndOpenCo(area));
		}
	}

	/// <summary>
	/// ModelDataManager checks for updates first when the area had no check yet, then checks the
	/// disk space and downloads.
	/// </summary>
	private IEnumerator DownloadAndOpenCo(FPArea area)
	{
		ModelDataManager.ITask task;
		if (!MonoBehaviourSingleton<ModelDataManager>.Instance.TryStartDownload(area, out task))
		{
			yield break;
		}

		downloadingArea = area;
		RefreshAreaList();

		var wait = task.WaitToComplete();
		while (wait.MoveNext())
		{
			long size = area.ActiveDownloadInfo.RemainingDownloadSize;
			SetStatus((area.ActiveDownloadInfo.HadUpdateCheck ? LocalizationUtils.DownloadSizeMessage(size) + " " : string.Empty) + LocalizationUtils.DownloadProgress(task.GetProgress()));
			yield return wait.Current;
		}

		downloadingArea = null;
		SetStatus(task.IsSuccessful ? string.Empty : LocalizationUtils.DownloadUpdateMessage(area.DownloadStatus));
		RefreshAreaList();

		if (task.IsSuccessful)
		{
			OpenMap(area);
		}
	}

	private void SetStatus(string text)
	{
		if (labelStatus != null)
		{
			labelStatus.text = text;
		}
	}
}
