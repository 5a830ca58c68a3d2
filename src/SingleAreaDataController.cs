/*
 * Sets up the app's single area, starts a background update check, then opens either the map or
 * the download page. The check stores its downloader in dataDownloader, which is cancelled if the
 * app quits while it is set.
 */
using UnityEngine;

public class SingleAreaDataController : AreaDataController
{
    CoroutineResult<DataDownloader> dataDownloader = new CoroutineResult<DataDownloader>();

    public override void BeginDataScene(MenuControllerBase defaultPage, MenuControllerBase areaDownloadPage)
    {
        bool forceSummerData;
        var selectedArea =
            CurrentApplicationInfo.SingleAreaDynamicInfo.SetupSelectedArea(out forceSummerData);


        // Will check in background
        SingleAreaDownloadProgressPage.CheckForUpdates(this, dataDownloader, selectedArea, forceSummerData);

        // Decided right away from saved prefs, without waiting for the background check.
        if (!SingleAreaDownloadProgressPage.ShowDownloadScreen())
        {
            OpenMap(selectedArea);
        }
        else
        {
            PageSwitcher.instance.OpenPage(areaDownloadPage);
        }
    }


    void OnApplicationQuit()
    {
        if (dataDownloader.val != null)
        {
            dataDownloader.val.CancelDownload();
        }
    }
}
