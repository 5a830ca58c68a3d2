/*
 * Serializable link between a purchase's Parse object id, the product it grants and its purchase
 * type.
 */
using System;
using UnityEngine;
using Parse;

namespace AssemblyCSharp
{
    [System.Serializable]
    public class FPPurchase
    {
        public FPPurchase()
        {
        }

        public string Id { get; set; }

        public FPProduct Product { get; set; }

        public FPPurchaseType PurchaseType { get; set; }
    }
}
