/*
 * Handles the download prompt's buttons. Download now shows a device warning and opens the
 * progress page. Later opens the map if a full download exists, or else returns to the native UI.
 * The third button opens wifi locations natively.
 */
using UnityEngine;
using AssemblyCSharp;

public class SingleAreaDownloadPage : MenuControllerBase
{
    [Header("DownloadUI")]
    public SingleAreaDownloadProgressPage downloadProgressPage;

    public void OnPressDownloadNow()
    {
        FMDownloadDataUIController.ShowUnsupportedDeviceWarning(true);
        PageSwitcher.instance.OpenPage(downloadProgressPage);
    }

    public void OnPressDownloadLater()
    {
        // A full download means a saved download time exists in PlayerPrefs.
        if (SingleAreaDownloadProgressPage.HasFullDownload())
        {
            downloadProgressPage.OpenMap();
        }
        else
        {
            if (CurrentApplicationInfo.GetApplicationType() != ApplicationType.TordeLor)
            {
                Debug.LogError("DownloadLater should not be displayed for apps other than TordeLor");
            }

            // Without downloaded data, return to the native UI
            TordeLorNative.Instance.GoBackToNativeUI();
        }
    }

    public void OnPressOpenWifiSpots()
    {
        TordeLorNative.Instance.OpenWifiLocations();
    }
}
