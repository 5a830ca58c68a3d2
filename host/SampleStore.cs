// The sample's premium store: the catalogue rows of the Parse store (editions, products, purchases, prices) and the billing store's products.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prime31;

namespace Host
{
	public static partial class SampleArea
	{
		/// <summary>The app's product ids (CurrentApplicationInfo.iapBundleIdYearly and iapBundleIdHolliday) in the billing store.</summary>
		public const string YearlyProductId = "premium.yearly";
		public const string MonthlyProductId = "premium.monthly";

		/// <summary>
		/// The premium subscriptions as SkiManager and FPUpdateManager read them from Parse: an edition of the subscription
		/// model each (Monthly, YearlyNew), its product, its purchase type (FPPurchaseManager's ids) and purchase, and the
		/// default store purchase of the Google store at one price tier; and the billing store's list of the app's product
		/// ids with their prices (billing/products.json, read by the host into the billing stand-in).
		/// </summary>
		static void WriteStore(string dir)
		{
			string parse = Path.Combine(dir, "parse");
			// One row each for the two editions: Monthly (FPPurchaseManager's type id BLVMeuapJH) and YearlyNew (WcLxBc2cKM).
			System.Func<System.Func<string, string, JObject>, JObject[]> both = row => new[] { row("Monthly", "BLVMeuapJH"), row("YearlyNew", "WcLxBc2cKM") };
			WriteClass(parse, "EditionNew", both((e, type) => Record("ed" + e, new JObject { ["Name"] = e })));
			WriteClass(parse, "Product", both((e, type) => Record("prod" + e, new JObject { ["Description"] = "Premium (" + e + ")", ["EditionNew"] = Pointer("EditionNew", "ed" + e) })));
			WriteClass(parse, "PurchaseType", both((e, type) => Record(type, new JObject { ["Name"] = e, ["EndType"] = Pointer("EditionNew", "ed" + e) })));
			WriteClass(parse, "Purchase", both((e, type) => Record("pur" + e, new JObject { ["Product"] = Pointer("Product", "prod" + e), ["Type"] = Pointer("PurchaseType", type) })));
			WriteClass(parse, "PriceTier", Record("tier1", new JObject { ["Tier"] = 1 }));
			WriteClass(parse, "StorePurchase", both((e, type) => Record("sp" + e, new JObject
			{
				["Purchase"] = Pointer("Purchase", "pur" + e),
				["Store"] = Pointer("Store", StoreId),
				["PriceTier"] = Pointer("PriceTier", "tier1"),
				["IsDefault"] = true,
			})));

			Directory.CreateDirectory(Path.Combine(dir, "billing"));
			File.WriteAllText(Path.Combine(dir, "billing", "products.json"), JsonConvert.SerializeObject(new[]
			{
				new GoogleSkuInfo { productId = MonthlyProductId, type = "subs", title = "Premium (1 month)", price = "€4.99", priceCurrencyCode = "EUR", priceAmountMicros = 4990000 },
				new GoogleSkuInfo { productId = YearlyProductId, type = "subs", title = "Premium (1 year)", price = "€29.99", priceCurrencyCode = "EUR", priceAmountMicros = 29990000 },
			}, Formatting.Indented));
		}
	}
}
