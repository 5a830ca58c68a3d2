// What the map scenes of some app variants hold beyond the common ones: TordeLor's "Me" marker, popup, lists, piste details and openings.
using System;
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	public static class SceneVariants
	{
		/// <summary>
		/// TordeLor's map: it has no users, so no PeopleManager (its ApplicationInfo says so); TordelorUserController puts
		/// the "Me" marker under "People" and hands it to the GPS.
		/// </summary>
		public static void Map(Options options)
		{
			if (options.AppType != ApplicationType.TordeLor) return;
			Make.Child<TordelorUserController>(null, "TordelorUser").personMarkerPrefab = (GameObject)Resources.Load("Prefabs/PersonMarker");
		}

		/// <summary>The points of interest TordeLor lists (those TordeLorNative reports a press of).</summary>
		public static readonly SymbolType[] TordeLorSymbols =
		{
			SymbolType.Restaurant, SymbolType.FirstAid, SymbolType.Information, SymbolType.ViewPoint, SymbolType.BusStop, SymbolType.Toilets,
		};

		/// <summary>
		/// TordeLor's map UI: the one popup for pistes, lifts and symbols; the pistes and lifts lists with TordeLor's rows
		/// (opening status, heart, lift icon), the piste details page, the points of interest (SymbolListGenerator's rows)
		/// and the openings feed; the pages DeepLinksController (kept from the startup scene) opens. The common pages
		/// whose rows read an FM colour scheme and have no TordeLor branch are not in it: the restaurants list (TordeLor's
		/// places are its symbol list), the map-objects page and the pistes list's colour filters (TordeLor's filters
		/// are the native app's: its links). The code has no zones page, so the zones link opens none.
		/// </summary>
		public static void MapUI(Options options, GameObject ui, FMMapUIController fm)
		{
			if (options.AppType != ApplicationType.TordeLor) return;
			var popup = Make.Menu<TordelorPopup>(ui, "TordelorPopup");
			popup.labelTitle = Make.Label(Make.Content(popup), "LabelTitle");
			popup.labelType = Make.Label(Make.Content(popup), "LabelType");
			Make.Button(Make.Content(popup), "ButtonPopup").onClick.Add(new EventDelegate(popup, "OnClick"));
			ui.AddComponent<TordeLorMapUIController>().popup = popup;

			var openings = Make.Child<TordelorOpeningsInfoController>(ui, "OpeningsInfo");
			var atlas = Prefabs.Asset("Host/TordelorAtlas", Atlas).GetComponent<UIAtlas>();

			var lifts = ui.GetComponentInChildren<MenuControllerLiftsMenu>(true);
			lifts.listGenerator.prefab = LiftRow(lifts.gameObject, openings, atlas);
			Activity(lifts, TordeLorNative.AnalyticsActivity.DalvolixLift);

			var pistes = fm.menuControllerPistesMenu;
			pistes.listGenerator.prefab = PisteRow(pistes, openings);
			UnityEngine.Object.DestroyImmediate(pistes.filtersGenerator.prefab);
			UnityEngine.Object.DestroyImmediate(pistes.filtersGenerator.gameObject);
			Activity(pistes, TordeLorNative.AnalyticsActivity.DalvolixPisteList);

			var details = Make.Menu<TordelorPisteDetails>(ui, "TordelorPisteDetails");
			var content = Make.Content(details);
			details.iconLogo = Make.Sprite(content, "IconLogo");
			details.toggleHeart = Make.Child<UIToggle>(content, "ToggleHeart");
			details.toggleHeart.onChange.Add(new EventDelegate(details, "OnClickHeart"));
			Make.Button(content, "ButtonLocate").onClick.Add(new EventDelegate(details, "OnClickLocate"));
			Make.Button(content, "ButtonFly").onClick.Add(new EventDelegate(details, "OnClickFly"));
			details.labelTitle = Make.Label(content, "LabelTitle");
			details.labelInfo = Make.Label(content, "LabelInfo");
			details.labelNoItems = Make.Label(content, "LabelNoItems");
			Scrolled(details.MainMenuPanelGO);
			details.liftGenerator = Make.Child<LiftListGenerator>(content, "Lifts");
			details.liftGenerator.prefab = lifts.listGenerator.prefab;
			details.liftsGameObjects = new[] { details.liftGenerator.gameObject };
			Opening(content, openings, TordelorOpeningUI.OpeningType.Piste);
			Activity(details, TordeLorNative.AnalyticsActivity.DalvolixPiste);

			var places = Make.Menu<MenuController>(ui, "TordelorPOIMenu");
			places.myScrollView = Scrolled(places.MainMenuPanelGO);
			Make.Child<SymbolListGenerator>(places.MainMenuPanelGO, "Symbols").prefab = SymbolRow(places.gameObject, atlas);
			Activity(places, TordeLorNative.AnalyticsActivity.DalvolixPOI);

			foreach (var page in new MenuControllerBase[] { ui.GetComponentInChildren<MenuControllerRestaurantCafeBarMenu>(true), ui.GetComponentInChildren<MenuControllerMapObjects>(true) })
				UnityEngine.Object.DestroyImmediate(page.gameObject);
			foreach (string button in new[] { "ButtonRestaurants", "ButtonMapObjects" })
				UnityEngine.Object.DestroyImmediate(Make.Content(fm.menuControllerMapMainMenu).transform.Find(button).gameObject);

			var links = DeepLinksController.Instance;
			links.pistesPage = pistes;
			links.pisteDetailsPage = details;
			links.liftsPage = lifts;
			links.poiPage = places;
		}

		/// <summary>A page's panel that scrolls its list (a ScrollListGenerator finds the scroll view on its panel), clipped.</summary>
		static UIScrollView Scrolled(GameObject panel)
		{
			var clip = panel.GetComponent<UIPanel>();
			clip.clipping = UIDrawCall.Clipping.SoftClip;
			clip.baseClipRegion = new Vector4(0, 0, 600, 1000);
			return panel.AddComponent<UIScrollView>();
		}

		/// <summary>The opening status of a piste or lift (the feed's state, the minutes till it opens), on its row or page.</summary>
		static TordelorOpeningUI Opening(GameObject go, TordelorOpeningsInfoController openings, TordelorOpeningUI.OpeningType type)
		{
			var opening = go.AddComponent<TordelorOpeningUI>();
			opening.controller = openings;
			opening.type = type;
			opening.labelStatus = Make.Label(go, "LabelStatus");
			opening.labelTimeInfo = Make.Label(go, "LabelTimeInfo");
			opening.labelTimeInfoSeparator = Make.Label(go, "LabelTimeInfoSeparator").gameObject;
			return opening;
		}

		/// <summary>A row template, inactive in its page (it points at the scene's openings feed): the controller on a sized widget, its references made.</summary>
		static T Row<T>(GameObject page, string name) where T : Component
		{
			var go = Make.Go(name, page);
			go.SetActive(false);
			go.AddComponent<UIWidget>().SetDimensions(600, 100);
			var row = go.AddComponent<T>();
			Make.Wire(row, 0);
			return row;
		}

		/// <summary>A lift row: name, status and work hours of the feed, the lift type's icon; the row selects the lift, its arrow shows it on the map.</summary>
		static GameObject LiftRow(GameObject page, TordelorOpeningsInfoController openings, UIAtlas atlas)
		{
			var row = Row<ListItemControllerLiftsMenu>(page, "ListItem_Lift");
			row.iconSprite.atlas = atlas;
			Make.OnClick(row.background.gameObject, row, "OnClickItem");
			Make.Button(row.gameObject, "ButtonLocation").onClick.Add(new EventDelegate(row, "HandleLocationArrowButtonPress"));
			var opening = Opening(row.gameObject, openings, TordelorOpeningUI.OpeningType.Lift);
			UnityEngine.Object.DestroyImmediate(opening.labelStatus.gameObject);
			opening.labelStatus = row.labelStatus;
			opening.showWorkHours = true;
			opening.labelWorkHours = row.labelOpenTime;
			return row.gameObject;
		}

		/// <summary>A piste row: name, length, status of the feed and the heart; the row opens the piste.</summary>
		static GameObject PisteRow(MenuControllerPistesMenu page, TordelorOpeningsInfoController openings)
		{
			var row = Row<ListItemControllerPistesMenu>(page.gameObject, "ListItem_Piste");
			Make.OnClick(row.background.gameObject, row, "OnClickItem");
			row.toggleLovedIt.onChange.Add(new EventDelegate(row, "OnClickHeart"));
			Opening(row.gameObject, openings, TordelorOpeningUI.OpeningType.Piste);
			return row.gameObject;
		}

		/// <summary>A point-of-interest row: the symbol's icon and name, the toggle showing or hiding that symbol on the map.</summary>
		static GameObject SymbolRow(GameObject page, UIAtlas atlas)
		{
			var row = Row<ListItemControllerSymbolsMenu>(page, "ListItem_Symbol");
			row.icon.atlas = atlas;
			row.listItemToggle.onChange.Add(new EventDelegate(row, "HandleEyeTogglePress"));
			return row.gameObject;
		}

		/// <summary>The page's activity, sent to the native app's analytics each time the page shows.</summary>
		static void Activity(MenuControllerBase page, TordeLorNative.AnalyticsActivity activity)
		{
			var action = page.MainMenuPanelGO.AddComponent<GoogleAnalyticsAction>();
			action.trigger = GoogleAnalyticsAction.TriggerType.OnEnable;
			action.type = GoogleAnalyticsAction.Type.Activity;
			action.activity = activity;
		}

		/// <summary>TordeLor's icon atlas: a blank sprite per lift type ("Lift" + type) and symbol ("Symbol" + type), as its rows name them.</summary>
		static GameObject Atlas()
		{
			var go = Make.Go("TordelorAtlas");
			var atlas = go.AddComponent<UIAtlas>();
			foreach (LiftType type in Enum.GetValues(typeof(LiftType)))
				atlas.spriteList.Add(new UISpriteData { name = "Lift" + type, width = 64, height = 64 });
			foreach (SymbolType type in Enum.GetValues(typeof(SymbolType)))
				atlas.spriteList.Add(new UISpriteData { name = ListItemControllerSymbolsMenu.GetSymbolSpriteName(type), width = 64, height = 64 });
			return go;
		}
	}
}
