/*
 * After login, starts the data scene with downloadPage as both the default page and the download
 * page.
 */
using UnityEngine;

public class SingleAreaDownloadUIController : DownloadDataUIController
{
    public MenuControllerBase downloadPage;

    public override void OnLoginSuccess()
    {
        MonoBehaviourSingleton<AreaDataController>.Instance.BeginDataScene(downloadPage, downloadPage);
    }
}
