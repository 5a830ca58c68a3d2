/*
 * Drives the settings screen: each Show copies subscription, attribution, version and user-setting
 * values into the widgets, and NGUI callbacks write user changes back to UserSettings, the unit
 * converter, localisation, the GPS device and the terrain and lighting managers. Two flags gate
 * the callbacks: isInitialized is true between Show and Hide, and togglesInitialized turns true
 * 0.2 s after Show, so value changes caused by Show filling the widgets are not taken as user
 * input. Performance sliders are seeded by LateUpdate once the heightmap is ready, mapping each
 * SettingRange onto the slider's 0 to 1 scale, and slider changes map back through the same range.
 * Hide saves UserSettings to disk.
 */
using System.Collections;
using AssemblyCSharp;
using UnityEngine;

public class MenuControllerSettingsMenu : MenuController
{
    [Header("SettingsMenu")]
    public bool showTestModeListItemByDefault;
    public GameObject buttonGOLogOut;
    public UIButton buttonCloseMenu;
    public UIButton buttonBackToPreviousMenu;
    public MenuController menuControllerRootParentMenu;
    public GameObject subscriptionFree;
    public GameObject subscriptionPremium;
    public UILabel subscriptionExpiryDate;
    public UILabel subscriptionEmailFree;
    public UILabel subscriptionEmailPremium;
    public UILabel labelMapAttributions;
    public UILabel labelVersion;
    public UIToggle toggleOnScreenControls;
    public UIToggle togglePointRotation;
    public UIToggle toggleCrosshair;
    public UIToggle toggleGPS;
    public UIToggle toggleRecording;
    public UIToggle toggleEnglish;
    public UIToggle toggleFrench;
    public UIToggle toggleMeters;
    public UIToggle toggleFeet;
    public UIToggle toggleTestMode;
    public UIToggle toggleUIScaleDefault;
    public UIToggle toggleUIScaleMedium;
    public UIToggle toggleUIScaleLarge;
    public UISlider sliderInnerTerrainBrightness;
    public UISlider sliderInnerTerrainFillLightIntensity;
    public UIProgressBar sliderMaxLoadedHeightmaps;
    public UIProgressBar sliderMaxLoadedTextureLODLevel;
    public UIProgressBar sliderMaxGradientTextureLODLevel;
    public UIProgressBar sliderMaxTextureCount;
    public UIProgressBar sliderMeshSubdivisionLODLimit;
    public UIProgressBar sliderMeshSubdivisionDistanceFactor;
    public UIProgressBar sliderTextureSizeOnScreenFactor;
    public UILabel labelInnerTerrainBrightnessValue;
    public UILabel labelInnerTerrainFillLightIntensityValue;
    public UILabel labelMaxLoadedHeightmapsValue;
    public UILabel labelMaxLoadedTextureLODLevelValue;
    public UILabel labelMaxGradientTextureLODLevelValue;
    public UILabel labelMaxTextureCountValue;
    public UILabel labelMeshSubdivisionLODLimitValue;
    public UILabel labelMeshSubdivisionDistanceFactorValue;
    public UILabel labelTextureSizeOnScreenFactorValue;
    public UITable tableMenuItems;
    /// <summary>
    /// True only while the menu is shown; slider and toggle handlers ignore changes when it is
    /// false.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// Set once the performance sliders have been seeded, which stops LateUpdate from seeding
    /// again.
    /// </summary>
    private bool settingsDone = false;
    public GameObject onlyInTestModeControlsContainer;
    public GameObject testModeListItem;
    private SettingRange defaultLightSettingRange;
    private SettingRange brightnessSettingRange;
    private SettingRange fillLightSettingRange;
    /// <summary>
    /// Turned on by a delayed Invoke after Show; toggle handlers return early until then.
    /// </summary>
    private bool togglesInitialized = false;

    protected static MenuControllerSettingsMenu _instance;
    /// <summary>
    /// Reset by OnEnterMap so the first Show after entering a map forces the test-mode toggle off.
    /// </summary>
    private bool isFirstShowing = true;

    void Awake()
    {
        MainMenuPanelGO.SetActive(false);
    }

    // Use this for initialization
    void Start ()
    {
        base.Start();

        // Hide test mode controls initially:
        onlyInTestModeControlsContainer.SetActive(false);

        // Disable test mode list item by default so that only beta testers could enable it from Settings menu:
        if (!showTestModeListItemByDefault)
        {
            testModeListItem.SetActive(false);
        }

        // Buttons are wired in Start, which runs once, so the handlers are added only once.
        if (buttonCloseMenu)
        {
            buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
        }

        if (buttonBackToPreviousMenu)
        {
            buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
        }
    }

    /// <summary>
    /// Polls every frame until SetPerformanceSettings finds a ready heightmap and sets
    /// settingsDone.
    /// </summary>
    void LateUpdate()
    {
        // Should perform once after the heightmap metadata is loaded:
        if (!settingsDone)
        {
            SetPerformanceSettings();
        }
    }

    public void OnMoreMapsButtonClicked()
    {
        UIMainController.instance.SwitchToMenu(MenuControllerMoreMaps.instance);

        // Logs the button press for analytics after switching menus.
        MonoBehaviourSingleton<AnalyticsController>.Instance.LogEvent("ButtonMoreMaps");
    }

    private IEnumerator PerformLogout()
    {
        CoroutineResult<bool> success = new CoroutineResult<bool>();
        // Waits for the logout coroutine to finish before leaving the map; the success result is
        // not examined.
        yield return StartCoroutine(FPUserManager.Instance.Logout(success));
        FMMapUIController.instance.ExitMap();
    }

    public void OnSignOutAndExitMapButtonPress()
    {
        StartCoroutine(PerformLogout());
    }

    public void OnExitMapButtonPress()
    {
        // In single-area builds the exit button opens the store listing in the browser instead of
        // returning to the map list.
        if (AreaDataController.GetInstance<ManyFPAreasDataController>().useOnlySingleArea)
        {
            string appStoreURL = "https://play.google.com/store/apps/details?id=com.zalvelio.fatmapski";
            Application.OpenURL(appStoreURL);
        }
        else
        {
            MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("ButtonBackToMyMaps");
            FMMapUIController.instance.ExitMap();
        }
    }

    public void OnEnterMap()
    {
        // Clearing both flags makes the next Show behave as a first showing.
        isInitialized = false;
        isFirstShowing = true; 
    }

    public override void Show()
    {
        base.Show();

        UIMainController.instance.SetCurrentPage(this);

        // The current user is dereferenced without a null check, so Show needs a signed-in user
        // object.
        var user = FPUserManager.Instance.CurrentUser;
        bool hasPremium = user.HasPremium;

        subscriptionFree.SetActive(!hasPremium);
        subscriptionPremium.SetActive(hasPremium);

        if (hasPremium)
        {
            // Lifetime subscriptions show a label instead of a date; other dates use the culture's
            // short date pattern "d".
            if (FPUserManager.IsForLifeSubscription(user.PremiumExpiryDate))
            {
                subscriptionExpiryDate.text = LocalizationUtils.LabelVIP;
            }
            else
            {
                subscriptionExpiryDate.text = user.PremiumExpiryDate.ToString("d");
            }
        }

        string email = FPUserManager.Instance.GetUserEmail();
        // Both labels get the same address; only one of the two subscription panels is active at a
        // time.
        subscriptionEmailPremium.text = subscriptionEmailFree.text = email;
        
        AreaConfiguration areaConfiguration = UIMainController.instance.chosenArea.AreaConfig;
        // The two arrays are parallel by index. Empty providers are skipped and the rest are
        // joined with ", ". With imagery "A", no map data and street data "C", the text becomes
        // the imagery label plus A, a comma and space, then the street label plus C. Label and
        // provider are appended with no separator between them.
        string[] attributions  = {areaConfiguration.ImageryProvider, areaConfiguration.MapDataProvider, areaConfiguration.StreetDataProvider};
        string[] types = { LocalizationUtils.LabelImagery, LocalizationUtils.LabelElevationData, LocalizationUtils.LabelStreetData};
        System.Text.StringBuilder attributionsBuilder = new System.Text.StringBuilder();
        for (int i = 0; i < attributions.Length; i++)
        {
            if (string.IsNullOrEmpty(attributions[i]))
                continue;

            if (attributionsBuilder.Length > 0)
                attributionsBuilder.Append(", ");

            attributionsBuilder.Append(types[i]).Append(attributions[i]);
        }
        labelMapAttributions.text = attributionsBuilder.ToString();

        // Build & version text

        string svnRevision = SvnRevision.Value;
        // A revision such as 123 becomes " (@123)"; a null revision is passed on as null.
        if (svnRevision != null)
        {
            svnRevision = " (@"+svnRevision+")";
        }
        
        var appGO = CurrentApplicationInfo.GetGO();
        // Non-production builds get a "DEV " marker in the version text.
        string productionText = CurrentApplicationInfo.IsProduction() ? string.Empty : "DEV ";
        labelVersion.text = LocalizationUtils.LabelVersion(appGO.applicationVersion3Part, CoreAssembly.DataVersion2Part, svnRevision, productionText);

        // Setting these values can fire the toggles' callbacks; togglesInitialized is still false
        // here, so those handlers return without writing anything back.
        toggleRecording.value = UserSettings.RecordingEnabled;
        toggleOnScreenControls.value = UserSettings.OnScreenControlsEnabled;
        togglePointRotation.value = UserSettings.PointRotationEnabled;
        toggleCrosshair.value = UserSettings.CrosshairEnabled;
        toggleTestMode.value = UserSettings.TestModeEnabled;
        toggleEnglish.value = LocalizationUtils.IsEnglish;
        toggleFrench.value = LocalizationUtils.IsFrench;
        toggleMeters.value = (UnitConverter.CurrentUnits == UnitConverter.Type.Metric);
        // The feet toggle is always the inverse of the meters toggle.
        toggleFeet.value = !toggleMeters.value;
        // The GPS toggle is set one frame later through a coroutine.
        StartCoroutine(SwitchGPSToggle());
        toggleUIScaleDefault.value = (UserSettings.UIScale == UIScaleSetting.Default) ? true : false;
        toggleUIScaleMedium.value = (UserSettings.UIScale == UIScaleSetting.Medium) ? true : false;
        toggleUIScaleLarge.value = (UserSettings.UIScale == UIScaleSetting.Large) ? true : false;

        MainMenuPanelGO.SetActive(true);

        isInitialized = true;

        if (isFirstShowing)
        {
            // Only on the first showing after entering a map is the test-mode widget forced off,
            // whatever the stored setting.
            toggleTestMode.value = false;
            isFirstShowing = false;
        }

        // Cancelling first means a quick reopen restarts the 0.2 s delay instead of letting an
        // earlier timer enable the toggles early.
        CancelInvoke("SetTogglesInitialized");
        Invoke("SetTogglesInitialized", 0.2f);

        MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PageOpenedSettings");
    }

    private IEnumerator SwitchGPSToggle()
    {
        yield return null; // Wait another frame, because NGUI behaviour is broken
        toggleGPS.value = Terrascope.Instance.GpsDevice.IsRunning;
    }

    private void SetTogglesInitialized()
    {
        togglesInitialized = true;
    }

    public override void Hide()
    {
        base.Hide();
        MainMenuPanelGO.SetActive(false);
        if (myToggle)
        {
            myToggle.value = false;
        }
        // Clearing both flags makes handlers ignore widget changes while the menu is hidden.
        isInitialized = false;
        togglesInitialized = false;
        
        // We want this saved after user control change only. But we can make sure that user changes 
        // are notsaved to disk too early by not saving after initialisation stage:
        UserSettings.SaveToDisk();
    }

    /// <summary>
    /// Shows and then hides the root parent; unlike the SOS menu's version, it does not hide this
    /// menu.
    /// </summary>
    public void HideRootParent()
    {
        menuControllerRootParentMenu.Show();
        menuControllerRootParentMenu.Hide();
    }

    public void ToggleRecButton()
    {
        // UIToggle.current is the toggle whose change raised this callback.
        bool toggleValue = UIToggle.current.value;
        FMMapUIController.instance.EnableRecButton(toggleValue);
    }

    /// <summary>
    /// Builds one message from up to three parts and shows a single popup only if any part was
    /// added. Any active recording is saved first, then broadcasting is turned off and GPS stopped.
    /// The broadcasting and GPS notices each set an Off flag, so they appear once and not on later
    /// disables.
    /// </summary>
    private void DisableGPSUsage()
    {
        string userMessage = string.Empty;

        // Save if saving was not done manually:
        if (Terrascope.Instance && Terrascope.Instance.TrackManager.IsRecording)
        {
            var savedFileName = MenuControllerRecordingMenu.instance.SaveRecordingIfNeeded();
            userMessage += LocalizationUtils.MessageTrackWasSaved(savedFileName);
        }

        // Stop broadcasting in case it was left on:
        if(UserSettings.LocationBroadcastingEnabled && !UserSettings.GPSBroadcastingOff)
        {
            userMessage += LocalizationUtils.MessageLocationNotTracked;
            UserSettings.GPSBroadcastingOff = true;
        }
        // Broadcasting is disabled whether or not the notice was shown.
        UserSettings.LocationBroadcastingEnabled = false;
                
        Terrascope.Instance.GpsDevice.StopReceiving();

        if (!UserSettings.GPSNotificationOff)
        {
            userMessage += LocalizationUtils.MessageStoppingGPS;
            UserSettings.GPSNotificationOff = true;
        }

        if(userMessage != string.Empty)
            MenuControllerCenterPopup.instance.ShowWithText(string.Empty, userMessage);
    }
    
    public void OnToggleLanguage()
    {
        if (!togglesInitialized) return;

        // Runs for whichever language toggle raised the event; only the French toggle selects
        // French, the other selects the dialect returned by GetEnglishDialect.
        string languageName = LocalizationUtils.GetEnglishDialect();
        if (UIToggle.current == toggleFrench)
            languageName = "French";

        LocalizationUtils.SetLanguage(languageName);
        
        MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LabelNote, LocalizationUtils.MessageNeedMapReload);
    }

    public void OnToggleMetters()
    {
        if (!togglesInitialized) return;

        // The feet toggle's value is inverted so toggleValue always means metric: feet switched on
        // gives false, so Imperial. When the units already match, the method returns, so the
        // paired toggle's event does not show the reload popup a second time.
        bool toggleValue = UIToggle.current.value;
        if (UIToggle.current == toggleFeet)
            toggleValue = !toggleValue;

        UnitConverter.Type newType = toggleValue ? UnitConverter.Type.Metric : UnitConverter.Type.Imperial;
        
        if(newType == UnitConverter.CurrentUnits)
            return;
    
        UnitConverter.CurrentUnits = newType;

        MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LabelNote, LocalizationUtils.MessageNeedMapReload);
    }

    public void OnToggleUIScaleDefaultClick()
    {
        if(!togglesInitialized) return;

        UIToggle toggle = UIToggle.current;
        bool toggleValue = toggle.value;

        // Only the toggle being switched on writes the scale; the switch-off event of the previous
        // choice does nothing.
        if(toggleValue)
        {
            UserSettings.UIScale = UIScaleSetting.Default;
        }
    }

    public void OnToggleUIScaleMediumClick()
    {
        if(!togglesInitialized) return;

        UIToggle toggle = UIToggle.current;
        bool toggleValue = toggle.value;

        if(toggleValue)
        {
            UserSettings.UIScale = UIScaleSetting.Medium;
        }
    }

    public void OnToggleUIScaleLargeClick()
    {
        if(!togglesInitialized) return;

        UIToggle toggle = UIToggle.current;
        bool toggleValue = toggle.value;

        if(toggleValue)
        {
            UserSettings.UIScale = UIScaleSetting.Large;
        }
    }

    public void OnSelectedToggleChange()
    {
        if (!togglesInitialized) return;

		UIToggle toggle = UIToggle.current;
        bool toggleValue = toggle.value;

        // Dispatch is by GameObject name, so these strings must match the scene objects exactly;
        // any other name does nothing.
        switch(toggle.gameObject.name)
        {
            case "Control_ToggleSlider_Settings_1_OnScreenControls":
                if (isInitialized)
                {
                    UserSettings.OnScreenControlsEnabled = toggleValue;
                }
                break;
            case "Control_ToggleSlider_Settings_2_PointRotation":
                if (isInitialized)
                {
                    UserSettings.PointRotationEnabled = toggleValue;
                }
                break;
            case "Control_ToggleSlider_Settings_3_Crosshair":
               if (isInitialized)
                {
                    UserSettings.CrosshairEnabled = toggleValue;
                }
                break;
            case "Control_ToggleSlider_Settings_GPS":
                if (isInitialized)
                {
                    if (toggleValue)
                    {
                        Terrascope.Instance.GpsDevice.StartReceiving();
                    }
                    else
                    {
                        DisableGPSUsage();
                    }

                    if(togglesInitialized)
                    {
                        // Remember if user manually disabled gps
                        UserSettings.userToggledOffGPS = !toggleValue;
                    }
                }
                break;
            case "Control_ToggleSlider_Settings_4_TestMode":

                // Test mode is not gated by isInitialized. It shows or hides the test-only
                // controls, then resets the scroll view and repositions the table because the list
                // height changed.
                UserSettings.TestModeEnabled = toggleValue;
                onlyInTestModeControlsContainer.SetActive(UserSettings.TestModeEnabled);
                myScrollView.ResetPosition();
                tableMenuItems.Reposition();
                break;
        }
    }

    public void OnHeightmapsLoadedOnStartSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.HeightmapsLoadedOnStartSettingRange;
        // The 0 to 1 slider value is mapped into the setting's range; the facade is updated only
        // when UpdateSetting reports the menu open and initialised. Discrete settings are cast to
        // int.
        float value = GetSettingValue(settingRange, sliderMaxLoadedHeightmaps.value);
        if (UpdateSetting(labelMaxLoadedHeightmapsValue, settingRange, value))
        {
            TerrainFacade.Instance.SetHeightmapsLoadedOnStart((int)value);
        }
    }

    public void OnMaxLoadedTextureLODLevelSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.MaxTextureLODLevelsSettingRange;
        float value = GetSettingValue(settingRange, sliderMaxLoadedTextureLODLevel.value);
        if (UpdateSetting(labelMaxLoadedTextureLODLevelValue, settingRange, value))
        {
            TerrainFacade.Instance.SetMaxTextureLODLevel((int)value);
        }
    }

    public void OnMaxGradientTextureLODLevelSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.MaxGradientTextureLODLevelsSettingRange;
        float value = GetSettingValue(settingRange, sliderMaxGradientTextureLODLevel.value);
        if (UpdateSetting(labelMaxGradientTextureLODLevelValue, settingRange, value))
        {
            TerrainFacade.Instance.SetMaxGradientTextureLODLevel((int)value);
        }
    }

    public void OnMaxTextureCountSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.MaxTextureCountSettingRange;
        float value = GetSettingValue(settingRange, sliderMaxTextureCount.value);
        if (UpdateSetting(labelMaxTextureCountValue, settingRange, value))
        {
            TerrainFacade.Instance.SetMaxTextureCount((int)value);
        }
    }

    public void MeshSubdivisionLODLimitSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.MeshSubdivisionLODLimitSettingRange;
        float value = GetSettingValue(settingRange, sliderMeshSubdivisionLODLimit.value);
        if (UpdateSetting(labelMeshSubdivisionLODLimitValue, settingRange, value))
        {
            TerrainFacade.Instance.SetMeshSubdivisionLODLimit((int)value);
        }
    }

    public void MeshSubdivisionDistanceFactorSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.MeshSubdivisionDistanceFactorSettingRange;
        float value = GetSettingValue(settingRange, sliderMeshSubdivisionDistanceFactor.value);
        if (UpdateSetting(labelMeshSubdivisionDistanceFactorValue, settingRange, value))
        {
            // This factor is passed as a float, not cast to int.
            TerrainFacade.Instance.SetMeshSubdivisionDistanceFactor(value);
        }
    }

    public void TextureSizeOnScreenFactorSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        SettingRange settingRange = TerrainFacade.Instance.TextureSizeOnScreenFactorSettingRange;
        float value = GetSettingValue(settingRange, sliderTextureSizeOnScreenFactor.value);
        if (UpdateSetting(labelTextureSizeOnScreenFactorValue, settingRange, value))
        {
            TerrainFacade.Instance.SetTextureSizeOnScreenFactor(value);
        }
    }

    private void SetPerformanceSettings()
    {
        // Does nothing until the heightmap is ready. The sliders are then seeded from fixed
        // defaults (100, 4, 2, 0, 4, 1.1, 1.5) through their ranges; for a range of 0 to 200, a
        // default of 100 puts the slider at 0.5.
        if (TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady())
        {
            settingsDone = true;

            // Setting initial onload values for sliders:
            sliderMaxTextureCount.value = GetSettingSliderValue(TerrainFacade.Instance.MaxTextureCountSettingRange, 100f);
            sliderMaxLoadedHeightmaps.value = GetSettingSliderValue(TerrainFacade.Instance.HeightmapsLoadedOnStartSettingRange, 4f);
            sliderMaxLoadedTextureLODLevel.value = GetSettingSliderValue(TerrainFacade.Instance.MaxTextureLODLevelsSettingRange, 2f);
            sliderMaxGradientTextureLODLevel.value = GetSettingSliderValue(TerrainFacade.Instance.MaxGradientTextureLODLevelsSettingRange, 0f);
            sliderMeshSubdivisionLODLimit.value = GetSettingSliderValue(TerrainFacade.Instance.MeshSubdivisionLODLimitSettingRange, 4f);
            sliderMeshSubdivisionDistanceFactor.value = GetSettingSliderValue(TerrainFacade.Instance.MeshSubdivisionDistanceFactorSettingRange, 1.1f);
            sliderTextureSizeOnScreenFactor.value = GetSettingSliderValue(TerrainFacade.Instance.TextureSizeOnScreenFactorSettingRange, 1.5f);

            // The light sliders use the raw factors as slider values, with no range mapping, and
            // the setter is called with the same value so the scene matches the slider.
            sliderInnerTerrainFillLightIntensity.value = Terrascope.Instance.LayerManager.FillLightFactor;
            Terrascope.Instance.LayerManager.SetFillLightLevel(Terrascope.Instance.LayerManager.FillLightFactor); // Passing value to slider on initialisation

            sliderInnerTerrainBrightness.value = Terrascope.Instance.LayerManager.AmbientLightFactor;
            Terrascope.Instance.LayerManager.SetBrightness(true, Terrascope.Instance.LayerManager.AmbientLightFactor); // Passing value to slider on initialisation
        }
    }

    /// <summary>
    /// Maps a setting value onto the slider scale: with min 1 and max 8, the value 4 gives (4 - 1)
    /// / 7, about 0.43. Values outside the range give a slider value outside 0 to 1.
    /// </summary>
    private float GetSettingSliderValue(SettingRange settingRange, float value)
    {
        float valueRange = settingRange.MaxValue - settingRange.MinValue;
        return (value - settingRange.MinValue) / valueRange;
    }

    /// <summary>
    /// Inverse mapping: with min 1 and max 8, slider 0.5 gives 1 + 3.5 = 4.5, which is truncated to
    /// 4 when the range is not continuous.
    /// </summary>
    private float GetSettingValue(SettingRange settingRange, float sliderValue)
    {
        float valueRange = settingRange.MaxValue - settingRange.MinValue;
        float value = settingRange.MinValue + (sliderValue * valueRange);

        if (!settingRange.Continuous) value = (int)value;

        return value;
    }

    /// <summary>
    /// Returns true and writes the label only while the menu is initialised and its panel is
    /// active. Discrete values use no decimals; continuous values use one decimal when MaxValue is
    /// above 10, otherwise two, so 1.1 in a range up to 3 shows as "1.10".
    /// </summary>
    private bool UpdateSetting(UILabel label, SettingRange settingRange, float value)
    {
        bool updated = false;

        if (isInitialized && MainMenuPanelGO.activeSelf)
        {
            string textValue = string.Format("{0:F0}", value);
            if (settingRange.Continuous)
            {
                if (settingRange.MaxValue > 10)
                {
                    textValue = string.Format("{0:F1}", value);
                }
                else
                {
                    textValue = string.Format("{0:F2}", value);
                }
            }
            label.text = textValue;
            updated = true;
        }

        return updated;
    }

    public void OnInnerTerrainBrightnessSliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        if (!isInitialized || !MainMenuPanelGO.activeSelf) return;

        float value = sliderInnerTerrainBrightness.value;

        // The brightness is applied only when the slider differs from the current factor, which
        // skips redundant calls.
        if (Terrascope.Instance.LayerManager.AmbientLightFactor != value)
        {
            Terrascope.Instance.LayerManager.SetBrightness(true, value);
        }
    }

    public void OnInnerTerrainFillLightIntensitySliderValueChanged()
    {
        // Updating value of TerrainFacade on user modifications:
        if (!isInitialized || !MainMenuPanelGO.activeSelf) return;

        float value = sliderInnerTerrainFillLightIntensity.value;

        // Same gating and change check as the brightness handler, applied to the fill light.
        if (Terrascope.Instance.LayerManager.FillLightFactor != value)
        {
            Terrascope.Instance.LayerManager.SetFillLightLevel(value);
        }
    }

    /// <summary>
    /// Lazy scene lookup; while no instance exists it searches again on each access, logs a warning
    /// and returns null.
    /// </summary>
    public static MenuControllerSettingsMenu instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof (MenuControllerSettingsMenu)) as MenuControllerSettingsMenu;
            }

            if (_instance == null)
            {
                Debug.Log("Warning: there should always be an instance of MenuControllerSettingsMenu in the scene.");
            }

            return _instance;
        }
    }
}
