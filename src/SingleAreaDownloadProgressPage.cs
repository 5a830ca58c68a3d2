using System;
using UnityEngine;
using System.Collections;
using AssemblyCSharp;

/// <summary>
/// Generic Map Download Progress UI logic
/// Gets called from MenuControllerStartupResortSelection after a user has resort selected
/// 
/// This is a base class, derived Controller classes should eventually be created to inherit from this one in order
/// to handle any specific customized UI handling specific for a customer
/// 
/// Don't forget to set this script as a component for any object that should handle these events
/// </summary>
public class SingleAreaDownloadProgressPage : MenuControllerBase
{
    [Header("DownloadProgressUI")]
    public UILabel labelProgress;

    /// <summary>
    /// Adds "%" after the number in the label when set.
    /// </summary>
    public bool includePercentSingInProgress = false;

    public UIProgressBar progressBarProgress;

    /// <summary>
    /// False while only the size is being checked, so the label reads 0 until the real download
    /// starts.
    /// </summary>
    bool displayProgress = false;
    DataDownloader dataDownloader;
    bool canceledDownload;
    /// <summary>
    /// These keys hold longs split over two int prefs; see SetPlayerPrefsLong.
    /// </summary>
    const string kPP_UpdateTime = "TordeLorDownloadProgressUI.UpdateTime";
    const string kPP_DownloadTime = "TordeLorDownloadProgressUI.DownloadTime";
    const string kPP_DownloadSize = "TordeLorDownloadProgressUI.DownloadSize";

    /// <summary>
    /// Determine if the Download Progress screen should be displayed
    /// </summary>
    /// <returns></returns>
    public static bool ShowDownloadScreen()
    {
        // Do not display if:
        // * A full update happened after the last download
        return !HasFullDownload() ||
            (PlayerPrefs.HasKey(kPP_UpdateTime) && GetPlayerPrefsLong(kPP_UpdateTime) > GetPlayerPrefsLong(kPP_DownloadTime));
    }

    public static bool HasFullDownload()
    {
        // Only the presence of the download time counts; StartDownload deletes it before
        // downloading, so an unfinished download reads as no download.
        return PlayerPrefs.HasKey(kPP_DownloadTime);
    }

    /// <summary>
    /// Returns the size cached by the last update check, or defaultSize if no check has stored one.
    /// </summary>
    public static long GetDownloadSize(long defaultSize)
    {
        return GetPlayerPrefsLong(kPP_DownloadSize, defaultSize);
    }

    public void OpenMap()
    {
        bool forceSummerData;
        var selectedArea = CurrentApplicationInfo.SingleAreaDynamicInfo.SetupSelectedArea(out forceSummerData);
        MenuControllerStartupResortSelection.OpenMap(selectedArea);
    }

    public override void Show()
    {
        base.Show();

        // expecting this to be null, since the download progress page gets dismissed on a successfull download
        if (dataDownloader != null)
        {
            Debug.LogError("DataDownloader already exists!");
        }
        // check for download here so that if update occurs while already on download progress page (happens on scene refresh)
        // download screen will be skipped if no additional check required

        StartCoroutine(CheckDownloadSizeCo());
    }

    void OnApplicationQuit()
    {
        // Cancels any running download so it does not continue past quit.
        OnPressCancel();
    }

    /// <summary>
    /// Called internally once every frame when this menu is open
    /// </summary>
    void Update()
    {
        if (dataDownloader != null)
        {
            var dataPercent = dataDownloader.Progress;

            // Progress is a 0..1 fraction, so 0.456 shows as "46" (with "%" if enabled).
            labelProgress.text = (displayProgress ? dataDownloader.Progress * 100 : 0).ToString("0") +
                                 (includePercentSingInProgress ? "%" : string.Empty);

            if (progressBarProgress != null)
                progressBarProgress.value = dataPercent;

        }
    }

    public void OnPressCancel()
    {
        // If downloading, cancel it..."
        if (dataDownloader != null)
        {
            // Set before cancelling so ProcessDownloadErrors treats the callback as a user cancel
            // and goes back without an error.
            canceledDownload = true;
            dataDownloader.CancelDownload();
        }
    }


    #region Download Files etc

    static DataDownloader CreateDataDownloader(FPArea area)
    {
        // Create a temporary AssetManager since the AssetManager may not be initialized
        var dataDownloader = new DataDownloader(new AssetManager()
        {
            SelectedCountry = area.Country,
            SelectedArea = area.Name
        },
        CurrentApplicationInfo.GetAmazonSettings());

        return dataDownloader;
    }

    DataDownloader CreateDataDownloader(out FPArea area)
    {
        bool forceSummerData;
        area = CurrentApplicationInfo.SingleAreaDynamicInfo.SetupSelectedArea(out forceSummerData);

        return CreateDataDownloader(area);
    }

    /// <summary>
    /// Determined server size of files and make sure there is enough room to download before downloading
    /// </summary>
    IEnumerator CheckDownloadSizeCo()
    {
        // Reset on each Show so a cancel from an earlier visit does not affect this one.
        canceledDownload = false;
        displayProgress = false;

        FPArea area;
        // This downloader is only for the size check; ProcessDownloadErrors clears it and
        // StartDownload makes a new one.
        dataDownloader = CreateDataDownloader(out area);

        DataDownloader.GetDownloadSizeResult result = new DataDownloader.GetDownloadSizeResult();
        var downloadStreamingBase = area.IsStreaming();

        // Check if only the streaming bases are enabled
        // Only download streaming bases in streaming mode

        yield return StartCoroutine(dataDownloader.GetDownloadSize(this, area.Season == MapSeason.Summer, downloadStreamingBase, result));

        if (ProcessDownloadErrors(result.result, result.exception))
        {
            // Determine download file size and uncompressed disk space required
            long dataFileDownloadSize, dataFilesNeeded;
            long areaDataFileNum, areaDataFileDownloadSize, areaDataDiskSpace;
            bool hasModifications;

            result.CalculateDownloadSize(out dataFileDownloadSize, out dataFilesNeeded, out areaDataFileNum, out areaDataFileDownloadSize, out areaDataDiskSpace, out hasModifications);
            // If space is short the page goes back without downloading.
            if (ModelDataManager.HasEnoughDiskSpace(dataFilesNeeded, areaDataFileNum))
                StartDownload();
            else
                PageSwitcher.instance.GoBack();
        }
    }

    static void SetDataIsNotDownloaded()
    {
        PlayerPrefs.DeleteKey(kPP_DownloadTime);
        PlayerPrefs.Save();
    }

    void StartDownload()
    {
        // Cleared first so a download that is interrupted or fails is never taken for a full one.
        SetDataIsNotDownloaded();

        displayProgress = true;

        FPArea area;
        dataDownloader = CreateDataDownloader(out area);

        var downloadStreamingBase = area.IsStreaming();
        dataDownloader.DownloadFiles(this, area.Season == MapSeason.Summer, downloadStreamingBase, OnDownloadComplete);
    }

    void OnDownloadComplete(float progress, DataDownloader.Result result, Exception exception, bool downloadedSummer)
    {
        if (ProcessDownloadErrors(result, exception))
        {
            // Saved only after success; ShowDownloadScreen compares this time with any later
            // update time.
            SetPlayerPrefsLong(kPP_DownloadTime, DateTime.Now.Ticks);
            CurrentApplicationInfo.DynamicInfo.DidFinishMapDownload();

            OpenMap();
        }
    }

    bool ProcessDownloadErrors(DataDownloader.Result result, Exception exception)
    {
        // The area is read before the downloader is cleared, because the error report needs it.
        var redownloadArea = dataDownloader.GetArea();
        // Cleared on every outcome so Update stops drawing progress and Show finds no leftover
        // downloader.
        dataDownloader = null;

        if (canceledDownload)
        {
            // The user already knows that it was canceled
            PageSwitcher.instance.GoBack();
        }
        else if (result == DataDownloader.Result.Success)
        {
            // Only success returns true; every other branch returns false to the caller.
            return true;
        }
        else if (result == DataDownloader.Result.Cancelled)
        {
            Debug.LogError("Internal error: this state should not happen");
        }
        else
        {
            Debug.LogError("Download failed: result: " + result + " exception: " + exception);

            FPErrorHandler.ReportError(result, "TordeLorDownloadProgressUI.ProcessDownloadErrors", redownloadArea);

            PageSwitcher.instance.GoBack();
        }

        return false;
    }

    #endregion

    #region CheckForUpdates

    public static void CheckForUpdates(MonoBehaviour parent, CoroutineResult<DataDownloader> dd, FPArea area, bool alwaysCheckForUpdate)
    {
        // If alwaysCheckForUpdate is false, will not check for updates
        // because we always display the updates

        // Spawn a coroutine that doesn't wait on the result.
        // We can check dd.val for the status
        parent.StartCoroutine(CheckForUpdatesCo(parent, dd, area, alwaysCheckForUpdate));
    }

    static IEnumerator CheckForUpdatesCo(MonoBehaviour parent, CoroutineResult<DataDownloader> dd, FPArea area, bool alwaysCheckForUpdate)
    {
        // With alwaysCheckForUpdate false and the download screen due anyway, the check is skipped
        // and dd.val stays null, so quit has nothing to cancel.
        if (alwaysCheckForUpdate == false && ShowDownloadScreen())
        {
            dd.val = null;
            yield break;
        }

        DataDownloader.GetDownloadSizeResult result = new DataDownloader.GetDownloadSizeResult();

        // create a new data downloader object with the selected area
        dd.val = CreateDataDownloader(area);

        var downloadStreamingBase = area.IsStreaming();
        yield return parent.StartCoroutine(dd.val.GetDownloadSize(parent, area.Season == MapSeason.Summer, downloadStreamingBase, result));

        // A failed check is only logged; the stored flags stay as they were.
        if (result.result != DataDownloader.Result.Success)
        {
            Debug.LogError("Failed to get download size: " + result.result + ", exception: " + result.exception);
        }
        else if (result.hasModifications)
        {
            Debug.Log("Update is available (force: " + result.forceUpdate + ")");

            // Determine download file size and uncompressed disk space required
            long dataFileDownloadSize, dataFilesNeeded;
            long areaDataFileNum, areaDataFileDownloadSize, areaDataDiskSpace;
            bool hasModifications;
            result.CalculateDownloadSize(out dataFileDownloadSize, out dataFilesNeeded, out areaDataFileNum, out areaDataFileDownloadSize, out areaDataDiskSpace, out hasModifications);


            // Always cache the size, since the one displayed here may not even be the one displayed in the npve screen
            SetPlayerPrefsLong(kPP_DownloadSize, dataFileDownloadSize);

            if (result.forceUpdate == false)
            {
                // Store the timestamp of when the update is found and whether download is needed
                // If an update is still required after comparing new version with what is currently downloaded
                // display the DownloadProgressPage
                SetPlayerPrefsLong(kPP_UpdateTime, DateTime.Now.Ticks);
            }
            else
            {
                // A forced update removes the download time, so the next start must download
                // again.
                SetDataIsNotDownloaded();
            }
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Second key, holding the low 32 bits of a long.
    /// </summary>
    static string GetPlayerPrefsLongName2(string name)
    {
        // Possible name collisions, but shouldn't occur :)
        return name + "#2";
    }

    static long GetPlayerPrefsLong(string name, long defaultValue)
    {
        return PlayerPrefs.HasKey(name) ? GetPlayerPrefsLong(name) : defaultValue;
    }

    /// <summary>
    /// The high half keeps its sign; the low half is masked to 32 bits so its sign bit does not
    /// spread. E.g. high 1 and low -1 read back as 0x1FFFFFFFF.
    /// </summary>
    static long GetPlayerPrefsLong(string name)
    {
        // Works in C#
        long msb = PlayerPrefs.GetInt(name);
        long lsb = PlayerPrefs.GetInt(GetPlayerPrefsLongName2(name)) & 0xffffffffL;
        return (msb << 32) | lsb;
    }

    /// <summary>
    /// PlayerPrefs only stores 32-bit ints, so the long is saved as two ints, high half under name
    /// and low half under name + "#2".
    /// </summary>
    static void SetPlayerPrefsLong(string name, long value)
    {
        long msb = value >> 32;
        long lsb = value & 0xffffffff;
        PlayerPrefs.SetInt(name, (int)msb);
        PlayerPrefs.SetInt(GetPlayerPrefsLongName2(name), (int)lsb);
        PlayerPrefs.Save();
    }

    #endregion
}
