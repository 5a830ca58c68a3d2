// The map UI's track parts: the record toggle and the recording menu's buttons, the locate-me button, the GPX importer's page.
using UnityEngine;

namespace Host
{
	public static class SceneMapTracks
	{
		/// <summary>Called by SceneMap.BuildUI once the pages are made, before they get their sliding parts.</summary>
		public static void UI(GameObject ui, FMMapUIController fm)
		{
			// The record toggle is the recording menu's toggle: switched on it opens the menu, switched off it closes it.
			var rec = fm.menuControllerRecordingMenu;
			rec.myToggle = fm.recordMenuToggle;
			fm.recordMenuToggle.onChange.Add(new EventDelegate(fm, "OnToggleRecButton"));
			Make.OnClick(rec.buttonStartGO, rec, "OnButtonStartPress");
			Make.OnClick(rec.buttonPauseGO, rec, "OnButtonPausePress");
			Make.OnClick(rec.buttonResumeGO, rec, "OnButtonResumePress");
			Make.OnClick(rec.buttonSaveGO, rec, "OnButtonSavePress");
			Make.OnClick(rec.buttonDiscardGO, rec, "OnButtonDiscardPress");

			// The navigation HUD with the locate-me toggle, whose click flies the camera to the GPS position.
			var navigation = Make.Child<FMNavigationUIController>(ui, "NavigationUI");
			navigation.locateMeToggle = Make.Child<UIToggle>(navigation.gameObject, "LocateMe");
			navigation.locateMeToggle.gameObject.AddComponent<LocationButtonHandler>();
			Make.Wire(navigation, 1);

			GpxImporter(ui);
		}

		/// <summary>
		/// The dev build's GPX importer: a button opens its page, where the file's path (typed or browsed) and the track's
		/// name are given, a toggle chooses an off-piste line or a track, and the import button (the importer's own
		/// object) imports it; the batch button imports every file of a folder as tracks.
		/// </summary>
		static void GpxImporter(GameObject ui)
		{
			var page = Make.Widget(ui, "GPXImportPage").gameObject;
			var importer = Make.Child<GPXImporter>(page, "ButtonImport");
			importer.uiGO = page;
			importer.gpxPathInput = Make.Input(page, "InputPath");
			importer.gpxPathInput.onChange.Add(new EventDelegate(importer, "OnFilePathInput"));
			Make.Input(page, "InputName").onChange.Add(new EventDelegate(importer, "OnTrackNameInput"));
			var offPiste = Make.Child<UIToggle>(page, "ToggleOffPiste");
			offPiste.startsActive = importer.saveAsOffPisteLine;
			offPiste.onChange.Add(new EventDelegate(() => importer.saveAsOffPisteLine = UIToggle.current.value));
			Make.Button(page, "ButtonBrowse").onClick.Add(new EventDelegate(importer, "OnBrowseClick"));
			Make.Button(page, "ButtonBatch").onClick.Add(new EventDelegate(importer, "OnBatchClick"));
			page.SetActive(false);
			Make.Button(ui, "ButtonImportGPX").onClick.Add(new EventDelegate(importer, "Activate"));
		}
	}
}
