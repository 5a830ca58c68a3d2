/*
 * Wraps the Prime31 IAP plugin for Google Play billing. Start initializes it with the app's
 * Android license key, and OnEnable/OnDisable attach the handlers to the static GoogleIABManager
 * events. PurchaseProduct stores the caller's callbacks in fields and then starts a purchase. The
 * purchase events later invoke those stored callbacks, so only the most recent caller is notified.
 * A successful inventory query triggers consumption of every returned purchase, and the
 * billing-support events keep IABSupported current.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Prime31;

public class IAPManager : MonoBehaviour {
    public delegate void PurchaseSuccessfullDelegate(string transactionId, string bundleId);
    public delegate void PurchaseFailedDelegate(string error);
    public delegate void RecievedProductData(List<IAPProduct> products);
    
    /// <summary>
    /// Holds the callbacks from the latest PurchaseProduct call; each call replaces them, and only
    /// the Google purchase event handlers invoke them.
    /// </summary>
    PurchaseSuccessfullDelegate onPurchaseSuccessfull;
    PurchaseFailedDelegate onPurchaseFailed;

    /// <summary>
    /// Stays false until billingSupportedEvent fires, and billingNotSupportedEvent sets it back to
    /// false.
    /// </summary>
    bool IABSupported = false;

    /// <summary>
    /// The static events keep references to these handlers, so removing them in OnDisable stops the
    /// plugin from calling into a disabled or destroyed component.
    /// </summary>
    void OnEnable()
    {        
        GoogleIABManager.queryInventorySucceededEvent += GoogleProductListRecieved;
        GoogleIABManager.queryInventoryFailedEvent += ProductListRequestFailedEvent;
        GoogleIABManager.billingSupportedEvent += IABIsSupported;
        GoogleIABManager.billingNotSupportedEvent += IABIsNotSupported;
        GoogleIABManager.purchaseSucceededEvent += GooglePurchaseSuccessfulEvent;
        GoogleIABManager.purchaseFailedEvent += GooglePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += ConsumeProductSuccessful;
        GoogleIABManager.consumePurchaseFailedEvent += ConsumeProductFailed;
    }

    void OnDisable()
    {        
        GoogleIABManager.queryInventorySucceededEvent -= GoogleProductListRecieved;
        GoogleIABManager.queryInventoryFailedEvent -= ProductListRequestFailedEvent;
        GoogleIABManager.billingSupportedEvent -= IABIsSupported;
        GoogleIABManager.billingNotSupportedEvent -= IABIsNotSupported;
        GoogleIABManager.purchaseSucceededEvent -= GooglePurchaseSuccessfulEvent;
        GoogleIABManager.purchaseFailedEvent -= GooglePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= ConsumeProductSuccessful;
        GoogleIABManager.consumePurchaseFailedEvent -= ConsumeProductFailed;
    }

    void Start()
    {
        string publicKey = CurrentApplicationInfo.GetGO ().androidLicenseKey;
        IAP.init (publicKey);
    }

    /// <summary>
    /// Returns false until a billing-support event has arrived.
    /// </summary>
    public bool IsIABSupported()
    {
        bool result = false;
        result = IABSupported;
        return result;
    }

    void IABIsSupported ()
    {
        IABSupported = true;
    }

    void IABIsNotSupported (string error) 
    {
        IABSupported = false;
    }

    /// <summary>
    /// The same id list is passed both as iOS product ids and as Android SKUs. The plugin may
    /// answer after the coroutine's single yield. An empty list calls back at once with null
    /// instead of a product list.
    /// </summary>
    public IEnumerator GetProductData(List<string> bundleIds, RecievedProductData recievedProductData)
    {
        string[] androidSkus = bundleIds.ToArray();
        string[] iosProductIds = bundleIds.ToArray();
        if( bundleIds.Count > 0 ){
                IAP.requestProductData (iosProductIds, androidSkus, (List<IAPProduct> productList) => {
                        recievedProductData (productList);
                });
        }else{
                recievedProductData( null );
        }
      
	yield return true;
    }


    public void PurchaseProduct(string bundleId_, PurchaseSuccessfullDelegate onPurchaseSuccessfull_,  PurchaseFailedDelegate onPurchaseFailed_){
        Debug.Log(string.Format("IAPManager::PurchaseProduct() bundleId={0}", bundleId_));

        if (string.IsNullOrEmpty (bundleId_)) {
            Debug.LogError ("Can not make purchase for empty bundleId");
        }

        // The purchase events carry no reference to the caller, so the callbacks are stored before
        // the request starts so those handlers can reach it.
        onPurchaseSuccessfull = onPurchaseSuccessfull_;
        onPurchaseFailed = onPurchaseFailed_;

        // This inline callback only logs; the result reaches the caller through
        // GooglePurchaseSuccessfulEvent or GooglePurchaseFailedEvent.
        IAP.purchaseNonconsumableProduct (bundleId_, (bool didSucceed, string error) => {
            Debug.Log(string.Format("IAPManager::PurchaseProduct() IAP.purchaseNonconsumableProduct -> IAP. Purchasing Non-consumable product. Success={0}, bundleId={1}, error={2}", didSucceed, bundleId_, error));     
        });
    }
    /// <summary>
    /// Consumes every product id found among the returned purchases. For example, purchases of A
    /// and B lead to consumeProducts([A, B]). The SKU info is not read, and with no purchases
    /// nothing is consumed.
    /// </summary>
    void GoogleProductListRecieved(List<GooglePurchase> googlePurchases, List<GoogleSkuInfo> googleSkusInfo)
    {
        Debug.Log("IAPManager::GoogleProductListRecieved() received product list");      

        List<string> productsToConsume = new List<string>();

        foreach (var element in googlePurchases)
        {
            productsToConsume.Add(element.productId);
        }

        if (productsToConsume.Count > 0)
        {
            ConsumeProducts(productsToConsume.ToArray());
        }
    }

    /// <summary>
    /// The outcome arrives asynchronously through ConsumeProductSuccessful or ConsumeProductFailed,
    /// which only log it.
    /// </summary>
    void ConsumeProducts(string[] ProductsToConsume)
    {
        Debug.Log(string.Format("IAPManager::ConsumeProducts() consuming products: {0}", string.Join(",", ProductsToConsume)));

        GoogleIAB.consumeProducts(ProductsToConsume);
    }

    void ConsumeProductSuccessful(GooglePurchase googlePurchase)
    {
        Debug.Log(string.Format("IAPManager::ConsumeProductSuccessful(): {0}", googlePurchase.productId));
    }   

    void ConsumeProductFailed(string error)
    {
        Debug.LogError(string.Format("IAPManager::ConsumeProductFailed(): {0}", error));
    }
	
    void GooglePurchaseSuccessfulEvent(GooglePurchase googlePurchase)
    {
        Debug.Log(string.Format("IAPManager::GooglePurchaseSuccessfulEvent() orderID={0}, productId={1}", googlePurchase.orderId, googlePurchase.productId));     

        // The Google order id becomes the transaction id and the product id becomes the bundle id.
        onPurchaseSuccessfull(googlePurchase.orderId, googlePurchase.productId);
    }

    void GooglePurchaseFailedEvent(string error, int errorNum)
    {
        Debug.LogError(string.Format("IAPManager::GooglePurchaseFailedEvent() error={0}, errorNum={1}", error, errorNum));  

        // The caller is notified first, and then the error text and code are sent to analytics as
        // a PurchaseFailed event.
        onPurchaseFailed(error);

        mixpanel.Value data = new mixpanel.Value();
        data["Error"] = error;
        data["ErrorNum"] = errorNum;
        MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PurchaseFailed", data);
    }

    void ProductListRequestFailedEvent(string error)
    {
        Debug.LogError("ProductListRequestFailedEvent: " + error);
    }
}
