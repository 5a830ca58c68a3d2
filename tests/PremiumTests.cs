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

	/// <summary>
	/// From the host's area list: the upgrade button opens the premium dialog with the billing store's prices for the
	/// app's products (data/billing, the catalogue of data/parse); buying fails unpaid, and succeeds only once the test
	/// approved the purchase on the billing stand-in.
	/// </summary>
	[Fact]
	public void PurchaseFailsUnpaidAndSucceedsOnlyWhenTheTestApprovesIt()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world, new Host.Options());
			Assert.True(MapApp.RunUntil(() => MapApp.AreaRows() != null && FPManager.Instance.ProductDataState == FPManager.ProductDataStates.Complete));
			Engine.Tick(0.1f);
			UnityEngine.Object.FindObjectOfType<ButtonUpgradePremium>().SendMessage("OnClick");
			var dialog = MenuControllerBuyPremiumDialog.instance;
			Assert.True(dialog.IsShowing());
			Assert.Equal("€29.99", dialog.labelPriceYearly.text);
			Assert.Equal("€4.99", dialog.labelPriceMonthly.text);

			Host.User.Click(dialog, "ButtonYearly");
			Engine.Tick(0.1f);
			Assert.False(FPUserManager.Instance.CurrentUser.HasPremium);
			Assert.True(MenuControllerCenterPopup.instance.IsShowing());

			IAP.TestApprovePurchase(Host.SampleArea.YearlyProductId);
			Host.User.Click(dialog, "ButtonYearly");
			Func<IEnumerable<ParseObject>> stored = () => ParseObject.GetQuery("UserSubscription").FindAsync().Result;
			Assert.True(MapApp.RunUntil(() => stored().Any()));
			Assert.True(FPUserManager.Instance.CurrentUser.HasPremium);
			Assert.False(dialog.IsShowing());
			Assert.Equal("prodYearlyNew", stored().Single().Get<ParseObject>("Product").ObjectId);
		}
	}

	/// <summary>
	/// On the host's start, a purchase pressed before the app asked the store for its products (the app asks for those of
	/// the catalogue's default store purchases, here none; then a store purchase read, the store approving it) fails with
	/// the message that the products are missing, and the store is not asked.
	/// </summary>
	[Fact]
	public void APurchaseBeforeTheStoreAnsweredFailsWithoutAskingTheStore()
	{
		using (var world = new TestWorld())
		{
			var notDefault = new[] { "spMonthly", "spYearlyNew" }.Select(id => ParseObject.CreateWithoutData("StorePurchase", id)).ToArray();
			foreach (var row in notDefault) row["IsDefault"] = false;
			MapApp.Start(world, new Host.Options(), notDefault);
			Assert.True(MapApp.RunUntil(() => MapApp.AreaRows() != null));
			Assert.Equal(FPManager.ProductDataStates.None, FPManager.Instance.ProductDataState);
			FPManager.Instance.AddStorePurchases(new List<FPStorePurchase> { StorePurchase("spYearly", "WcLxBc2cKM", FPEdition.EditionType.YearlyNew) });
			IAP.TestApprovePurchase(Host.SampleArea.YearlyProductId);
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
