// The dev build's digitiser in the map scene: ObjectDigitiser with its menu, edit panels, Atlas login dialog and popups.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The ObjectDigitiser as the dev map scene holds it (--digitiser): its menu (edit toggle, feature/object/name
	/// lists, New, Delete and the Atlas, GPX and disk buttons, the last hidden by the digitiser), the Atlas login
	/// dialog, the edit field and action button panels with their hidden row templates, the popup and point marker
	/// prefabs (a popup fades out) and the loading screen. Clicks on the map reach it through Terrascope's OnPress.
	/// </summary>
	public static class SceneDigitiser
	{
		public static void Build(Options options)
		{
			var root = Make.Go("ObjectDigitiser");
			var popups = Make.Go("Popups", root);
			// The popup prefab: title and text on a panel that fades out after a while and is then destroyed.
			var popupPrefab = Prefabs.Asset("Host/DigitiserPopup", () =>
			{
				var go = Make.Go("Popup");
				go.AddComponent<UIPanel>();
				var popup = go.AddComponent<Popup>();
				popup.titleLabel = Make.Label(go, "Title");
				popup.label = Make.Label(go, "Text");
				var fade = go.AddComponent<TweenAlpha>();
				fade.to = 0f;
				fade.delay = 5f;
				fade.onFinished.Add(new EventDelegate(popup, "FinishedTween"));
				return go;
			});

			var menu = Make.Go("Menu", root);
			var login = Make.Child<AtlasLoginDialog>(root, "AtlasLoginDialog");
			login.atlasServerInput = Make.Input(login.gameObject, "AtlasServer");
			login.binnacleServerInput = Make.Input(login.gameObject, "BinnacleServer");
			login.usernameInput = Make.Input(login.gameObject, "Username");
			login.passwordInput = Make.Input(login.gameObject, "Password");
			login.okButton = Make.Button(login.gameObject, "OK");
			login.cancelButton = Make.Button(login.gameObject, "Cancel");
			login.statusLabel = Make.Label(login.gameObject, "Status");
			// The batch mode's staging servers: the Atlas of --atlas (its path segment service under binnacle/).
			if (options.Atlas != null)
			{
				login.stagingAtlasServer = options.Atlas.TrimEnd('/');
				login.stagingBinnacleServer = login.stagingAtlasServer + "/binnacle/";
			}
			login.gameObject.SetActive(false);

			var d = root.AddComponent<ObjectDigitiser>();
			d.LineMaterial = Make.Material("DigitiserLine");
			d.EditModeToggle = Make.Child<UIToggle>(root, "EditMode");
			d.MenuContainer = menu;
			d.FeatureTypePopupList = Make.Child<UIPopupList>(menu, "FeatureType");
			d.FeatureTypePopupList.items = new List<string> { "-", "Point", "Line", "Area" };
			d.ObjectTypePopupList = Make.Child<UIPopupList>(menu, "ObjectType");
			d.FeatureNamePopupList = Make.Child<UIScrollablePopupList>(menu, "FeatureName");
			d.SelectedObjectPanel = Make.Go("SelectedObject", menu);
			d.NewButton = Button(menu, "New", d.NewButtonPressed);
			d.DeleteButton = Button(d.SelectedObjectPanel, "Delete", d.DeleteButtonPressed);
			Button(d.SelectedObjectPanel, "Enter", d.EnterButtonPressed);
			Button(d.SelectedObjectPanel, "Cancel", d.CancelButtonPressed);
			Button(menu, "LoginToAtlas", d.LoginToAtlasPressed);
			Button(menu, "LoadFromAtlas", d.LoadFromAtlasPressed);
			Button(menu, "SaveToAtlas", d.SaveToAtlasPressed);
			Button(menu, "ExportGPX", d.SaveToGPX);
			d.ImportToAtlasButton = Button(menu, "ImportToAtlas", d.ImportToAtlasPressed).gameObject;
			d.saveToDiskButton = Button(menu, "SaveToDisk", d.SaveAllButtonPressed).gameObject;
			d.LoadingScreen = Make.Go("Loading", root);
			d.LoadingScreenLabel = Make.Label(d.LoadingScreen, "Label");
			d.loginDialog = login;
			d.PointMarkerPrefab = Prefabs.Asset("Host/PointMarker", () => Make.Quad("PointMarker"));
			d.GoPointMarkers = Make.Go("PointMarkers");
			d.PopupPrefab = popupPrefab;
			d.PopupParent = popups.transform;

			d.EditFields = Panel(d.SelectedObjectPanel, "EditFields");
			var fields = d.EditFields.table.gameObject;
			d.InputText = Row(fields, "InputText", r => r.TextInput = Make.Input(r.gameObject, "Input"));
			d.InputToggle = Row(fields, "InputToggle", r => r.ToggleInput = Make.Child<UIToggle>(r.gameObject, "Input"));
			d.InputList = Row(fields, "InputList", r => r.ListInput = Make.Child<UIPopupList>(r.gameObject, "Input"));
			d.ActionButtons = Panel(d.SelectedObjectPanel, "ActionButtons");
			d.ActionButton = Make.Button(d.ActionButtons.table.gameObject, "ActionButton");
			Make.Label(d.ActionButton.gameObject, "Label");
			d.ActionButton.gameObject.SetActive(false);
			Serialized.Fill(root);
		}

		static UIButton Button(GameObject parent, string name, EventDelegate.Callback pressed)
		{
			var button = Make.Button(parent, name);
			button.onClick.Add(new EventDelegate(pressed));
			return button;
		}

		static AutoSizeDialog Panel(GameObject parent, string name)
		{
			var dialog = Make.Child<AutoSizeDialog>(parent, name);
			dialog.background = Make.Widget(dialog.gameObject, "Background");
			dialog.table = Make.Child<UITable>(dialog.gameObject, "Table");
			return dialog;
		}

		static DigitiserInput Row(GameObject table, string name, Action<DigitiserInput> input)
		{
			var row = Make.Child<DigitiserInput>(table, name);
			row.Label = Make.Label(row.gameObject, "Label");
			input(row);
			row.gameObject.SetActive(false);
			return row;
		}
	}
}
