// What the map scenes of some app variants hold beyond the common ones: TordeLor's "Me" marker, popup, piste details and openings.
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

		/// <summary>
		/// TordeLor's map UI: the one popup for pistes, lifts and symbols, the piste details page with its
		/// opening status, the openings feed, and the pages DeepLinksController (kept from the startup scene) opens.
		/// </summary>
		public static void MapUI(Options options, GameObject ui, FMMapUIController fm)
		{
			if (options.AppType != ApplicationType.TordeLor) return;
			var popup = Make.Menu<TordelorPopup>(ui, "TordelorPopup");
			popup.labelTitle = Make.Label(Make.Content(popup), "LabelTitle");
			popup.labelType = Make.Label(Make.Content(popup), "LabelType");
			ui.AddComponent<TordeLorMapUIController>().popup = popup;

			var openings = Make.Child<TordelorOpeningsInfoController>(ui, "OpeningsInfo");

			var details = Make.Menu<TordelorPisteDetails>(ui, "TordelorPisteDetails");
			var content = Make.Content(details);
			details.iconLogo = Make.Sprite(content, "IconLogo");
			details.toggleHeart = Make.Child<UIToggle>(content, "ToggleHeart");
			details.labelTitle = Make.Label(content, "LabelTitle");
			details.labelInfo = Make.Label(content, "LabelInfo");
			details.labelNoItems = Make.Label(content, "LabelNoItems");
			details.liftGenerator = Make.Child<LiftListGenerator>(content, "Lifts");
			details.liftsGameObjects = new[] { details.liftGenerator.gameObject };
			var opening = content.AddComponent<TordelorOpeningUI>();
			opening.controller = openings;
			opening.type = TordelorOpeningUI.OpeningType.Piste;
			opening.labelStatus = Make.Label(content, "LabelStatus");
			opening.labelTimeInfo = Make.Label(content, "LabelTimeInfo");
			opening.labelTimeInfoSeparator = Make.Label(content, "LabelTimeInfoSeparator").gameObject;

			var links = DeepLinksController.Instance;
			links.pistesPage = fm.menuControllerPistesMenu;
			links.pisteDetailsPage = details;
			links.liftsPage = ui.GetComponentInChildren<MenuControllerLiftsMenu>(true);
			links.poiPage = ui.GetComponentInChildren<MenuControllerRestaurantCafeBarMenu>(true);
			links.zonesPage = ui.GetComponentInChildren<MenuControllerMapObjects>(true);
		}
	}
}
