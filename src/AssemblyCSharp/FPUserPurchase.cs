/*
 * Records one store purchase by the signed-in Parse user, stamping the transaction id and the
 * purchase time in both local and UTC form when built. The promo fields are not set by either
 * constructor and stay null until assigned; the empty constructor leaves every field at its
 * default.
 */
using Parse;
using System;

namespace AssemblyCSharp
{
    [System.Serializable]
    public class FPUserPurchase
    {
        public FPUserPurchase()
        {
        }

        public FPUserPurchase(FPStorePurchase storePurchase, string transactionId)
        {
            this.StorePurchase = storePurchase;
            this.DatePurchase = DateTime.Now;
            this.UTCDatePurchase = DateTime.UtcNow;
            this.TransactionId = transactionId;
            // Needs a logged-in Parse user, because the id is read from ParseUser.CurrentUser when
            // the purchase is created.
            this.UserId = ParseUser.CurrentUser.ObjectId;
        }

        public string UserId { get; set; }

        public FPStorePurchase StorePurchase { get; set; }

        public string TransactionId { get; set; }

        public string PromoCode { get; set; }

        public string PromoCodeId { get; set; }

        public string PromoId { get; set; }

        public DateTime DatePurchase { get; set; }

        public DateTime UTCDatePurchase { get; set; }
    }
}
