// The user's part of a run: reads the pages shown and types and clicks on them through the NGUI stand-in, as a person would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Called after every frame. With --sign-in it fills the sign-in page and presses log-in (and sign-up when the
	/// log-in is refused); with --area it clicks that area's row in the area list once (a single-area app's "download
	/// now"); with --buy it presses the area list's upgrade button and buys the yearly premium. It logs every page as it
	/// is shown (a pop-up with its text) and keeps the names for the summary; the presses of --press follow (UserPresses).
	/// </summary>
	public class User
	{
		readonly Options options;
		readonly List<string> shown = new List<string>();
		readonly HashSet<MenuControllerBase> showing = new HashSet<MenuControllerBase>();
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		string signInStep = "";
		bool areaClicked;
		string buyStep = "";
		long listSeenAt = -1;
		readonly UserPresses presses;

		public User(Options options)
		{
			this.options = options;
			presses = new UserPresses(options);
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
				if (page is MenuControllerStartupResortSelection list) { PickArea(list); Upgrade(list); }
				if (page is MenuControllerBuyPremiumDialog dialog) BuyYearly(dialog);
				if (page is SingleAreaDownloadPage download) DownloadNow(download);
			}
			presses.Act(showing.Where(p => p != null));
		}

		/// <summary>A click as NGUI sends it to the object under the finger: pressed, released, clicked.</summary>
		public static void Click(GameObject go)
		{
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Log-in first; if it was refused (an answer other than its success), the account is made with sign-up.</summary>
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
			else if (signInStep == "login" && page.labelMessage.text == LocalizationUtils.MessageLoginSuccess)
			{
				Scenes.Log("sign-in: log-in answered \"" + page.labelMessage.text + "\"");
				signInStep = "done";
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

		/// <summary>Clicks the row of the --area once it is listed.</summary>
		void PickArea(MenuControllerStartupResortSelection page)
		{
			if (options.Area == null || areaClicked) return;
			foreach (var row in page.listItemsContainerGO.GetComponentsInChildren<ListItemControllerResortSelectionMenu>())
			{
				if (row.areaId != options.Area) continue;
				Scenes.Log("area list: clicking " + row.labelText.text + " (" + row.areaId + ")");
				areaClicked = true;
				Click(row.spriteBg.gameObject);
				return;
			}
		}

		bool LookedAtList()
		{
			if (listSeenAt < 0) listSeenAt = clock.ElapsedMilliseconds;
			return clock.ElapsedMilliseconds - listSeenAt >= 1500;
		}

		/// <summary>With --buy, presses the upgrade button of the area list once, after looking at the list for 1.5 s (a premium user has none).</summary>
		void Upgrade(MenuControllerStartupResortSelection page)
		{
			if (!options.Buy || buyStep != "" || !LookedAtList()) return;
			var button = page.GetComponentInChildren<ButtonUpgradePremium>();
			buyStep = button == null ? "premium" : "upgrade";
			Scenes.Log("area list: " + (button == null ? "no upgrade button" : "pressing \"" + button.labelTitle.text + "\""));
			if (button != null) button.SendMessage("OnClick");
		}

		/// <summary>Then, in the premium dialog the button opened, reads the prices and presses "buy yearly" once.</summary>
		void BuyYearly(MenuControllerBuyPremiumDialog dialog)
		{
			if (buyStep != "upgrade") return;
			buyStep = "buy";
			Scenes.Log("premium dialog: yearly " + dialog.labelPriceYearly.text + ", monthly " + dialog.labelPriceMonthly.text + "; pressing buy yearly");
			Click(dialog, "ButtonYearly");
		}

		/// <summary>
		/// With --area, presses "download now" once on a single-area app's download page (the app's one area); on
		/// Torlelin's, once it shows the size to fetch, which the update check behind the page finds.
		/// </summary>
		void DownloadNow(SingleAreaDownloadPage page)
		{
			var torlelin = page as TorlelinDownloadPage;
			if (options.Area == null || areaClicked || (torlelin != null && !torlelin.labelDownloadSizeWarning.gameObject.activeSelf)) return;
			Scenes.Log("download page: pressing download now");
			areaClicked = true;
			Click(page, "ButtonDownloadNow");
		}

		static string OneLine(string text)
		{
			text = text.Replace("\n", " ");
			return text.Length > 80 ? text.Substring(0, 80) + "..." : text;
		}

		/// <summary>Text typed into the input as a user does (it takes the focus, the keys, then loses the focus).</summary>
		public static void Type(UIInput input, string text)
		{
			input.isSelected = true;
			input.value = "";
			input.Insert(text);
			input.RemoveFocus();
		}

		public static void Click(MenuControllerBase page, string button)
		{
			Click(page.MainMenuPanelGO.transform.Find(button).gameObject);
		}
	}
}
