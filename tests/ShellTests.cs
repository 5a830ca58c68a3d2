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
			MapScene.Start(world);
			Assert.True(MapScene.Open());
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
			Assert.True(MapScene.RunUntil(() => MenuControllerMapMainMenu.instance.IsShowing()));
			MenuControllerMapMainMenu.instance.OnButtonSettings();
			Assert.True(MapScene.RunUntil(() => settings.IsShowing() && !MenuControllerMapMainMenu.instance.IsShowing()));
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
			Assert.True(MapScene.RunUntil(() => Terrascope.Instance.GpsDevice.IsRunning, 100));
			settings.sliderInnerTerrainBrightness.value = 0.25f;
			Assert.Equal(0.25f, Terrascope.Instance.LayerManager.AmbientLightFactor);
			// The texture budget slider spans 1..500 textures: a quarter of the way is 125.
			settings.sliderMaxTextureCount.value = 0.25f;
			Assert.Equal("125", settings.labelMaxTextureCountValue.text);
			Assert.Equal(125, TerrainTexturePool.InstanceSatelliteTextures.MaxTextureCount);

			Click(settings.buttonCloseMenu);
			Assert.True(MapScene.RunUntil(() => !settings.IsShowing() && !settings.MainMenuPanelGO.activeSelf));

			// Reopened, the screen shows the choices (test mode only lasts until the first showing on a map).
			UIMainController.instance.SwitchToMenu(settings);
			Assert.True(MapScene.RunUntil(() => settings.IsShowing()));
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
		}
	}
}
