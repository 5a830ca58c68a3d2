// The settings screen saving and restoring the user's choices; menus through UIMainController and PageSwitcher; colour schemes.
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class ShellTests
{
	/// <summary>
	/// From the map's main menu the user opens Settings, picks feet (the note to reload closed by the pop-up's OK),
	/// French and crosshair, turns the GPS on and test mode, dims the terrain and lowers the texture budget, and closes the
	/// screen: the choices take effect, are saved, show again when the screen reopens, and come back from the saved
	/// preferences. Sign-out logs the user out.
	/// </summary>
	[Fact]
	public void SettingsChosenOnTheScreenTakeEffectAndAreRestored()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var settings = MenuControllerSettingsMenu.instance;
			UnitConverter.CurrentUnits = UnitConverter.Type.Metric;
			Assert.False(Terrascope.Instance.GpsDevice.IsRunning);

			MapApp.OpenFromMenu("ButtonSettings");
			Assert.True(MapApp.RunUntil(() => settings.IsShowing() && !MenuControllerMapMainMenu.instance.IsShowing()));
			Engine.Run(0.5f, 0.05f);
			Assert.True(settings.toggleMeters.value);
			Assert.False(settings.toggleGPS.value);

			MapApp.Press(settings.toggleFeet.gameObject);
			Assert.Equal(UnitConverter.Type.Imperial, UnitConverter.CurrentUnits);
			Assert.Equal(LocalizationUtils.MessageNeedMapReload, MenuControllerCenterPopup.instance.labelText.text);
			MapApp.Press(MenuControllerCenterPopup.instance, "ButtonOK");
			Assert.False(MenuControllerCenterPopup.instance.IsShowing());
			MapApp.Press(settings.toggleFrench.gameObject);
			Assert.True(LocalizationUtils.IsFrench);
			MapApp.Press(settings.toggleCrosshair.gameObject);
			Assert.True(UserSettings.CrosshairEnabled);
			MapApp.Press(settings.toggleGPS.gameObject);
			Assert.True(MapApp.RunUntil(() => Terrascope.Instance.GpsDevice.IsRunning, 100));
			MapApp.Press(settings.toggleTestMode.gameObject);
			Assert.True(UserSettings.TestModeEnabled);
			Assert.True(settings.onlyInTestModeControlsContainer.activeSelf);
			settings.sliderInnerTerrainBrightness.value = 0.25f;
			Assert.Equal(0.25f, Terrascope.Instance.LayerManager.AmbientLightFactor);
			// The texture budget slider spans 1..500 textures: a quarter of the way is 125.
			settings.sliderMaxTextureCount.value = 0.25f;
			Assert.Equal("125", settings.labelMaxTextureCountValue.text);
			Assert.Equal(125, TerrainTexturePool.InstanceSatelliteTextures.MaxTextureCount);

			MapApp.Press(settings.buttonCloseMenu.gameObject);
			Assert.True(MapApp.RunUntil(() => !settings.IsShowing() && !settings.MainMenuPanelGO.activeSelf));

			// Reopened, the screen shows the choices (test mode only lasts until the first showing on a map).
			UIMainController.instance.SwitchToMenu(settings);
			Assert.True(MapApp.RunUntil(() => settings.IsShowing()));
			Assert.True(settings.toggleFeet.value && !settings.toggleMeters.value);
			Assert.True(settings.toggleFrench.value && !settings.toggleEnglish.value);
			Assert.True(settings.toggleCrosshair.value);
			Assert.True(settings.toggleTestMode.value);
			Engine.Run(0.2f, 0.05f);
			Assert.True(settings.toggleGPS.value);

			// The saved preferences, read again as on the next start.
			PlayerPrefs.FilePath = PlayerPrefs.FilePath;
			Assert.Equal("French", UserSettings.Language);
			Assert.True(UserSettings.CrosshairEnabled);
			Assert.True(UserSettings.GPSEnabled);
			Assert.Equal(0.25f, UserSettings.Brightness);
			LocalizationUtils.SetLanguage("English");
			UnitConverter.CurrentUnits = UnitConverter.Type.Metric;
			Terrascope.Instance.GpsDevice.StopReceiving();

			MapApp.Press(settings.buttonGOLogOut);
			Assert.True(MapApp.RunUntil(() => !FPUserManager.Instance.IsLoggedIn()));
		}
	}

	/// <summary>
	/// On the map the nav bar opens the main menu; a menu opened from it replaces it and remembers it, its back button
	/// brings the main menu back, and the nav bar closes what is open.
	/// </summary>
	[Fact]
	public void MenusOpenFromTheMainMenuGoBackAndClose()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var main = MenuControllerMapMainMenu.instance;
			var pistes = MenuControllerTracksMenu.instance;
			Assert.False(UIMainController.instance.IsAnyMenuShowing());

			MapApp.Press(FMMapUIController.instance.MenuToggleGO);
			Assert.True(MapApp.RunUntil(() => main.IsShowing() && main.MainMenuPanelGO.activeSelf));
			MapApp.Press(main, "ButtonTracks");
			Assert.True(MapApp.RunUntil(() => pistes.IsShowing() && !main.IsShowing() && !main.MainMenuPanelGO.activeSelf));
			Assert.Same(main, pistes.menuControllerPreviousMenu);

			pistes.GoBackToPreviousMenu();
			Assert.True(MapApp.RunUntil(() => main.IsShowing() && !pistes.IsShowing() && !pistes.MainMenuPanelGO.activeSelf));

			MapApp.Press(FMMapUIController.instance.MenuToggleGO);
			Assert.True(MapApp.RunUntil(() => !UIMainController.instance.IsAnyMenuShowing() && !main.MainMenuPanelGO.activeSelf));
		}
	}

	/// <summary>
	/// PageSwitcher keeps one page showing: opening hides the one before, back walks the history (also from a page's own
	/// back button), a history can be laid down at once, a destroyed page drops out, and closing forgets the history.
	/// </summary>
	[Fact]
	public void PageSwitcherShowsOnePageAndWalksBackThroughItsHistory()
	{
		using (var world = new TestWorld())
		{
			// The start-up pages: the sign-in, the delete confirmation, and the area's download page (its back goes through the switcher).
			MapApp.Start(world);
			Assert.True(MapApp.RunUntil(() => MapApp.AreaRows() != null));
			var switcher = PageSwitcher.instance;
			MenuControllerBase a = Object.FindObjectOfType<MenuControllerStartupUserSignIn>(), b = MenuControllerConfirmDeleteAreaDataPanel.instance, c = Object.FindObjectOfType<SingleAreaDownloadPage>();
			switcher.OpenPage(c, true);
			System.Func<bool[]> shown = () => new[] { a.MainMenuPanelGO.activeSelf, b.MainMenuPanelGO.activeSelf, c.MainMenuPanelGO.activeSelf };

			switcher.OpenPage(a);
			switcher.OpenPage(b);
			Assert.Equal(new[] { false, true, false }, shown());
			// Opening a page already in the history moves it to the top.
			switcher.OpenPage(a);
			switcher.OpenPage(c);
			c.GoBackToPreviousMenu();
			Assert.Equal(new[] { true, false, false }, shown());
			switcher.GoBack();
			Assert.Equal(new[] { false, true, false }, shown());
			switcher.GoBack();
			Assert.Equal(new[] { false, false, false }, shown());
			switcher.GoBack();

			switcher.OpenPageWithHistory(a, b, c);
			Assert.Equal(new[] { false, false, true }, shown());
			Object.DestroyImmediate(b.gameObject);
			switcher.GoBack();
			Assert.True(a.MainMenuPanelGO.activeSelf);
			switcher.OpenPage(c, true);
			switcher.GoBack();
			Assert.False(a.MainMenuPanelGO.activeSelf || c.MainMenuPanelGO.activeSelf);

			switcher.OpenPage(a);
			switcher.OpenPage(c);
			switcher.CloseMenu();
			switcher.GoBack();
			Assert.False(a.MainMenuPanelGO.activeSelf || c.MainMenuPanelGO.activeSelf);
		}
	}

	/// <summary>
	/// The map's pistes take their line and menu colours from the scheme's set for the area's region (the US set only in
	/// the US), highlighted lines the skin's highlight; routes in the menus take their grade's colour.
	/// </summary>
	[Fact]
	public void TheColourSchemeColoursTheMapsPistesAndRoutes()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var scheme = CurrentApplicationInfo.GetColorScheme<FMColorScheme>();
			var pistes = Terrascope.Instance.PisteManager.Pistes;
			var summit = pistes.Single(p => p.Content.PisteType == PisteType.Red);
			var valley = pistes.Single(p => p.Content.PisteType == PisteType.Blue);

			Color red = scheme.pisteColorsEU.colors.Single(c => c.pisteType == PisteType.Red).lineColor;
			Assert.Equal(red, summit.GetColour(false));
			Assert.Equal(scheme.pisteColorsEU.colors.Single(c => c.pisteType == PisteType.Blue).lineColor, valley.GetColour(false));
			Assert.Equal(CurrentApplicationInfo.GetAppSkin().LineHighlightColour, summit.GetColour(true));
			Assert.Equal(red, summit.GetMenuColor());
			Assert.Equal(Color.Lerp(red, Color.white, 0.3f), summit.GetMenuColorLight());

			Terrascope.Instance.TerrainManager.MapMetaData.Region = Region.USA;
			Assert.Equal(scheme.pisteColorsUSA.colors.Single(c => c.pisteType == PisteType.Red).lineColor, summit.GetColour(false));
			Assert.NotEqual(red, summit.GetColour(false));

			// The route as the routes list shows it (RouteManagedObject keeps the set of the first ApplicationInfo in a static).
			var routeObject = Terrascope.Instance.RouteManager.Items.Single();
			var route = new RouteManagedObjectProxy(routeObject);
			Color grade = scheme.routeColors.colors.Single(c => c.grade == routeObject.Content.Grade).lineColor;
			Assert.Equal(grade, route.MenuColor);
			Assert.Equal(Color.Lerp(grade, Color.white, 0.3f), route.MenuColorLight);
		}
	}
}
