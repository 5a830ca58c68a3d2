// The parts of the host's map scenes that the pages look up, pressed as the host's user presses them.
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;
using static MapApp;

public class MapPagesTests
{
	/// <summary>A tap on the ground at x, z: pressed and released as NGUI sends it to the map; true once the condition holds.</summary>
	internal static bool Tap(float x, float z, Func<bool> then)
	{
		Host.UserPresses.TouchMap(true, x, z);
		Engine.Tick(0.05f);
		Host.UserPresses.TouchMap(false);
		return MapApp.RunUntil(then, 40);
	}

	static TestWorld Map()
	{
		var world = new TestWorld();
		MapApp.Start(world);
		Assert.True(MapApp.Open());
		return world;
	}

	/// <summary>
	/// A tap on a lift opens its pop-up with its name, icon and figures; its close button hides it. A tap on a symbol (its
	/// collider, beside the lift) opens the symbol's pop-up, not the lift's.
	/// </summary>
	[Fact]
	public void ATapOnALiftOrASymbolShowsItsPopUp()
	{
		using (Map())
		{
			var popUp = FMMapUIController.instance.mapSummary_LiftSymbol;
			Assert.True(Tap(2575, 1175, () => popUp.IsShowing()));
			Assert.Equal("VALLEY DRAG", popUp.labelNameValue.text);
			Assert.StartsWith(LocalizationUtils.PropType(LocalizationUtils.LiftTypeDisplayText(LiftType.Drag)), popUp.labelTypeValue.text);
			Assert.Equal("popup_Icon_Lift_Drag_@2x", popUp.headerIcon.GetComponent<UITexture>().mainTexture.name);
			Press(popUp.widgetsContainerGO.transform.Find("HandleClosePopupButtonClick").gameObject);
			Assert.True(MapApp.RunUntil(() => !popUp.IsShowing()));

			var symbolPopUp = FMMapUIController.instance.mapSummary_MapSymbol;
			Assert.True(Tap(2750, 800, () => symbolPopUp.IsShowing()));
			Assert.Equal("CAR PARK", symbolPopUp.labelNameValue.text);
			Assert.False(popUp.IsShowing());
		}
	}

	/// <summary>
	/// A tapped piste's pop-up opens its profile; the profile's fly-through button flies the piste, and a tap on the
	/// map stops the flight.
	/// </summary>
	[Fact]
	public void APistesProfileFliesThePisteUntilATap()
	{
		using (Map())
		{
			var ui = FMMapUIController.instance;
			Assert.True(Tap(1700, 1700, () => ui.mapSummary_Piste.IsShowing()));
			Assert.Equal("SUMMIT RUN", ui.mapSummary_Piste.labelTitle.text);
			Press(ui.mapSummary_Piste.buttonProfile.gameObject);
			Assert.True(MapApp.RunUntil(() => ui.mapSummary_Profile.IsShowing() && MenuControllerProfileWidgetDisplayMenu.instance.IsShowing()));
			Assert.Equal("Piste/Route Pop-Up Info - Summit Run", ui.mapSummary_Profile.name);

			Press(ui.mapSummary_Profile.widgetsContainerGO.transform.Find("Piste PopUp Flythrough Button").gameObject);
			var fly = Terrascope.Instance.FlyThroughController;
			Assert.True(fly.GetIsInProgress());
			Assert.True(Tap(1000, 1000, () => !fly.GetIsInProgress()));
		}
	}

	/// <summary>
	/// The map-objects page from the main menu: the lifts' row hides the lifts and the lines' row shows them again; a
	/// road type's row hides that type (the roads' row turns mixed); the symbols' row hides every symbol and the labels.
	/// </summary>
	[Fact]
	public void TheMapObjectsPageShowsAndHidesLinesRoadsAndSymbols()
	{
		using (Map())
		{
			var t = Terrascope.Instance;
			var page = MenuControllerMapObjects.instance;
			OpenFromMenu("ButtonMapObjects");
			Assert.True(MapApp.RunUntil(() => page.IsShowing()));
			Func<string, MapObjectBase.State> state = name => page.MainMenuPanelGO.transform.Find(name).GetComponent<MapObjectBase>().state;
			Assert.Equal(MapObjectBase.State.On, state("Lifts"));

			Press(page, "Lifts");
			Assert.False(t.LiftManager.LiftsEnabled);
			Assert.Equal(MapObjectBase.State.Off, state("Lifts"));
			// The lines' row turns on every kind it holds (the sample has no off-piste line, so it stays mixed).
			Press(page, "Lines");
			Assert.True(t.LiftManager.LiftsEnabled);
			Assert.Equal(MapObjectBase.State.On, state("Lifts"));
			Assert.Equal(MapObjectBase.State.Mixed, state("Lines"));

			Press(page, "Roads Track");
			Assert.False(t.RoadManager.Visibility.IsTypeVisible(PathType.Track));
			Assert.True(t.RoadManager.Visibility.IsTypeVisible(PathType.MinorRoad));
			Assert.Equal(MapObject.State.Mixed, page.MainMenuPanelGO.transform.Find("Roads").GetComponent<MapObject>().state);

			Press(page, "Symbols");
			Assert.False(t.SymbolManager.Visibility.IsTypeVisible(SymbolType.Restaurant));
			Assert.False(t.LabelManager.Enabled);
			Assert.Equal(MapObjectBase.State.Off, state("SymbolsGroup"));
		}
	}

	/// <summary>The sample area picked on the area list (whose row shows the area's picture), its map open.</summary>
	static void OpenFromList()
	{
		Func<ListItemControllerResortSelectionMenu> row = () => UnityEngine.Object.FindObjectsOfType<ListItemControllerResortSelectionMenu>().FirstOrDefault(r => r.areaId == MapApp.AreaId);
		// Once the area's data is found (the row offers delete), the row opens its map. It shows the sample's own picture
		// (16 pixels square), not the blank winter default.
		Func<Texture> picture = () => row().GetComponent<AreaImageController>().photoArea.mainTexture;
		Assert.True(MapApp.RunUntil(() => row() != null && row().buttonDelete.gameObject.activeSelf && picture() != null));
		Assert.Equal(16, picture().width);
		Press(row().spriteBg.gameObject);
		Assert.True(MapApp.RunUntil(() => FMMapUIController.instance != null && !SceneLoader.Instance.IsLaunchingScenes()));
	}

	/// <summary>
	/// Picked from the area list, the map's SOS page lists the area's patrol (no number) and mountain rescue and calls the
	/// rescue's number; it shows the live GPS position, with the altitude while it is over the map's terrain.
	/// </summary>
	[Fact]
	public void TheSosPageCallsTheAreasRescueAndShowsTheLiveGpsPosition()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			OpenFromList();
			var sos = MenuControllerSOSMenu.instance;
			OpenFromMenu("ButtonSOS");
			Assert.True(MapApp.RunUntil(() => sos.IsShowing()));
			var rows = sos.listItemsContainerGO.GetComponentsInChildren<ListItemControllerSOSMenu>();
			Assert.Equal(new[] { LocalizationUtils.LabelPistePatrol, "Sample Rescue" }, rows.Select(r => r.labelHeader.text));
			Assert.Equal(LocalizationUtils.MessageNoNumber, rows[0].labelPhoneNr.text);
			Press(rows[1].myButton.gameObject);
			Assert.Equal("tel://112", Application.OpenedURLs.Last());

			Assert.Equal(LocalizationUtils.MessageNotAvailable, sos.gpsLocationLabel.text);
			// A fix over the middle of the sample area (its origin is 46.5 N, 8 E; 4 km square).
			Input.location.SetFix(46.518f, 8.026f, 1900f, 5f);
			Assert.True(MapApp.RunUntil(() => sos.gpsLocationLabel.text.Contains("\n")));
			var location = Terrascope.Instance.GpsDevice.Location;
			Assert.Equal(location.DisplayLatitude + "  " + location.DisplayLongitude + "\n" + LocalizationUtils.LabelAltitudeAbbr(location.DisplayAltitude), sos.gpsLocationLabel.text);
		}
	}

	/// <summary>
	/// A returning user without premium whose last run ended in the map: the app may not skip the download pages
	/// (CanDownloadMaps), so it opens the many-areas app's own, the area list, where the downloaded area opens again; the
	/// settings page's exit-map button goes back to the area list.
	/// </summary>
	[Fact]
	public void AReturningUserWithoutPremiumWhoseRunEndedInTheMapOpensTheAreaFromTheList()
	{
		using (var world = new TestWorld())
		{
			var options = new Host.Options { Downloaded = true };
			MapApp.Start(world, options);
			OpenFromList();
			Assert.Equal(MapApp.AreaId, UserSettings.LastLoadedAreaId);
			Engine.Reset();
			Host.Program.Start(options);
			OpenFromList();
			OpenFromMenu("ButtonSettings");
			Assert.True(MapApp.RunUntil(() => MenuControllerSettingsMenu.instance.IsShowing()));
			Press(MenuControllerSettingsMenu.instance, "ExitMapButtonPress");
			Assert.True(MapApp.RunUntil(() => FMMapUIController.instance == null && MapApp.AreaRows() != null));
		}
	}

	/// <summary>The SOS numbers of the area's configuration file take the place of the area's own.</summary>
	[Fact]
	public void TheSosPageListsTheAreaConfigurationsNumbersFirst()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			var config = new AreaConfiguration();
			config.SOSInfoList.Add(new SOSInfo("Air rescue", "Helicopter", "1414", "1414"));
			AssetManager.SaveAsXml(config, Path.Combine(world.Folder, "Data", "Packages", "Sampleland", "SampleValley", "Configs", "AreaConfig.xml"));
			Assert.True(MapApp.Open());
			OpenFromMenu("ButtonSOS");
			Assert.True(MapApp.RunUntil(() => MenuControllerSOSMenu.instance.IsShowing()));
			var row = Assert.Single(MenuControllerSOSMenu.instance.listItemsContainerGO.GetComponentsInChildren<ListItemControllerSOSMenu>());
			Assert.Equal("AIR RESCUE", row.labelHeader.text);
			Press(row.myButton.gameObject);
			Assert.Equal("tel://1414", Application.OpenedURLs.Last());
		}
	}

	/// <summary>
	/// A summer map of two activities asks which one, a toggle each; the one pressed is the map's and the user's, and the
	/// question closes.
	/// </summary>
	[Fact]
	public void ASummerMapAsksForTheActivity()
	{
		using (var world = new TestWorld())
		{
			UserSettings.CurrentSeason = MapSeason.Summer;
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var menu = UnityEngine.Object.FindObjectOfType<ActivitySelectionMenu>();
			Assert.True(menu.mainPanel.activeSelf);
			var toggles = menu.GetComponentsInChildren<ActivityToggle>().Where(t => t.gameObject.activeSelf).ToArray();
			Assert.Equal(2, toggles.Length);
			var changes = new System.Collections.Generic.List<MapActivity?>();
			Terrascope.Instance.OnActivityChange += a => changes.Add(a);
			Press(toggles.Single(t => t.label1.text == LocalizationUtils.MapActivityText(MapActivity.Ski).ToUpper()).gameObject);
			Assert.Equal(MapActivity.Ski, Terrascope.Instance.CurrentActivity);
			Assert.Equal(MapActivity.Ski, UserSettings.CurrentActivity);
			Assert.Equal(new MapActivity?[] { MapActivity.Ski }, changes);
			Assert.True(MapApp.RunUntil(() => !menu.mainPanel.activeSelf));
		}
	}

	/// <summary>A summer map of one activity, or whose activity the user chose on an earlier visit, does not ask.</summary>
	[Fact]
	public void ASummerMapOfOneActivityOrAChosenOneDoesNotAsk()
	{
		foreach (var chosen in new MapActivity?[] { null, MapActivity.Hike })
		{
			using (var world = new TestWorld())
			{
				UserSettings.CurrentSeason = MapSeason.Summer;
				if (chosen != null) UserSettings.CurrentActivity = chosen.Value;
				MapApp.Start(world);
				var area = MapApp.Area();
				if (chosen == null) area.Activities = new System.Collections.Generic.List<MapActivity> { MapActivity.Climb };
				Assert.True(MapApp.Open(area));
				Assert.False(UnityEngine.Object.FindObjectOfType<ActivitySelectionMenu>().mainPanel.activeSelf);
				Assert.Equal(chosen ?? MapActivity.Climb, Terrascope.Instance.CurrentActivity);
			}
		}
	}

	/// <summary>On the area list, a downloaded area's delete button asks first: cancel keeps the data, confirm deletes it and the area can be downloaded again.</summary>
	[Fact]
	public void DeletingAnAreasDataIsConfirmedOrCancelled()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Func<ListItemControllerResortSelectionMenu> row = () => UnityEngine.Object.FindObjectsOfType<ListItemControllerResortSelectionMenu>().FirstOrDefault(r => r.areaId == MapApp.AreaId);
			Assert.True(MapApp.RunUntil(() => row() != null && row().buttonDelete.gameObject.activeSelf));
			var confirm = MenuControllerConfirmDeleteAreaDataPanel.instance;
			string heightmaps = Path.Combine(world.Folder, "Data", "Packages", "Sampleland", "SampleValley", "Heightmaps");
			Press(row().buttonDelete.gameObject);
			Assert.True(confirm.IsShowing());
			Press(confirm, "ButtonCancel");
			Assert.False(confirm.IsShowing());
			Assert.True(Directory.Exists(heightmaps));

			Press(row().buttonDelete.gameObject);
			Press(confirm, "ButtonConfirm");
			Assert.True(MapApp.RunUntil(() => !Directory.Exists(heightmaps)));
			Assert.Equal(ModelDataManager.DownloadStatus.ReadyToDownload, row().area.DownloadStatus);
			Assert.False(row().area.ActiveDownloadInfo.HadUpdateCheck);
		}
	}

	/// <summary>Leaving the map: the loading screen that follows the first one while the map unloads shows the activity indicator.</summary>
	[Fact]
	public void TheMapUnloadsWithTheActivityIndicatorShown()
	{
		using (Map())
		{
			FMMapUIController.instance.ExitMap();
			var label = SceneLoader.Instance.loadingScreen.labelStatus;
			Assert.True(MapApp.RunUntil(() => label.text.Contains(LocalizationUtils.LoadingMessageUnloadingBigmap)));
			Assert.True(Handheld.ActivityIndicatorShown);
		}
	}
}
