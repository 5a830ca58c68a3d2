using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using Parse;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>Buying premium: the dialog's prices, the billing stand-in's answers and the premium check.</summary>
public class PremiumTests
{
	const string YearlySku = "test.premium.yearly";
	const string MonthlySku = "test.premium.monthly";

	/// <summary>The objects of the startup scene the purchase uses, the store's two products, and a signed-in user.</summary>
	static MenuControllerBuyPremiumDialog StartApp(TestWorld world)
	{
		Variants.RegisterApplicationInfo(ApplicationType.Ski, info =>
		{
			info.iapBundleIdYearly = YearlySku;
			info.iapBundleIdHolliday = MonthlySku;
		});
		AssetManager.Init(false);
		var user = new ParseUser { Username = "skier", Password = "pw", Email = "skier@example.invalid" };
		user["loginWfb"] = false;
		user.SignUpAsync().Wait();
		GoogleIAB.TestSkus = new List<GoogleSkuInfo>
		{
			new GoogleSkuInfo { productId = YearlySku, price = "€29.99", priceCurrencyCode = "EUR", priceAmountMicros = 29990000 },
			new GoogleSkuInfo { productId = MonthlySku, price = "€4.99", priceCurrencyCode = "EUR", priceAmountMicros = 4990000 },
		};

		MenuControllerBuyPremiumDialog dialog = null;
		Engine.Build(() =>
		{
			var managers = new GameObject("Managers");
			managers.AddComponent<UIMainController>();
			managers.AddComponent<AnalyticsController>();
			managers.AddComponent<AdjustController>();
			managers.AddComponent<FPManager>().cacheObject = new FPCacheObject();
			managers.AddComponent<FPUserManager>();
			managers.AddComponent<IAPManager>();
			managers.AddComponent<FPPurchaseManager>();
			Variants.SharedUI();
			var popup = Variants.Menu<MenuControllerCenterPopup>("CenterPopup");
			popup.labelTitle = Variants.Child<UILabel>(popup.MainMenuPanelGO, "Title");
			popup.labelText = Variants.Child<UILabel>(popup.MainMenuPanelGO, "Text");
			dialog = Variants.Menu<MenuControllerBuyPremiumDialog>("BuyPremium");
			dialog.labelPriceMonthly = Variants.Child<UILabel>(dialog.MainMenuPanelGO, "Monthly");
			dialog.labelPriceYearly = Variants.Child<UILabel>(dialog.MainMenuPanelGO, "Yearly");
			dialog.background = Variants.Child<UIWidget>(dialog.MainMenuPanelGO, "Background");
			dialog.screenSize = Variants.Child<UIWidget>(dialog.gameObject, "ScreenSize");
		});
		Engine.Tick(0.1f);

		// The store purchases as FPUpdateManager builds them from Parse, then the product data as FPManager asks for it.
		FPManager.Instance.AddStorePurchases(new List<FPStorePurchase>
		{
			StorePurchase("spYearly", "WcLxBc2cKM", FPEdition.EditionType.YearlyNew),
			StorePurchase("spMonthly", "BLVMeuapJH", FPEdition.EditionType.Monthly),
		});
		var iap = FPManager.Instance.GetComponent<IAPManager>();
		FPManager.Instance.StartCoroutine(iap.GetProductData(FPPurchaseManager.Instance.GetStorePurchasesBundleIdsList(), FPManager.Instance.RecievedProductData));
		Engine.Tick(0.1f);
		return dialog;
	}

	static FPStorePurchase StorePurchase(string id, string typeId, FPEdition.EditionType edition)
	{
		var ed = new FPEdition { Id = "ed" + edition, Name = edition.ToString(), edition = edition };
		return new FPStorePurchase
		{
			Id = id,
			PriceTier = 1,
			Purchase = new FPPurchase
			{
				Id = "p" + id,
				Product = new FPProduct { Id = "prod" + edition, Edition = ed },
				PurchaseType = new FPPurchaseType { Id = typeId, startEdition = new FPEdition(), endEdition = ed },
			},
		};
	}

	[Fact]
	public void PurchaseFailsUnpaidAndSucceedsOnlyWhenTheTestApprovesIt()
	{
		using (var world = new TestWorld())
		{
			var dialog = StartApp(world);
			dialog.Show();
			Assert.Equal("€29.99", dialog.labelPriceYearly.text);
			Assert.Equal("€4.99", dialog.labelPriceMonthly.text);

			dialog.BuyYearlySubscription();
			Engine.Tick(0.1f);
			Assert.False(FPUserManager.Instance.CurrentUser.HasPremium);
			Assert.True(MenuControllerCenterPopup.instance.MainMenuPanelGO.activeSelf);

			IAP.TestApprovePurchase(YearlySku);
			dialog.BuyYearlySubscription();
			Func<IEnumerable<ParseObject>> stored = () => ParseObject.GetQuery("UserSubscription").FindAsync().Result;
			Assert.True(Engine.RunUntil(() => stored().Any(), 0.1f, 100000));
			Assert.True(FPUserManager.Instance.CurrentUser.HasPremium);
			Assert.False(dialog.MainMenuPanelGO.activeSelf);
			Assert.Equal("prodYearlyNew", stored().Single().Get<ParseObject>("Product").ObjectId);
		}
	}

	[Fact]
	public void APurchaseBeforeTheStoreAnsweredFailsWithoutAskingTheStore()
	{
		using (var world = new TestWorld())
		{
			Variants.RegisterApplicationInfo(ApplicationType.Ski, info => info.iapBundleIdYearly = YearlySku);
			AssetManager.Init(false);
			var user = new ParseUser { Username = "early", Password = "pw" };
			user["loginWfb"] = false;
			user.SignUpAsync().Wait();
			Engine.Build(() =>
			{
				var managers = new GameObject("Managers");
				managers.AddComponent<AnalyticsController>();
				managers.AddComponent<FPManager>().cacheObject = new FPCacheObject();
				managers.AddComponent<FPUserManager>();
				managers.AddComponent<IAPManager>();
				managers.AddComponent<FPPurchaseManager>();
				Variants.SharedUI();
				var popup = Variants.Menu<MenuControllerCenterPopup>("CenterPopup");
				popup.labelText = Variants.Child<UILabel>(popup.MainMenuPanelGO, "Text");
			});
			Engine.Tick(0.1f);
			FPManager.Instance.AddStorePurchases(new List<FPStorePurchase> { StorePurchase("spYearly", "WcLxBc2cKM", FPEdition.EditionType.YearlyNew) });
			IAP.TestApprovePurchase(YearlySku);
			bool? result = null;
			FPPurchaseManager.Instance.PurchaseYearly(ok => result = ok);
			Assert.False(result);
			Assert.Equal(LocalizationUtils.PurchaseErrorNoProductData, MenuControllerCenterPopup.instance.labelText.text);
			Assert.False(FPUserManager.Instance.CurrentUser.HasPremium);
		}
	}

	[Fact]
	public void NoFlagDateOrOldEditionPassesThePremiumCheck()
	{
		using (new TestWorld())
		{
			// A VIP flag whose date has passed, and a VIP flag still running.
			var parseUser = new ParseUser { ObjectId = "u1" };
			parseUser["IsVIP"] = true;
			parseUser["VIPExpiryDate"] = DateTime.Now.AddDays(-1);
			Assert.False(new FPUser(parseUser).HasPremium);
			parseUser["VIPExpiryDate"] = DateTime.Now.AddDays(1);
			Assert.True(new FPUser(parseUser).HasPremium);

			// Subscriptions: expired, of the old per-area editions, and current.
			var user = new FPUser(new ParseUser { ObjectId = "u2" });
			user.Subscription = Subscription(FPEdition.EditionType.Monthly, DateTime.Now.AddDays(-1));
			Assert.False(user.HasPremium);
			user.Subscription = Subscription(FPEdition.EditionType.Freeride, DateTime.Now.AddYears(1));
			Assert.False(user.HasPremium);
			user.Subscription = Subscription(FPEdition.EditionType.Monthly, DateTime.Now.AddDays(1));
			Assert.True(user.HasPremium);
		}
	}

	static FPUserSubscription Subscription(FPEdition.EditionType edition, DateTime expiry)
	{
		return new FPUserSubscription { ExpiryDate = expiry, Product = new FPProduct { Edition = new FPEdition { edition = edition } } };
	}
}
