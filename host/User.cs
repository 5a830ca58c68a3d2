// The user's part of a run: reads the pages shown and types and clicks on them through the NGUI stand-in, as a person would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Called after every frame. With --sign-in it fills the sign-in page and presses log-in (and sign-up when the
	/// log-in is refused); with --area it clicks that area's row in the area list once; with --click, in the map, what
	/// is named. It logs every page as it is shown (a pop-up with its text) and keeps the names for the summary.
	/// </summary>
	public class User
	{
		readonly Options options;
		readonly List<string> shown = new List<string>();
		readonly HashSet<MenuControllerBase> showing = new HashSet<MenuControllerBase>();
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		string signInStep = "";
		bool areaClicked;
		long listSeenAt = -1;
		int clicked;
		long clickedAt;
		bool tapping;

		public User(Options options)
		{
			this.options = options;
		}

		/// <summary>Every page shown during the run, in order.</summary>
		public List<string> PagesShown { get { return shown; } }

		public void Act()
		{
			foreach (MenuControllerBase page in Object.FindObjectsOfType<MenuControllerBase>())
			{
				bool visible = page.MainMenuPanelGO != null && page.MainMenuPanelGO.activeInHierarchy;
				if (!visible)
				{
					showing.Remove(page);
					continue;
				}
				if (showing.Add(page))
				{
					string text = page.name;
					var popup = page as MenuControllerCenterPopup;
					if (popup != null) text += " \"" + OneLine(popup.labelTitle.text + (popup.labelText.text != "" ? " / " + popup.labelText.text : "")) + "\"";
					shown.Add(text);
					Scenes.Log("page " + text + " shown at frame " + Time.frameCount);
				}
				if (page is MenuControllerStartupUserSignIn signIn) SignIn(signIn);
				if (page is MenuControllerStartupResortSelection list) PickArea(list);
			}
			if (options.Clicks.Count > clicked && FMMapUIController.instance != null && !SceneLoader.Instance.IsLaunchingScenes()) ClickInMap();
		}

		/// <summary>
		/// The next --click, a second (of real time) after the last: a tap on the map at map:X,Z (pressed over the ground
		/// there and released a frame later, as NGUI sends it to the map), or a click on the shown object of that name.
		/// </summary>
		void ClickInMap()
		{
			if (tapping)
			{
				Input.SetMouseButton(0, false);
				Terrascope.Instance.SendMessage("OnPress", false);
				tapping = false;
			}
			if (clock.ElapsedMilliseconds - clickedAt < 1000) return;
			clickedAt = clock.ElapsedMilliseconds;
			string name = options.Clicks[clicked++];
			if (name.StartsWith("map:"))
			{
				string[] xz = name.Substring(4).Split(',');
				float x = float.Parse(xz[0], System.Globalization.CultureInfo.InvariantCulture), z = float.Parse(xz[1], System.Globalization.CultureInfo.InvariantCulture);
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, TerrainFacade.Instance.GetAltitude(x, z), z)));
				Input.SetMouseButton(0, true);
				Terrascope.Instance.SendMessage("OnPress", true);
				tapping = true;
				Scenes.Log("tapping the map at " + x + ", " + z);
				return;
			}
			// An object of a page shown first (the recorder's settings button is not the main menu's).
			var shownFirst = showing.Where(p => p != null).SelectMany(p => p.MainMenuPanelGO.GetComponentsInChildren<Transform>()).Concat(Object.FindObjectsOfType<Transform>());
			var target = shownFirst.FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);
			Scenes.Log(target != null ? "clicking " + name : "no " + name + " shown to click");
			if (target != null) Click(target.gameObject);
		}

		/// <summary>A click as NGUI sends it to the object under the finger: pressed, released, clicked.</summary>
		public static void Click(GameObject go)
		{
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Log-in first; if the page is still there once the answer came, the account is made with sign-up.</summary>
		void SignIn(MenuControllerStartupUserSignIn page)
		{
			if (options.SignIn == null || BlockerPanel.Instance.activityIndicator.activeSelf) return;
			int colon = options.SignIn.IndexOf(':');
			string email = options.SignIn.Substring(0, colon), password = options.SignIn.Substring(colon + 1);
			if (signInStep == "")
			{
				Type(page.inputEmail, email);
				Type(page.inputPassword, password);
				Click(page, "ButtonLogin");
				signInStep = "login";
			}
			else if (signInStep == "login" && page.labelMessage.text != LocalizationUtils.MessageLoggingIn)
			{
				Scenes.Log("sign-in: log-in answered \"" + page.labelMessage.text + "\"; signing up");
				Type(page.inputPassword, password);
				Type(page.inputPasswordConfirm, password);
				Click(page, "ButtonRegister");
				signInStep = "register";
			}
			else if (signInStep == "register" && page.labelMessage.text != LocalizationUtils.MessageRegistering)
			{
				Scenes.Log("sign-in: sign-up answered \"" + page.labelMessage.text + "\"");
				signInStep = "done";
			}
		}

		/// <summary>
		/// Clicks the row of the --area once it is listed, after looking at the list for a moment (1.5 s of real time,
		/// while the app checks the areas' data in the background).
		/// </summary>
		void PickArea(MenuControllerStartupResortSelection page)
		{
			if (options.Area == null || areaClicked) return;
			if (listSeenAt < 0) listSeenAt = clock.ElapsedMilliseconds;
			if (clock.ElapsedMilliseconds - listSeenAt < 1500) return;
			foreach (var row in page.listItemsContainerGO.GetComponentsInChildren<ListItemControllerResortSelectionMenu>())
			{
				if (row.areaId != options.Area) continue;
				Scenes.Log("area list: clicking " + row.labelText.text + " (" + row.areaId + ")");
				areaClicked = true;
				row.spriteBg.SendMessage("OnClick");
				return;
			}
		}

		static string OneLine(string text)
		{
			text = text.Replace("\n", " ");
			return text.Length > 80 ? text.Substring(0, 80) + "..." : text;
		}

		static void Type(UIInput input, string text)
		{
			input.isSelected = true;
			input.value = "";
			input.Insert(text);
			input.RemoveFocus();
		}

		static void Click(MenuControllerBase page, string button)
		{
			Transform t = page.MainMenuPanelGO.transform.Find(button);
			t.gameObject.SendMessage("OnClick");
		}
	}
}
