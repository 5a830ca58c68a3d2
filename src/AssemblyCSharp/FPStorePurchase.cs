/*
 * Describes one store offer. It is built from a Parse object, reading the price tier, the linked
 * purchase's id and the promo discount, while the price text, currency and the rest of the
 * Purchase graph are filled in through setters. Bundle ids are not stored but worked out from the
 * product's edition, and obsolete editions yield none.
 */
using UnityEngine;
using System;
using Parse;


namespace AssemblyCSharp
{
	[Serializable]
	public class FPStorePurchase
	{
		public FPStorePurchase() {}
		
		public FPStorePurchase(ParseObject storePurchase)
		{
			Id = storePurchase.ObjectId;
			PriceTier = storePurchase.Get<ParseObject>("PriceTier").Get<int>("Tier");
			
			// Only the purchase's id is copied here, so Purchase.Product and Purchase.PurchaseType
			// stay null until assigned elsewhere, and TryGetBundleId needs Product and its
			// Edition.
			Purchase = new FPPurchase();
			Purchase.Id = storePurchase.Get<ParseObject>("Purchase").ObjectId;

			PromoDiscount = storePurchase.Get<int>("PromoDiscount");
		}

		public string Id { get; set; }

        [Obsolete("BundleId is obsolete. See TryGetBundleId and GetBundleId", true)]
		public string BundleId { get; set; }

        /// <summary>
        /// Returns false with a null id for an obsolete edition. Otherwise it asks the current
        /// application info for the edition's id and returns true, even when that id is null or
        /// empty, after logging an error.
        /// </summary>
        public bool TryGetBundleId(out string bundleId)
        {
            FPEdition.EditionType edition = this.Purchase.Product.Edition.edition;
            if (FPEdition.IsObsolete(edition))
            {
                bundleId = null;
                return false;
            }

            bundleId = CurrentApplicationInfo.GetGO().GetBundleId(edition);

            if(string.IsNullOrEmpty(bundleId))
            {
                Debug.LogError("BundleId is null or empty for StorePurchase " + Id);
            }

            return true;
        }

        /// <summary>
        /// Throwing wrapper over TryGetBundleId for callers that don't expect an obsolete edition;
        /// a null or empty id still comes back without an exception.
        /// </summary>
        public string GetBundleId()
        {
            string bundleId;
    
            bool result = this.TryGetBundleId(out bundleId);

            if (!result)
            {
                throw new System.ApplicationException("This StorePurchase (" + Id + ") doesn't have bundleId");
            }

            return bundleId;
        }


		public string FormattedPrice { get; set; }
		
		public string Price { get; set; }
		
		public string CurrencyCode { get; set; }
		
		public string CurrencySymbol { get; set; }
		
		public FPPurchase Purchase { get; set; }
		
		public int PriceTier { get; set; }

		public int PromoDiscount { get; set; }

        [Obsolete("Not used for anything", true)]
        public bool IsDefault { get; set; }
	}
}
