// The map scenes' parts that the pages look up or a user presses: taps and the sun on the map; pop-up parts, list filters, map-object rows, rating stars, SOS rows, the activity menu and the pages' buttons in the map UI.
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	public static class SceneMapPages
	{
		/// <summary>The map scene's tap handler, beside Terrascope (taps told from double taps).</summary>
		public static void Map(GameObject terrascope)
		{
			terrascope.AddComponent<TouchscreenTapHandler>();
		}

		/// <summary>
		/// The map UI scene's: the sun (placed from the terrain's heights, which are read once this scene loads), what the
		/// pop-ups find by name, the pages' buttons and toggles wired to their handlers, the rows.
		/// </summary>
		public static void UI(GameObject ui, FMMapUIController fm)
		{
			Make.Child<SunPositionFromDateTime>(null, "Sun");
			PopUps(fm);
			MainMenu(ui, fm);
			Settings(fm.menuControllerSettingsMenu);
			Details(ui, fm);
			PisteFilters(fm.menuControllerPistesMenu);
			MapObjects(ui.GetComponentInChildren<MenuControllerMapObjects>(true));
			Sos(fm.menuControllerSOSMenu);
			Activities(ui);
			Stars(ui);
			Stars(ui.GetComponentInChildren<MenuControllerRestaurantCafeBarMenu>(true).listItemPrefab);
		}

		/// <summary>A button per handler, named for it (without "On"), calling the target as NGUI does.</summary>
		static void Buttons(MonoBehaviour target, GameObject parent, params string[] handlers)
		{
			foreach (string handler in handlers)
				Make.Button(parent, handler.StartsWith("On") ? handler.Substring(2) : handler).onClick.Add(new EventDelegate(target, handler));
		}

		static void OnChange(UIToggle toggle, MonoBehaviour target, string handler)
		{
			toggle.onChange.Add(new EventDelegate(target, handler));
		}

		/// <summary>
		/// The lift pop-up's header texture and open/closed icon; the piste pop-up's click handlers on its fly-through and
		/// profile buttons; the symbol pop-ups' more-info button; the track pop-up's eye and info buttons; the profile
		/// pop-up's buttons, found by name in its container; and each pop-up's other buttons and toggles calling it.
		/// </summary>
		static void PopUps(FMMapUIController fm)
		{
			var lift = fm.mapSummary_LiftSymbol;
			lift.headerIcon.gameObject.AddComponent<UITexture>();
			Make.Sprite(lift.widgetsContainerGO, "Lift PopUp OpenClosed Icon");
			Buttons(lift, lift.widgetsContainerGO, "HandleClosePopupButtonClick", "OnButtonEyePress");

			var piste = fm.mapSummary_Piste;
			piste.flyClickHandler = Replace(piste.flyClickHandler, piste.buttonFlythrough);
			piste.profileClickHandler = Replace(piste.profileClickHandler, piste.buttonProfile);
			piste.buttonLocate.onClick.Add(new EventDelegate(piste, "OnClickLocationButton"));
			piste.buttonMoreInfo.onClick.Add(new EventDelegate(piste, "OnButtonPressInfo"));
			OnChange(piste.toggleLovedIt, piste, "LovedItToggleButtonPressed");
			OnChange(piste.toggleDoneIt, piste, "SkiedItToggleButtonPressed");
			Buttons(piste, Make.Content(piste), "HandleClosePopupButtonClick", "HandleButtonPressShowCommentsMenu");

			foreach (var symbol in new[] { fm.mapSummary_MapSymbol, fm.mapSummary_MapSymbolWebCam })
			{
				Make.OnClick(symbol.moreInfoButtonGO, symbol, "OnButtonPressInfo");
				OnChange(symbol.LovedItToggleButton, symbol, "LovedItToggleButtonPressed");
				Buttons(symbol, Make.Content(symbol), "HandleClosePopupButtonClick", "HandleButtonPressShowCommentsMenu");
			}

			var track = fm.mapSummary_Track;
			Buttons(track, Make.Content(track), "HandleClosePopupButtonClick", "OnEyeButtonPress", "OnButtonPressInfo");

			var profile = fm.mapSummary_Profile;
			Make.Button(profile.widgetsContainerGO, "Piste PopUp Flythrough Button").gameObject.AddComponent<FlythroughClickHandler>();
			Make.Button(profile.widgetsContainerGO, "Piste PopUp Profile Button").gameObject.AddComponent<ProfileClickHandler>();
			Buttons(profile, profile.widgetsContainerGO, "HandleClosePopupButtonClick");
		}

		/// <summary>The click handler sits on its button (NGUI sends the press to the button's object).</summary>
		static T Replace<T>(T made, UIButton button) where T : Component
		{
			UnityEngine.Object.DestroyImmediate(made.gameObject);
			return button.gameObject.AddComponent<T>();
		}

		/// <summary>The map's menu toggle opens the main menu; the main menu's and the freeride menu's buttons open their pages.</summary>
		static void MainMenu(GameObject ui, FMMapUIController fm)
		{
			Make.OnClick(fm.MenuToggleGO, fm, "ToggleBottomNavBar");
			var main = fm.menuControllerMapMainMenu;
			Buttons(main, Make.Content(main), "OnButtonPistes", "OnButtonFreeride", "OnButtonLifts", "OnButtonRestaurants", "OnButtonTracks",
				"OnButtonMapObjects", "OnButtonSettings", "OnButtonSOS");
			var freeride = ui.GetComponentInChildren<MenuControllerFreerideMenu>(true);
			Buttons(freeride, Make.Content(freeride), "OnButtonFreerideRoutes", "OnButtonChecklist");
			Buttons(fm.menuControllerPistesFreerideMenu, Make.Content(fm.menuControllerPistesFreerideMenu), "OnSortByName", "OnSortByOrientation", "OnSortByDifficulty", "OnSortByLift");
			var moreMaps = ui.GetComponentInChildren<MenuControllerMoreMaps>(true);
			Buttons(moreMaps, Make.Content(moreMaps), "OnButtonPressGetMoreMaps");
		}

		/// <summary>
		/// The settings page: its switches named as OnSelectedToggleChange tells them apart, the language, unit and UI
		/// scale choices as radio groups, the sliders, sign-out, leaving the map and more maps.
		/// </summary>
		static void Settings(MenuControllerSettingsMenu settings)
		{
			var switches = new Dictionary<UIToggle, string>
			{
				{ settings.toggleOnScreenControls, "Control_ToggleSlider_Settings_1_OnScreenControls" },
				{ settings.togglePointRotation, "Control_ToggleSlider_Settings_2_PointRotation" },
				{ settings.toggleCrosshair, "Control_ToggleSlider_Settings_3_Crosshair" },
				{ settings.toggleGPS, "Control_ToggleSlider_Settings_GPS" },
				{ settings.toggleTestMode, "Control_ToggleSlider_Settings_4_TestMode" },
			};
			foreach (var s in switches)
			{
				s.Key.name = s.Value;
				OnChange(s.Key, settings, "OnSelectedToggleChange");
			}
			// The GPS test-mode button among the controls shown while test mode is on.
			Make.Button(settings.onlyInTestModeControlsContainer, "GPSTestModeButton").gameObject.AddComponent<GPSTestModeButton>();
			OnChange(settings.toggleRecording, settings, "ToggleRecButton");
			Group(1, settings, "OnToggleLanguage", settings.toggleEnglish, settings.toggleFrench);
			Group(2, settings, "OnToggleMetters", settings.toggleMeters, settings.toggleFeet);
			Group(3, settings, "OnToggleUIScaleDefaultClick", settings.toggleUIScaleDefault);
			Group(3, settings, "OnToggleUIScaleMediumClick", settings.toggleUIScaleMedium);
			Group(3, settings, "OnToggleUIScaleLargeClick", settings.toggleUIScaleLarge);
			var sliders = new Dictionary<UIProgressBar, string>
			{
				{ settings.sliderInnerTerrainBrightness, "OnInnerTerrainBrightnessSliderValueChanged" },
				{ settings.sliderInnerTerrainFillLightIntensity, "OnInnerTerrainFillLightIntensitySliderValueChanged" },
				{ settings.sliderMaxLoadedHeightmaps, "OnHeightmapsLoadedOnStartSliderValueChanged" },
				{ settings.sliderMaxLoadedTextureLODLevel, "OnMaxLoadedTextureLODLevelSliderValueChanged" },
				{ settings.sliderMaxGradientTextureLODLevel, "OnMaxGradientTextureLODLevelSliderValueChanged" },
				{ settings.sliderMaxTextureCount, "OnMaxTextureCountSliderValueChanged" },
				{ settings.sliderMeshSubdivisionLODLimit, "MeshSubdivisionLODLimitSliderValueChanged" },
				{ settings.sliderMeshSubdivisionDistanceFactor, "MeshSubdivisionDistanceFactorSliderValueChanged" },
				{ settings.sliderTextureSizeOnScreenFactor, "TextureSizeOnScreenFactorSliderValueChanged" },
			};
			foreach (var s in sliders)
				s.Key.onChange.Add(new EventDelegate(settings, s.Value));
			Make.OnClick(settings.buttonGOLogOut, settings, "OnSignOutAndExitMapButtonPress");
			Buttons(settings, Make.Content(settings), "OnExitMapButtonPress", "OnMoreMapsButtonClicked");
		}

		static void Group(int group, MonoBehaviour target, string handler, params UIToggle[] toggles)
		{
			foreach (var toggle in toggles)
			{
				toggle.group = group;
				OnChange(toggle, target, handler);
			}
		}

		/// <summary>
		/// The list rows that open their item (restaurants by their toggle, pistes and lifts by their background) and a piste
		/// row's eye switch; the details pages' buttons and toggles (location, profile,
		/// comments, loved, done, shown, delete) and the comments page's post button.
		/// </summary>
		static void Details(GameObject ui, FMMapUIController fm)
		{
			var piste = fm.menuControllerPisteDetailsMenu;
			Buttons(piste, Make.Content(piste), "OnButtonPressLocation", "OnButtonPressProfile", "OnButtonPressComments");
			OnChange(piste.toggleLovedIt, piste, "OnLovedItToggled");
			OnChange(piste.toggleDoneIt, piste, "OnDoneItToggled");
			var row = ui.GetComponentInChildren<MenuControllerRestaurantCafeBarMenu>(true).listItemPrefab.GetComponent<ListItemControllerRestaurantCafeBarMenu>();
			Calls(row.listItemToggle.onChange, row, "HandleListItemToggleClick");
			var pisteRow = fm.menuControllerPistesMenu.listGenerator.prefab.GetComponent<ListItemControllerPistesMenu>();
			Calls(Button(pisteRow.background).onClick, pisteRow, "OnClickItem");
			Calls(pisteRow.sliderToggle.onChange, fm.menuControllerPistesMenu, "OnRowEnabledChanged");
			var liftRow = ui.GetComponentInChildren<MenuControllerLiftsMenu>(true).listGenerator.prefab.GetComponent<ListItemControllerLiftsMenu>();
			Calls(Button(liftRow.background).onClick, liftRow, "OnClickItem");
			var place = ui.GetComponentInChildren<MenuControllerRestaurantDetailMenu>(true);
			Buttons(place, Make.Content(place), "OnButtonPressLocation", "OnButtonPressComments");
			OnChange(place.toggleLovedIt, place, "OnLovedItToggled");
			var track = fm.menuControllerTrackDetailsMenu;
			Buttons(track, Make.Content(track), "OnButtonPressLocation", "OnButtonPressProfile", "OnButtonPressDelete");
			OnChange(track.toggleShowOnMap, track, "OnToggleShowOnMap");
			var comments = ui.GetComponentInChildren<MenuControllerCommentsMenu>(true);
			Buttons(comments, Make.Content(comments), "OnButtonPressPost");
		}

		/// <summary>A row prefab's event list calls only this handler (set again for each map UI: the prefab outlives it).</summary>
		static void Calls(List<EventDelegate> list, MonoBehaviour target, string handler)
		{
			list.Clear();
			list.Add(new EventDelegate(target, handler));
		}

		static UIButton Button(Component widget)
		{
			var button = widget.GetComponent<UIButton>();
			return button != null ? button : widget.gameObject.AddComponent<UIButton>();
		}

		/// <summary>The pistes list's search field; its done and loved filters: toggles calling the page, the loved one read back by its PisteFilter.</summary>
		static void PisteFilters(MenuControllerPistesMenu pistes)
		{
			pistes.searchInput.onChange.Add(new EventDelegate(pistes, "OnSearchChanged"));
			OnChange(pistes.filtersGenerator.filterDoneIt.AddComponent<UIToggle>(), pistes, "OnFilterChanged");
			OnChange(pistes.filtersGenerator.filterLovedIt.AddComponent<UIToggle>(), pistes, "OnFilterChanged");
			pistes.filtersGenerator.filterLovedIt.AddComponent<PisteFilter>().isLovedItFilter = true;
		}

		/// <summary>
		/// The map-objects page: a row per kind of line under a group row, the roads by type under theirs, and the
		/// symbols (a row per type, the labels) under the row that switches them all. Each row is its eye button; a
		/// row's change updates its group's row.
		/// </summary>
		static void MapObjects(MenuControllerMapObjects page)
		{
			var content = Make.Content(page);
			var lines = Row<MapObjectLine>(content, "Lines");
			lines.useSpecificType = false;
			lines.objectsToUpdate = new List<MapObjectLine>();
			foreach (var type in new[] { MenuControllerMapObjects.LineType.Pistes, MenuControllerMapObjects.LineType.OffPistes,
				MenuControllerMapObjects.LineType.Lifts, MenuControllerMapObjects.LineType.Routes, MenuControllerMapObjects.LineType.Tracks })
			{
				var row = Row<MapObjectLine>(content, type.ToString());
				row.lineType = type;
				row.useSpecificType = false;
				row.objectsToUpdate = new List<MapObjectLine> { lines };
				lines.objectsToUpdate.Add(row);
			}

			var roads = RoadRow(content, "Roads");
			roads.useSpecificType = false;
			foreach (PathType type in Enum.GetValues(typeof(PathType)))
			{
				if (type == PathType.Unknown) continue;
				var row = RoadRow(content, "Roads " + type);
				row.lineType = MenuControllerMapObjects.LineType.Roads;
				row.type = type;
				row.hasSymbol = true;
				row.objectsToUpdate.Add(roads);
				roads.objectsToUpdate.Add(row);
			}

			var all = Row<MapObjectsAll>(content, "Symbols");
			all.symbols = new List<MapObjectSymbol>();
			all.symbolsGroupButton = Row<MapObjectSymbol>(content, "SymbolsGroup");
			all.symbolsGroupButton.buttonType = MapObjectSymbol.ButtonType.Main;
			all.symbolsGroupButton.objectsToUpdate = all.symbols;
			foreach (SymbolType type in Enum.GetValues(typeof(SymbolType)))
			{
				var row = Row<MapObjectSymbol>(content, "Symbol " + type);
				row.buttonType = MapObjectSymbol.ButtonType.Symbol;
				row.symbolType = type;
				row.objectsToUpdate = new List<MapObjectSymbol> { all.symbolsGroupButton };
				all.symbols.Add(row);
			}
			all.labelButton = Row<MapObjectSymbol>(content, "Labels");
			all.labelButton.buttonType = MapObjectSymbol.ButtonType.Label;
			all.labelButton.objectsToUpdate = new List<MapObjectSymbol>();
			all.symbols.Add(all.labelButton);
		}

		/// <summary>A row: its eye button (the row itself) and the eye's on and off icons.</summary>
		static T Row<T>(GameObject parent, string name) where T : MapObjectBase
		{
			var row = Make.Child<T>(parent, name);
			row.eyeButton = row.gameObject.AddComponent<UIButton>();
			row.eyeOnIcon = Make.Sprite(row.gameObject, "EyeOn").gameObject.AddComponent<AnimatedColor>();
			row.eyeOffIcon = Make.Sprite(row.gameObject, "EyeOff").gameObject.AddComponent<AnimatedColor>();
			return row;
		}

		/// <summary>A road row: its eye switch (the row, with its collider), the indented content, arrow, collapse icon and colour square.</summary>
		static MapObject RoadRow(GameObject parent, string name)
		{
			var row = Make.Child<MapObject>(parent, name);
			row.eyeSwitch = row.gameObject.AddComponent<UIToggle>();
			row.gameObject.AddComponent<BoxCollider>();
			row.indentedContent = Make.Go("Content", row.gameObject).transform;
			row.rightArrow = Make.Sprite(row.indentedContent.gameObject, "RightArrow").transform;
			row.collapseIcon = Make.Sprite(row.indentedContent.gameObject, "CollapseIcon").transform;
			row.symbol = Make.Sprite(row.indentedContent.gameObject, "Symbol").transform;
			row.eyeIconOn = Make.Sprite(row.gameObject, "EyeOn").gameObject.AddComponent<AnimatedColor>();
			row.eyeIconOff = Make.Sprite(row.gameObject, "EyeOff").gameObject.AddComponent<AnimatedColor>();
			row.objectsToUpdate = new List<MapObject>();
			row.collapseToUpdate = new List<MapObject>();
			return row;
		}

		/// <summary>The SOS page's rows: a row prefab with its labels and call buttons (the second in a container it hides), in the page's table.</summary>
		static void Sos(MenuControllerSOSMenu sos)
		{
			UnityEngine.Object.DestroyImmediate(sos.listItemsContainerGO);
			sos.listItemsContainerGO = sos.listItemsContainerTable.gameObject;
			UnityEngine.Object.DestroyImmediate(sos.listItemPrefab);
			sos.listItemPrefab = Prefabs.Asset("Host/ListItem_SOS", () =>
			{
				var go = Make.Go("ListItem_SOS");
				go.AddComponent<UIWidget>();
				var item = go.AddComponent<ListItemControllerSOSMenu>();
				item.labelHeader = Make.Label(go, "LabelHeader");
				item.labelDescription = Make.Label(go, "LabelDescription");
				item.labelPhoneNr = Make.Label(go, "LabelPhoneNr");
				item.myButton = Make.Button(go, "ButtonCall");
				item.labelButton = Make.Label(item.myButton.gameObject, "Label");
				item.myButton2 = Make.Button(Make.Go("Call2", go), "ButtonCall2");
				item.labelButton2 = Make.Label(item.myButton2.gameObject, "Label");
				return go;
			});
		}

		/// <summary>The activity choice of summer maps: its panel, table, title and the toggle template it copies per activity.</summary>
		static void Activities(GameObject ui)
		{
			var menu = Make.Child<ActivitySelectionMenu>(ui, "ActivitySelection");
			menu.mainPanel = Make.Panel(menu.gameObject, "Panel").gameObject;
			menu.table = Make.Child<UITable>(menu.mainPanel, "Table");
			menu.dialogTitle = Make.Label(menu.table.gameObject, "Title").gameObject;
			var toggle = Make.Child<ActivityToggle>(menu.table.gameObject, "Template");
			toggle.icon = Make.Sprite(toggle.gameObject, "Icon");
			toggle.icon2 = Make.Sprite(toggle.gameObject, "Icon2");
			toggle.label1 = Make.Label(toggle.gameObject, "Label1");
			toggle.label2 = Make.Label(toggle.gameObject, "Label2");
			toggle.toggle = toggle.gameObject.AddComponent<UIToggle>();
			menu.activityToggleTemplate = toggle.gameObject;
		}

		/// <summary>Five stars for every rating row that has none.</summary>
		static void Stars(GameObject root)
		{
			foreach (var rating in root.GetComponentsInChildren<RatingStarsController>(true))
			{
				if (rating.stars != null && rating.stars.Length > 0) continue;
				rating.stars = Enumerable.Range(1, 5).Select(i => Make.Sprite(rating.gameObject, "Star" + i)).ToArray();
			}
		}
	}
}
