/*
 * Download page for the single area. It chooses between an update message and a first-download
 * message, and shows a size warning once the download size is known. While the size is unknown, it
 * polls for it every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TorlelinDownloadPage : SingleAreaDownloadPage
{
	#region Inspector variables
	public GameObject downloadLaterButton;
	public UILabel labelDownloadTypeText;
	public UILabel labelDownloadSizeWarning;

	/// <summary>
	/// 800 MiB, that is 838,860,800 bytes; the int product still fits below int.MaxValue.
	/// </summary>
	public long defaultDownloadSize = 800 * 1024 * 1024;
	#endregion

	#region MonoBehaviour
	public override void Show()
	{
		base.Show();

		var downloadable = SingleAreaDownloadProgressPage.HasFullDownload();

		downloadLaterButton.SetActive(downloadable);
		labelDownloadTypeText.text = downloadable ? TorlelinLocalizationUtils.UpdateAvailable : TorlelinLocalizationUtils.ReadyToDownload;

		var size = SingleAreaDownloadProgressPage.GetDownloadSize(-1);

		// A negative size is treated as not yet known, so the warning stays hidden while the
		// coroutine waits for a real value.
		if(size < 0) {
			StartCoroutine(CheckDownloadSize());
			EnableContents(false);
		}else {
			EnableContents(true);
		}
	}

	IEnumerator CheckDownloadSize()
	{
		long downloadSize = SingleAreaDownloadProgressPage.GetDownloadSize(-1);
		while(downloadSize < 0) {
			// Yielding a plain value waits one frame, so the size is checked again every frame.
			yield return downloadSize = SingleAreaDownloadProgressPage.GetDownloadSize(-1);
		}

		EnableContents(true);
	}
	#endregion

	#region Private functions
	void EnableContents(bool infoReady)
	{
		labelDownloadSizeWarning.gameObject.SetActive(infoReady);

		if (infoReady) {
			long size = SingleAreaDownloadProgressPage.GetDownloadSize (-1);
			labelDownloadSizeWarning.text = LocalizationUtils.DownloadSizeWarning(size);
		}
	}
	#endregion
}
