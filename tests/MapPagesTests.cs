// The parts of the host's map scenes that the pages look up, pressed as the host's user presses them.
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class MapPagesTests
{
	/// <summary>The object pressed as NGUI presses it, and a few frames run.</summary>
	static void Press(GameObject go)
	{
		Host.User.Click(go);
		MapApp.RunUntil(() => false, 3);
	}

	static void Press(MenuControllerBase page, string name)
	{
		Press(page.MainMenuPanelGO.transform.Find(name).gameObject);
	}

	/// <summary>A tap on the ground at x, z: pressed and released as NGUI sends it to the map; true once the condition holds.</summary>
	static bool Tap(float x, float z, Func<bool> then)
	{
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, TerrainFacade.Instance.GetAltitude(x, z), z)));
		Input.SetMouseButton(0, true);
		Terrascope.Instance.SendMessage("OnPress", true);
		Engine.Tick(0.05f);
		Input.SetMouseButton(0, false);
		Terrascope.Instance.SendMessage("OnPress", false);
		return MapApp.RunUntil(then, 40);
	}

	/// <summary>The sample's map opened; the map's menu toggle pressed, then the main menu's button.</summary>
	static void Open(string button)
	{
		Press(FMMapUIController.instance.MenuToggleGO);
		Assert.True(MapApp.RunUntil(() => MenuControllerMapMainMenu.instance.IsShowing()));
		Press(MenuControllerMapMainMenu.instance, button);
	}

	static TestWorld Map()
	{
		var world = new TestWorld();
		MapApp.Start(world);
		Assert.True(MapApp.Open());
		return world;
	}

	/// <summary>A tap on a lift opens its pop-up with its name, icon and figures; its close button hides it.</summary>
	[Fact]
	public void ATapOnALiftShowsItsPopUp()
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

	static string[] Listed(MenuControllerPistesMenu menu)
	{
		return menu.listGenerator.GetComponentsInChildren<ListItemControllerPistesMenu>().Select(r => r.labelNameValue.text).OrderBy(n => n).ToArray();
	}

	/// <summary>
	/// A piste marked loved on its details page (its stars lit to its rating) is the one the loved filter keeps; the
	/// done filter then keeps none, as no piste is done.
	/// </summary>
	[Fact]
	public void TheLovedAndDoneFiltersNarrowThePistesList()
	{
		using (Map())
		{
			Terrascope.Instance.PisteManager.GetPisteById("13", false).Content.Rating = 3;
			var menu = MenuControllerPistesMenu.instance;
			Open("ButtonPistes");
			Assert.True(MapApp.RunUntil(() => menu.IsShowing() && Listed(menu).Length == 3));
			var row = menu.listGenerator.GetComponentsInChildren<ListItemControllerPistesMenu>().Single(r => r.labelNameValue.text == "RIDGE LINE");
			Press(row.background.gameObject);
			var details = MenuControllerPisteDetailsMenu.instance;
			Assert.True(MapApp.RunUntil(() => details.IsShowing()));
			Assert.Equal(new[] { true, true, true, false, false }, details.ratingStarsController.stars.Select(s => s.color.a > 0.5f));
			Press(details.toggleLovedIt.gameObject);
			Assert.True(Terrascope.Instance.PisteManager.GetPisteById("13", false).LovedIt);

			details.GoBackToPreviousMenu();
			Assert.True(MapApp.RunUntil(() => menu.IsShowing()));
			Press(menu.filtersGenerator.filterLovedIt);
			Assert.True(UserSettings.LovedItFilter);
			Assert.Equal(new[] { "RIDGE LINE" }, Listed(menu));
			Press(menu.filtersGenerator.filterDoneIt);
			Assert.Empty(Listed(menu));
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
			Open("ButtonMapObjects");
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

	/// <summary>A place opened from the restaurants list lights as many stars as its rating; its comments button opens its comments.</summary>
	[Fact]
	public void APlacesDetailsLightItsRatingAndOpenItsComments()
	{
		using (Map())
		{
			Terrascope.Instance.SymbolManager.GetAllSymbolsOfTypes(new System.Collections.Generic.List<SymbolType> { SymbolType.Restaurant }).Single().Content.Rating = 2;
			var list = MenuControllerRestaurantCafeBarMenu.instance;
			Open("ButtonRestaurants");
			Assert.True(MapApp.RunUntil(() => list.IsShowing()));
			var row = list.listItemsContainerGO.GetComponentsInChildren<ListItemControllerRestaurantCafeBarMenu>().Single(r => r.myManagedObject.Content.Name.ToString() == "Summit Hut");
			Press(row.listItemToggle.gameObject);
			var details = MenuControllerRestaurantDetailMenu.instance;
			Assert.True(MapApp.RunUntil(() => details.IsShowing()));
			Assert.Equal(new[] { true, true, false, false, false }, details.ratingStarsController.stars.Select(s => s.color.a > 0.5f));
			Press(details, "ButtonPressComments");
			Assert.True(MapApp.RunUntil(() => MenuControllerCommentsMenu.instance.IsShowing()));
		}
	}

	/// <summary>
	/// The moguls overlay fills the sample's moguls bowl on the terrain (the bowl's outline bounds the fill) and another
	/// overlay turns it off; the cliffs are outlined; a new beginners' zone (as the digitiser makes one) draws its outline.
	/// </summary>
	[Fact]
	public void ZoneOverlaysFillAndNewZonesAreDrawn()
	{
		using (Map())
		{
			var zones = Terrascope.Instance.ZoneManager;
			GameObject moguls = zones.terrainZones.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Moguls").gameObject;
			Assert.True(zones.HasData(ZoneType.Moguls) && zones.HasData(ZoneType.Cliffs));
			Assert.False(zones.HasData(ZoneType.OutOfBounds));
			zones.ShowZones(ZoneType.Moguls);
			Assert.True(moguls.activeSelf);
			Assert.True(zones.terrainZones.IsInsideZone(new Vector3(1850, 0, 1950), 0));
			Assert.False(zones.terrainZones.IsInsideZone(new Vector3(2500, 0, 2700), 0));
			zones.ShowZones(ZoneType.Altitude);
			Assert.False(moguls.activeSelf);

			var points = new[] { new Vector3(1000, 0, 1000), new Vector3(1200, 0, 1000), new Vector3(1200, 0, 1200), new Vector3(1000, 0, 1000) };
			var nursery = zones.LoadZonePolygon(new ZonePolygonDef { Name = "Nursery", ZoneType = ZoneType.Beginners, ModelPolygon = new Line(Guid.NewGuid(), points) });
			nursery.Show(true);
			Assert.Same(nursery, zones.GetZoneByName("Nursery"));
		}
	}

	/// <summary>
	/// The settings page from the main menu: a switch told apart by its name (the crosshair), the unit choice (feet,
	/// with the note to reload, closed by the pop-up's OK), a brightness slider; sign-out logs the user out.
	/// </summary>
	[Fact]
	public void TheSettingsPagesSwitchesSlidersAndSignOut()
	{
		using (Map())
		{
			var settings = MenuControllerSettingsMenu.instance;
			bool crosshair = UserSettings.CrosshairEnabled;
			Open("ButtonSettings");
			Assert.True(MapApp.RunUntil(() => settings.IsShowing()));
			MapApp.RunUntil(() => false, 6);
			Press(settings.toggleCrosshair.gameObject);
			Assert.Equal(!crosshair, UserSettings.CrosshairEnabled);

			Press(settings.toggleFeet.gameObject);
			Assert.Equal(UnitConverter.Type.Imperial, UnitConverter.CurrentUnits);
			UnitConverter.CurrentUnits = UnitConverter.Type.Metric;
			var popup = MenuControllerCenterPopup.instance;
			Assert.True(popup.IsShowing());
			Press(popup, "ButtonOK");
			Assert.False(popup.IsShowing());

			settings.sliderInnerTerrainBrightness.value = 0.25f;
			Assert.Equal(0.25f, Terrascope.Instance.LayerManager.AmbientLightFactor);

			Press(settings.buttonGOLogOut);
			Assert.True(MapApp.RunUntil(() => !FPUserManager.Instance.IsLoggedIn()));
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
	/// Picked from the area list, the map's SOS page lists the area's patrol and mountain rescue and calls the rescue's
	/// number; the sun stands where the map's origin and the date put it.
	/// </summary>
	[Fact]
	public void TheSosPageCallsTheAreasRescueAndTheSunIsPlaced()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			OpenFromList();
			Vector3 origin = CoordinateGeometry.WorldToModel(Terrascope.Instance.TerrainManager.MapMetaData.MapOriginLatitude, Terrascope.Instance.TerrainManager.MapMetaData.MapOriginLongitude, false);
			Assert.Equal(10000f, (GameObject.Find("Sun").transform.position - origin).magnitude, 0);

			var sos = MenuControllerSOSMenu.instance;
			Open("ButtonSOS");
			Assert.True(MapApp.RunUntil(() => sos.IsShowing()));
			var rows = sos.listItemsContainerGO.GetComponentsInChildren<ListItemControllerSOSMenu>();
			Assert.Equal(new[] { LocalizationUtils.LabelPistePatrol, "Sample Rescue" }, rows.Select(r => r.labelHeader.text));
			Press(rows[1].myButton.gameObject);
			Assert.Equal("tel://112", Application.OpenedURLs.Last());
		}
	}

	/// <summary>A summer map of two activities asks which one; the one pressed is the map's, and the question closes.</summary>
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
			var ski = menu.GetComponentsInChildren<ActivityToggle>().Single(t => t.label1.text == LocalizationUtils.MapActivityText(MapActivity.Ski).ToUpper());
			Press(ski.gameObject);
			Assert.Equal(MapActivity.Ski, Terrascope.Instance.CurrentActivity);
			Assert.True(MapApp.RunUntil(() => !menu.mainPanel.activeSelf));
		}
	}

	/// <summary>On the area list, a downloaded area's delete button asks first: cancel keeps the data, confirm deletes it.</summary>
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
		}
	}
}
