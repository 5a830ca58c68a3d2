/*
 * Describes a user's subscription to a product and works out when it ends. The product constructor
 * sets ExpiryDate through GetExpiryDate(true), so a VIP user's VIP expiry takes priority over the
 * edition's own term. GetEdition reads the product's edition, and both the expiry and edition
 * checks depend on it, so Product must be set first.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
    [Serializable]
    public class FPUserSubscription
    {
        public FPUserSubscription()
        {
        }

        public FPUserSubscription(FPProduct product)
        {
            Product = product;
            ExpiryDate = GetExpiryDate(true);
            Debug.Log("Created Subscription: " + product.Edition);
        }

        public FPStore Store { get; set; }

        public string Platform { get; set; }

        public bool SubscriptionStatus { get; set; }

        public string Id { get; set; }

        public DateTime ExpiryDate { get; set; }

        public FPProduct Product { get; set; }

        /// <summary>
        /// VIP comes first when checkVIP is true. Otherwise YearlyNew runs one year from now and
        /// Monthly runs 30 days from now. Any other edition logs an error and returns the current
        /// time.
        /// </summary>
        public DateTime GetExpiryDate(bool checkVIP)
        {
            DateTime expiryDate = DateTime.Now;

            var isMonthly = GetEdition() == FPEdition.EditionType.Monthly;
            var isYearlyNew = GetEdition() == FPEdition.EditionType.YearlyNew;
            // Read even when checkVIP is false, so FPUserManager's current user must exist.
            var isVIP = FPUserManager.Instance.CurrentUser.IsVIP;

            if (checkVIP && isVIP)
            {
                expiryDate = FPUserManager.Instance.CurrentUser.VIPExpiryDate;
            }
            else if (isYearlyNew)
            {
                expiryDate = DateTime.Now.AddYears(1);
            }
            else if (isMonthly)
            {
                expiryDate = DateTime.Now.AddDays(30);
            }
            else
            {
                Debug.LogError("Can't set subscription expiry date. I guess you have none or free subscription. Type: " + Product.Edition.edition);
            }

            return expiryDate;
        }

        public bool IsNewSubscriptionModelEdition()
        {
            // True for exactly four editions: Holiday, Yearly, Monthly and YearlyNew.
            return GetEdition() == FPEdition.EditionType.Holiday || GetEdition() == FPEdition.EditionType.Yearly || GetEdition() == FPEdition.EditionType.Monthly || GetEdition() == FPEdition.EditionType.YearlyNew;
        }

        public FPEdition.EditionType GetEdition()
        {
            return Product.Edition.edition;
        }
    }
}
