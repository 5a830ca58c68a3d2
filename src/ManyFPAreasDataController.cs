using System;
using System.Collections;
using UnityEngine;
using AssemblyCSharp;
using System.Linq;
using System.Security.Cryptography;

/// Determines which screen should be shown and when
public class ManyFPAreasDataController : AreaDataController
{
    /// <summary>
    /// When true, OpenPage always pins the chosen area to SelectedArea and the area filter is
    /// narrowed to it.
    /// </summary>
    public bool useOnlySingleArea;
    public CountryArea SelectedArea;

    /// <summary>
    /// Static so it survives scene reloads; set once any background load finishes, even a failed
    /// one, so later logged-in starts skip the reload.
    /// </summary>
    private static bool isFPObjectsLoaded = false; 

    /// <summary>
    /// Applies the single-area filter first, so the cache load and area lookups in the coroutine
    /// already see only that area.
    /// </summary>
    public override void BeginDataScene(MenuControllerBase defaultPage, MenuControllerBase areaDownloadPage)
    {
        FPManager.Instance.SetAreaFilter(useOnlySingleArea ? SelectedArea : null);

        // start the background loading here
        StartCoroutine(BeginDataSceneCo(defaultPage, areaDownloadPage));
    }

    IEnumerator BeginDataSceneCo(MenuControllerBase defaultPage, MenuControllerBase areaDownloadPage)
    {
        // Cache data decides both whether a stored area id can be used and whether later loads
        // show a loading screen (no cache) or report errors silently (cache).
        bool hasCacheData = FPManager.Instance.LoadCache();

        // check if we want to open the given stream area
        bool hasLastLoadedAreaId = !string.IsNullOrEmpty(UserSettings.LastLoadedAreaId);
        if (hasCacheData && hasLastLoadedAreaId)
        {
            // open the given stream area
            var lastLoadedArea = FPManager.Instance.GetAreaById(UserSettings.LastLoadedAreaId);
            // Cleared before opening so a crash or reload inside the area does not reopen it on
            // every start.
            UserSettings.LastLoadedAreaId = string.Empty; // reset so we don't go again

            // Open the given area
            if (lastLoadedArea.IsStreaming())
            {
                // Not awaited: the streaming area opens at once while objects load behind it.
                // Since hasCacheData is true here, no loading screen is shown and errors stay
                // silent.
                StartCoroutine(TriggerLoadFPObjectsCo(!hasCacheData, hasCacheData));
                UIMainController.instance.chosenArea = lastLoadedArea;
                OpenPage(defaultPage, areaDownloadPage);
            }
            else
            {
                TryOpenArea(lastLoadedArea, defaultPage, areaDownloadPage);
            }
        }
        else // no LastLoadedAreaId
        {
            // check if he logged in
            if (!FPUserManager.Instance.IsLoginUserCached())
            {
                // load the data in the background
                // but wait for it
                yield return StartCoroutine(TriggerLoadFPObjectsCo(!hasCacheData, hasCacheData));
            }
            else if (!isFPObjectsLoaded)
            {
                // load the data in the background
                StartCoroutine(TriggerLoadFPObjectsCo(!hasCacheData, hasCacheData));
            }
            // Gives one frame to the coroutines started above before the page switch.
            yield return null;


            Debug.Log("user already logged in, skipping log in/register page");
            OpenPage(defaultPage);
        }

        // Runs on every path, so CurrentUser is expected to be set by now; a null user would throw
        // here.
        FPUser user = FPUserManager.Instance.CurrentUser;
        AnalyticsController.Instance.People_Set("CurrentSubscription", user.SubscriptionType);

        // Compared with local time, so an expiry is counted against the device clock.
        if (user.Subscription != null && user.Subscription.ExpiryDate < DateTime.Now)
        {
            AnalyticsController.Instance.People_SetOnce("SubscriptionEverExpired", true);
        }
    }

    private void OpenPage(params MenuControllerBase[] pages)
    {
        if (useOnlySingleArea)
        {
            // A null result is only logged, so chosenArea can end up null and later pages must
            // cope with that.
            FPArea area = FPManager.Instance.cacheObject.AreaList.Find(a => a.IsMatch(SelectedArea));
            if (area == null)
            {
                Debug.LogError("Failed to find area: " + SelectedArea);
            }

            UIMainController.instance.chosenArea = area;
        }


        // All pages are pushed as history, so the last one is shown and going back returns through
        // the earlier ones.
        PageSwitcher.instance.OpenPageWithHistory(pages);
    }

    void TryOpenArea(FPArea area, MenuControllerBase defaultPage, MenuControllerBase areaDownloadPage)
    {
        // Started on FPManager so the load keeps running if this controller is destroyed by the
        // page or scene change below.
        FPManager.Instance.StartCoroutine(TriggerLoadFPObjectsCo(false, true));

        UIMainController.instance.chosenArea = area;
        // The asset manager must point at the area before the map or download page opens.
        AssetManager.Instance.SetArea(area.Country, area.Name);

        if (CanSkipDownloadPages(area))
        {
            OpenMap(area);
        }
        else
        {
            if (ApplicationController.instance.HasInternetConnection())
            {
                // Go to the download page and start from there
                OpenPage(defaultPage, areaDownloadPage);
            }
            else
            {
                MenuControllerCenterPopup.instance.ShowWithText(
                    LocalizationUtils.ErrorMessageNoInternetTitle,
                    LocalizationUtils.ErrorMessageInternetUpdate(area.DisplayName));

                // proceed after the user acknowledges the error message
                OpenPage(defaultPage);
            }
        }
    }

    /// <summary>
    /// Return true if the area is already downloaded and native allows us to work offline
    /// </summary>
    bool CanSkipDownloadPages(FPArea area)
    {
        bool isDownloaded = area.DownloadStatus == ModelDataManager.DownloadStatus.Complete;
        // Both conditions are needed: a completed download alone cannot skip the pages if the app
        // may not download maps.
        return isDownloaded && CurrentApplicationInfo.DynamicInfo.CanDownloadMaps();
    }

    /// <summary>
    /// Triggers LoadFPObjects - will load from server in the background
    /// </summary>
    IEnumerator TriggerLoadFPObjectsCo(bool showLoadingScreen, bool silentError)
    {
        Debug.Log("TriggerLoadFPObjectsCo() - loading data from server");

        // The native spinner is shown only together with the blocking loading screen.
        SetNativeActivityIndicatorEnabled(showLoadingScreen);
        var loadingScreen = showLoadingScreen ? SceneLoader.Instance.ShowLoadingScreen(false, LocalizationUtils.LoadingMessageLoading, LocalizationUtils.LoadingMessageAreaListText) : null;

        CoroutineResult<bool> success = new CoroutineResult<bool>();
        yield return FPManager.Instance.StartCoroutine(FPManager.Instance.LoadFPObjects(success));

        if (!success.val)
        {
            FPErrorHandler.ReportError(silentError ? FPErrorType.DontShowError: FPErrorType.DalvolixError, "MenuControllerStartupResortSelection.TriggerLoadFPObjectsCo", LocalizationUtils.FPErrorFailedLoad);
        }

        if (showLoadingScreen)
        {
            SceneLoader.Instance.HideLoadingScreen(ref loadingScreen);
        }

        SetNativeActivityIndicatorEnabled(false);
        // Set even on failure, which stops the logged-in path from retrying on a later start.
        isFPObjectsLoaded = true;
    }

    // Turn on/off the spinning gear on the top left of the window
    void SetNativeActivityIndicatorEnabled(bool shouldShow)
    {
        if (shouldShow) {
            Handheld.StartActivityIndicator();
        }
        else {
            Handheld.StopActivityIndicator();
        }
    }
}
