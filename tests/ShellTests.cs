// Issue 7: the settings screen saving and restoring the user's choices; menus through UIMainController and PageSwitcher; colour schemes.
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class ShellTests
{
	/// <summary>Hooks a control to a handler of the page, as the scene file's inspector lists do (names are what OnSelectedToggleChange dispatches on).</summary>
	static void Hook(UIToggle toggle, MonoBehaviour page, string handler, string name = null)
	{
		if (name != null) toggle.gameObject.name = name;
		toggle.onChange.Add(new EventDelegate(page, handler));
	}

	static void Hook(UIProgressBar slider, MonoBehaviour page, string handler)
	{
		slider.onChange.Add(new EventDelegate(page, handler));
	}

	static void Click(Component c)
	{
		c.gameObject.SendMessage("OnClick");
	}

	/// <summary>
	/// From the map's main menu the user opens Settings, picks feet, French, crosshair and test mode, turns the GPS on,
	/// dims the terrain and lowers the texture budget, and closes the screen: the choices take effect, are saved, show
	/// again when the screen reopens, and come back from the saved preferences.
	/// </summary>
	[Fact]
	public void SettingsChosenOnTheScreenTakeEffectAndAreRestored()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var settings = MenuControllerSettingsMenu.instance;
			Hook(settings.toggleCrosshair, settings, "OnSelectedToggleChange", "Control_ToggleSlider_Settings_3_Crosshair");
			Hook(settings.toggleGPS, settings, "OnSelectedToggleChange", "Control_ToggleSlider_Settings_GPS");
			Hook(settings.toggleTestMode, settings, "OnSelectedToggleChange", "Control_ToggleSlider_Settings_4_TestMode");
			Hook(settings.toggleMeters, settings, "OnToggleMetters");
			Hook(settings.toggleFeet, settings, "OnToggleMetters");
			Hook(settings.toggleEnglish, settings, "OnToggleLanguage");
			Hook(settings.toggleFrench, settings, "OnToggleLanguage");
			Hook(settings.sliderInnerTerrainBrightness, settings, "OnInnerTerrainBrightnessSliderValueChanged");
			Hook(settings.sliderMaxTextureCount, settings, "OnMaxTextureCountSliderValueChanged");
			UnitConverter.CurrentUnits = UnitConverter.Type.Metric;
			Assert.False(Terrascope.Instance.GpsDevice.IsRunning);

			FMMapUIController.instance.ToggleBottomNavBar();
			Assert.True(MapApp.RunUntil(() => MenuControllerMapMainMenu.instance.IsShowing()));
			MenuControllerMapMainMenu.instance.OnButtonSettings();
			Assert.True(MapApp.RunUntil(() => settings.IsShowing() && !MenuControllerMapMainMenu.instance.IsShowing()));
			Engine.Run(0.5f, 0.05f);
			Assert.True(settings.toggleMeters.value);
			Assert.False(settings.toggleGPS.value);

			Click(settings.toggleFeet);
			Assert.Equal(UnitConverter.Type.Imperial, UnitConverter.CurrentUnits);
			Assert.Equal(LocalizationUtils.MessageNeedMapReload, MenuControllerCenterPopup.instance.labelText.text);
			Click(settings.toggleFrench);
			Assert.True(LocalizationUtils.IsFrench);
			Click(settings.toggleCrosshair);
			Assert.True(UserSettings.CrosshairEnabled);
			Click(settings.toggleTestMode);
			Assert.True(UserSettings.TestModeEnabled);
			Assert.True(settings.onlyInTestModeControlsContainer.activeSelf);
			Click(settings.toggleGPS);
			Assert.True(MapApp.RunUntil(() => Terrascope.Instance.GpsDevice.IsRunning, 100));
			settings.sliderInnerTerrainBrightness.value = 0.25f;
			Assert.Equal(0.25f, Terrascope.Instance.LayerManager.AmbientLightFactor);
			// The texture budget slider spans 1..500 textures: a quarter of the way is 125.
			settings.sliderMaxTextureCount.value = 0.25f;
			Assert.Equal("125", settings.labelMaxTextureCountValue.text);
			Assert.Equal(125, TerrainTexturePool.InstanceSatelliteTextures.MaxTextureCount);

			Click(settings.buttonCloseMenu);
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

			FMMapUIController.instance.ToggleBottomNavBar();
			Assert.True(MapApp.RunUntil(() => main.IsShowing() && main.MainMenuPanelGO.activeSelf));
			main.OnButtonTracks();
			Assert.True(MapApp.RunUntil(() => pistes.IsShowing() && !main.IsShowing() && !main.MainMenuPanelGO.activeSelf));
			Assert.Same(main, pistes.menuControllerPreviousMenu);

			pistes.GoBackToPreviousMenu();
			Assert.True(MapApp.RunUntil(() => main.IsShowing() && !pistes.IsShowing() && !pistes.MainMenuPanelGO.activeSelf));

			FMMapUIController.instance.ToggleBottomNavBar();
			Assert.True(MapApp.RunUntil(() => !UIMainController.instance.IsAnyMenuShowing() && !main.MainMenuPanelGO.activeSelf));
		}
	}

	static T Page<T>(string name) where T : MenuController
	{
		var page = Host.Make.Menu<T>(null, name);
		page.usePageSwitcher = true;
		return page;
	}

	/// <summary>
	/// PageSwitcher keeps one page showing: opening hides the one before, back walks the history (also from a page's own
	/// back button), a history can be laid down at once, a destroyed page drops out, and closing forgets the history.
	/// </summary>
	[Fact]
	public void PageSwitcherShowsOnePageAndWalksBackThroughItsHistory()
	{
		using (new TestWorld())
		{
			Host.Prefabs.Register(new Host.Options());
			MenuControllerCenterPopup a = null, b = null, c = null;
			PageSwitcher switcher = null;
			Engine.Build(() =>
			{
				switcher = new GameObject("UI").AddComponent<PageSwitcher>();
				new GameObject("Main").AddComponent<UIMainController>();
				new GameObject("Shared").AddComponent<FMSharedUIController>().statusBar = new GameObject("StatusBar");
				a = Page<MenuControllerCenterPopup>("A");
				b = Page<MenuControllerCenterPopup>("B");
				c = Page<MenuControllerCenterPopup>("C");
			});
			Engine.Tick(0.05f);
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
