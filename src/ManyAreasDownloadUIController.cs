/*
 * After login, this starts the area data scene. It opens the detail page directly when the
 * controller is set to a single area, and the area selection page otherwise.
 */
using UnityEngine;

public class ManyAreasDownloadUIController : DownloadDataUIController {
    // Inspector settings
	public MenuControllerBase areaSelectionPage;
	public MenuControllerBase areaDetailPage;

	// DownloadDataUIController
	public override void OnLoginSuccess() {
		var next = AreaDataController.GetInstance<ManyFPAreasDataController>().useOnlySingleArea? areaDetailPage : areaSelectionPage;
		AreaDataController.Instance.BeginDataScene(next, areaDetailPage);
	}
}
