// The premium parts of the scenes: the upgrade dialog with its prices and buy buttons, and the upgrade button that opens it.
using UnityEngine;

namespace Host
{
	public static class ScenePremium
	{
		/// <summary>
		/// MenuControllerBuyPremiumDialog, in the shared scene (the area list and the map both open it): the two prices, the buy
		/// and close buttons calling the dialog as NGUI does, and the background it fits to the screen.
		/// </summary>
		public static void Dialog(GameObject parent)
		{
			var dialog = Make.Menu<MenuControllerBuyPremiumDialog>(parent, "BuyPremium");
			var content = Make.Content(dialog);
			dialog.background = dialog.canvasAreaSprite;
			dialog.screenSize = Make.Widget(dialog.gameObject, "ScreenSize");
			dialog.labelPriceYearly = Make.Label(content, "LabelPriceYearly");
			dialog.labelPriceMonthly = Make.Label(content, "LabelPriceMonthly");
			Make.Button(content, "ButtonYearly").onClick.Add(new EventDelegate(dialog, "BuyYearlySubscription"));
			Make.Button(content, "ButtonMonthly").onClick.Add(new EventDelegate(dialog, "BuyMonthlySubscription"));
			Make.Button(content, "ButtonClose").onClick.Add(new EventDelegate(dialog, "Hide"));
		}

		/// <summary>ButtonUpgradePremium on a page: a toggle that acts as a push button, its label and the two icons it switches.</summary>
		public static void Button(GameObject page)
		{
			var toggle = Make.Child<UIToggle>(page, "ButtonUpgradePremium");
			var button = toggle.gameObject.AddComponent<ButtonUpgradePremium>();
			button.toggleButton = toggle;
			button.labelTitle = Make.Label(toggle.gameObject, "Label");
			button.spriteIconUpgrade = Make.Sprite(toggle.gameObject, "IconUpgrade");
			button.spriteIconDownload = Make.Sprite(toggle.gameObject, "IconDownload");
		}
	}
}
