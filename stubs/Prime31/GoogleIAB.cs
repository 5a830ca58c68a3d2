// Stand-in for Prime31 Google In-App Billing: GoogleIAB, GoogleIABManager events, GooglePurchase, GoogleSkuInfo; answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	/// <summary>A product as the store lists it.</summary>
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string description;
		/// <summary>The price as shown, with its currency symbol (e.g. "€4.99").</summary>
		public string price;
		public string priceCurrencyCode;
		public long priceAmountMicros;
		public string type = "inapp";
	}

	/// <summary>A product the user owns.</summary>
	public class GooglePurchase
	{
		public string productId;
		public string orderId;
		public string purchaseToken;
		public long purchaseTime;
	}

	/// <summary>The billing results, as events.</summary>
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported()
		{
			if (billingSupportedEvent != null) billingSupportedEvent();
		}

		internal static void BillingNotSupported(string error)
		{
			if (billingNotSupportedEvent != null) billingNotSupportedEvent(error);
		}

		internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
		}

		internal static void QueryInventoryFailed(string error)
		{
			if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
		}

		internal static void PurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		}

		internal static void PurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
		}

		internal static void ConsumeSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
		}

		internal static void ConsumeFailed(string error)
		{
			if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
		}
	}

	/// <summary>
	/// Google billing. Nothing is owned and every purchase fails (user cancelled), except a purchase a
	/// test approved with TestApprovePurchase. The store's product list is Skus.
	/// </summary>
	public static class GoogleIAB
	{
		/// <summary>The products the store lists (with their prices): the host's data (data/billing) or a test's list.</summary>
		public static List<GoogleSkuInfo> Skus = new List<GoogleSkuInfo>();

		static readonly HashSet<string> approved = new HashSet<string>();
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
		const int userCancelled = 1;
		const int itemNotOwned = 8;

		/// <summary>For tests only: the next purchase of this product succeeds.</summary>
		public static void TestApprovePurchase(string sku)
		{
			lock (approved)
			{
				approved.Add(sku);
			}
		}

		/// <summary>For tests only: no product listed, approved or owned (no event is raised).</summary>
		public static void TestReset()
		{
			lock (approved)
			{
				approved.Clear();
				owned.Clear();
			}
			Skus = new List<GoogleSkuInfo>();
		}

		public static void init(string publicKey)
		{
			GoogleIABManager.BillingSupported();
		}

		public static void queryInventory(string[] skus)
		{
			List<GoogleSkuInfo> listed = Listed(skus);
			List<GooglePurchase> mine;
			lock (approved)
			{
				mine = owned.Where(p => skus == null || skus.Contains(p.productId)).ToList();
			}
			GoogleIABManager.QueryInventorySucceeded(mine, listed);
		}

		internal static List<GoogleSkuInfo> Listed(string[] skus)
		{
			return (Skus ?? new List<GoogleSkuInfo>()).Where(s => skus == null || skus.Contains(s.productId)).ToList();
		}

		public static void purchaseProduct(string sku)
		{
			purchaseProduct(sku, "");
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			GooglePurchase purchase = null;
			lock (approved)
			{
				if (approved.Remove(sku))
				{
					purchase = new GooglePurchase
					{
						productId = sku,
						orderId = "TEST." + Guid.NewGuid().ToString("N"),
						purchaseToken = Guid.NewGuid().ToString("N"),
						purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
					};
					owned.Add(purchase);
				}
			}
			if (purchase != null)
			{
				GoogleIABManager.PurchaseSucceeded(purchase);
			}
			else
			{
				GoogleIABManager.PurchaseFailed("User canceled", userCancelled);
			}
		}

		public static void consumeProducts(string[] skus)
		{
			foreach (string sku in skus)
			{
				GooglePurchase purchase;
				lock (approved)
				{
					purchase = owned.FirstOrDefault(p => p.productId == sku);
					owned.Remove(purchase);
				}
				if (purchase != null)
				{
					GoogleIABManager.ConsumeSucceeded(purchase);
				}
				else
				{
					GoogleIABManager.ConsumeFailed("Item not owned: " + sku + " (response " + itemNotOwned + ")");
				}
			}
		}
	}
}
