// Stand-in for Prime31 IAP (the cross-platform combo): IAP and IAPProduct, over the Google billing stand-in; answers unpaid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prime31
{
	/// <summary>A product with its price as the store gives it.</summary>
	public class IAPProduct
	{
		public string productId;
		public string title;
		public string price;
		public string description;
		public string currencySymbol;
		public string currencyCode;
		public string formattedPrice;

		public override string ToString()
		{
			return productId + " " + formattedPrice;
		}
	}

	/// <summary>
	/// Purchases on Android go through GoogleIAB: the product list comes from GoogleIAB.Skus, no
	/// product is owned and a purchase fails unless a test approved it (TestApprovePurchase).
	/// </summary>
	public static class IAP
	{
		public static void init(string androidPublicKey)
		{
			GoogleIAB.init(androidPublicKey);
		}

		/// <summary>For tests only: the next purchase of this product succeeds.</summary>
		public static void TestApprovePurchase(string productId)
		{
			GoogleIAB.TestApprovePurchase(productId);
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			List<IAPProduct> products = GoogleIAB.Listed(androidSkus).Select(ToProduct).ToList();
			GoogleIAB.queryInventory(androidSkus);
			if (completionHandler != null)
			{
				completionHandler(products);
			}
		}

		static IAPProduct ToProduct(GoogleSkuInfo sku)
		{
			string shown = sku.price ?? "";
			string symbol = new string(shown.Where(c => !char.IsDigit(c) && c != '.' && c != ',' && !char.IsWhiteSpace(c)).ToArray());
			string amount = sku.priceAmountMicros > 0
				? (sku.priceAmountMicros / 1000000.0).ToString("0.00", CultureInfo.InvariantCulture)
				: new string(shown.Where(c => char.IsDigit(c) || c == '.').ToArray());
			return new IAPProduct
			{
				productId = sku.productId,
				title = sku.title,
				description = sku.description,
				price = amount,
				currencySymbol = symbol,
				currencyCode = sku.priceCurrencyCode,
				formattedPrice = shown
			};
		}

		public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
		{
			Purchase(productId, completionHandler);
		}

		static void Purchase(string productId, Action<bool, string> completionHandler)
		{
			bool succeeded = false;
			string error = null;
			Action<GooglePurchase> onSuccess = p => { if (p.productId == productId) succeeded = true; };
			Action<string, int> onFailure = (e, code) => error = e;
			GoogleIABManager.purchaseSucceededEvent += onSuccess;
			GoogleIABManager.purchaseFailedEvent += onFailure;
			try
			{
				GoogleIAB.purchaseProduct(productId);
			}
			finally
			{
				GoogleIABManager.purchaseSucceededEvent -= onSuccess;
				GoogleIABManager.purchaseFailedEvent -= onFailure;
			}
			if (completionHandler != null)
			{
				completionHandler(succeeded, succeeded ? null : error);
			}
		}
	}
}
