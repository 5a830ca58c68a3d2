/*
 * Drives in-app purchases. A request picks a store offer by purchase type and checks that
 * FPManager has finished fetching product data. It then either grants a free offer at once or
 * passes the bundle id to IAPManager, whose success and failure callbacks come back here. Success
 * updates the user's local subscription, writes a UserPurchase and a UserSubscription to Parse,
 * and fires analytics and a cloud email; failure shows a popup. ProcessPurchaseSuccessfull and
 * ProcessPurchaseFailed each clear isPurchasing and call the stored completion delegate. Failed
 * Parse saves are queued in a list kept in a binary file and retried by
 * SendUnsentUserPurchasesAndSubscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Parse;

using UnityEngine;

using AssemblyCSharp;

public class FPPurchaseManager : MonoBehaviour
{
    protected static FPPurchaseManager _instance;

    private IAPManager iapManager;
    private FPManager fpManager;
    /// <summary>
    /// Set when a purchase starts and cleared only by ProcessPurchaseSuccessfull or
    /// ProcessPurchaseFailed; while it is set, PurchaseProduct starts nothing new.
    /// </summary>
    private bool isPurchasing;

    /// <summary>
    /// Replaced on every PurchaseProduct call, including one turned away by isPurchasing, and
    /// invoked by whichever outcome method ends the running purchase.
    /// </summary>
    public FPPurchaseManager.PurchaseCompleteDelegate purchaseCompleteDelegate;

    /// <summary>
    /// Looks up the scene's FPPurchaseManager on first use and caches it. When none exists it logs
    /// and returns null, and it searches again on the next access.
    /// </summary>
    public static FPPurchaseManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(FPPurchaseManager)) as FPPurchaseManager;
                if (_instance == null)
                {
                    Debug.Log("Warning: there should always be an instance of FPPurchaseManager in the scene.");
                }
            }
            return _instance;
        }
    }


    /// <summary>
    /// Offers are chosen through GetPurchaseTypeId; PurchaseHoliday asks for Monthly and
    /// PurchaseYearly for YearlyNew.
    /// </summary>
    public enum PurchaseType
    {
        Free,
        Piste,
        Upgrade,
        Freeride,
        Hike,
        Holiday,
        Yearly,
        Monthly,
        YearlyNew
    }

    // Product Ids
    private List<FPUserPurchase> fpUserPurchaseList;
    /// <summary>
    /// Parse object ids of purchase types, compared against FPPurchaseType.Id when searching the
    /// store purchase list.
    /// </summary>
    private const string freePurchaseTypeId = "gfZ2aNzSd7";
    private const string pistePurchaseTypeId = "45WYI8c87i";
    private const string upgradePurchaseTypeId = "apqChfvjcP";
    private const string freeRidePurchaseTypeId = "iQTcAhCjC2";
    private const string hikePurchaseTypeId = "DPHFCbhyTN";
    private const string holidayPurchaseTypeId = "BLVMeuapJH";
    private const string yearlyPurchaseTypeId = "WcLxBc2cKM";

    /// <summary>
    /// Both components come from this same GameObject, so IAPManager and FPManager must sit beside
    /// this one. iapManager serves the store calls and fpManager the offer list, platform and
    /// lookups.
    /// </summary>
    void Awake()
    {
        iapManager = GetComponent<IAPManager>();
        fpManager = GetComponent<FPManager>();
    }

    // Calls
    public void PurchaseHoliday(FPPurchaseManager.PurchaseCompleteDelegate onComplete)
    {
        FPStorePurchase storePurchase = GetStorePurchase(PurchaseType.Monthly);
        PurchaseProduct(storePurchase, onComplete);
    }

    public void PurchaseYearly(FPPurchaseManager.PurchaseCompleteDelegate onComplete)
    {
        FPStorePurchase storePurchase = GetStorePurchase(PurchaseType.YearlyNew);
        PurchaseProduct(storePurchase, onComplete);
    }

    /// <summary>
    /// Internal failure reasons, each turned into popup text by GetErrorMessage.
    /// </summary>
    private enum PurchaseErrorType
    {
        StoreNullBundleId = 0,
        UnknownBundleId = 1,
        ProductsNotRetrieved = 2,
        ProductsRetrieveInProgress = 3,
    }

    /// <summary>
    /// Expects a non-null offer whose Purchase.PurchaseType is filled in, since the analytics step
    /// reads it before any state check.
    /// </summary>
    private void PurchaseProduct(FPStorePurchase storePurchase, FPPurchaseManager.PurchaseCompleteDelegate funtionToCall)
    {
        // The callback is swapped before the busy check. A call made during a running purchase
        // therefore changes which delegate that purchase reports to, but starts nothing itself.
        purchaseCompleteDelegate = funtionToCall;

        if (isPurchasing)
        {
            return;
        }

        isPurchasing = true;

        // Log purchase attempt
        mixpanel.Value eventProperties = new mixpanel.Value();
        // GetPurchaseType reports a Piste-to-Freeride type as Upgrade and any other type by its
        // end edition's name.
        eventProperties["PurchaseType"] = storePurchase.Purchase.PurchaseType.GetPurchaseType();

        MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PurchaseStart", eventProperties);

        // Ensure we don't count previous purchase attempts
        MonoBehaviourSingleton<AnalyticsController>.Instance.LogTimeEvent("PurchaseComplete");
        MonoBehaviourSingleton<AnalyticsController>.Instance.LogTimeEvent("PurchaseFailed");
        MonoBehaviourSingleton<AnalyticsController>.Instance.LogTimeEvent("PurchaseCancelled");

        
        // Fails fast unless product data is Complete. None and Started both go to
        // ProcessPurchaseFailed, which clears isPurchasing and reports false.
        FPManager.ProductDataStates productState = FPManager.Instance.ProductDataState;
        switch (productState)
        {
            case FPManager.ProductDataStates.None:
                ProcessPurchaseFailed(PurchaseErrorType.ProductsNotRetrieved);
                break;

            case FPManager.ProductDataStates.Started:
                ProcessPurchaseFailed(PurchaseErrorType.ProductsRetrieveInProgress);
                break;

            case FPManager.ProductDataStates.Complete:
                // A tier-0 offer or one priced "Free" skips the store entirely and succeeds with
                // "Free" as its transaction id. For example, PriceTier 0 never reaches IAPManager.
                if (storePurchase.PriceTier == 0 || storePurchase.Price == "Free")
                {
                    ProcessPurchaseSuccessfull("Free", storePurchase);
                }
                else
                {
                    // GetBundleId throws for an obsolete edition. The store answers later through
                    // PurchaseSuccessfullCallback or ProcessPurchaseFailedCallback.
                    string bundleId = storePurchase.GetBundleId();
                    iapManager.PurchaseProduct(bundleId, PurchaseSuccessfullCallback, ProcessPurchaseFailedCallback);
                }
                break;

            default:
                Debug.LogError("Unknown state: " + productState);
                break;
        }
    }

    public bool IsIABSupported()
    {
        return iapManager.IsIABSupported();
    }

    /// <summary>
    /// Maps the bundle id the store reports back to a local offer. An empty id gives
    /// StoreNullBundleId, and an id that matches no offer gives UnknownBundleId; both end as
    /// failures.
    /// </summary>
    private void PurchaseSuccessfullCallback(string transactionId, string bundleId)
    {
        Debug.Log(string.Format("FPPurchaseManager::PurchaseSuccessfullCallback() transactionId={0}, bundleId={1}", transactionId, bundleId));

        if (!string.IsNullOrEmpty(bundleId))
        {
            FPStorePurchase storePurchase = GetStorePurchase(bundleId);

            if (storePurchase != null)
            {
                this.ProcessPurchaseSuccessfull(transactionId, storePurchase);
            }
            else
            {
                this.ProcessPurchaseFailed(PurchaseErrorType.UnknownBundleId);
            }
        }
        else
        {
            this.ProcessPurchaseFailed(PurchaseErrorType.StoreNullBundleId);
        }
    }

    private void ProcessPurchaseFailedCallback(string error)
    {
        this.ProcessPurchaseFailed(error);
    }

    /// <summary>
    /// Logs the internal reason, then hands off to the string overload so the popup, flag reset and
    /// delegate call live in one place.
    /// </summary>
    private void ProcessPurchaseFailed(PurchaseErrorType errorType)
    {
        Debug.LogError(string.Format("FPPurchaseManager::ProcessPurchaseFailed() type={0}", errorType));

        this.ProcessPurchaseFailed(GetErrorMessage(errorType));
    }

    /// <summary>
    /// Last failure step: shows the message, allows a new purchase and calls the completion
    /// delegate with false. The delegate must have been set, as PurchaseProduct does first.
    /// </summary>
    private void ProcessPurchaseFailed(string error)
    {
        Debug.LogError(string.Format("FPPurchaseManager::ProcessPurchaseFailed() error={0}", error));

        MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.PurchaseFailed, error);

        this.isPurchasing = false;

        purchaseCompleteDelegate(false);
    }

    /// <summary>
    /// Two reasons map to localized text and the two bundle-id reasons to fixed English strings;
    /// any other value throws ArgumentException.
    /// </summary>
    private static string GetErrorMessage(PurchaseErrorType errorType)
    {
        if (errorType == PurchaseErrorType.ProductsNotRetrieved)
        {
            return LocalizationUtils.PurchaseErrorNoProductData;
        }
        else if (errorType == PurchaseErrorType.ProductsRetrieveInProgress)
        {
            return LocalizationUtils.PurchaseErrorAppStoreConnection;
        }
        else if (errorType == PurchaseErrorType.StoreNullBundleId)
        {
            return "Internal error: bundle id is not defined. Try again later.";
        }
        else if (errorType == PurchaseErrorType.UnknownBundleId)
        {
            return "Internal error: bundle not found. Try again later.";
        }
        
        throw new ArgumentException(string.Format("ErrorType {0} is not handled.", errorType));
    }
    
    /// <summary>
    /// Order matters here. The local subscription is updated first, so the VIP step and the Parse
    /// upload read the new one. isPurchasing is cleared and the delegate called only at the end,
    /// while the started coroutines may still be running.
    /// </summary>
    private void ProcessPurchaseSuccessfull(string transactionId, FPStorePurchase storePurchase)
    {
        Debug.Log("FPPurchaseManager::ProcessPurchaseSuccessfull()");

        // New-style purchases
        Instance.CreateLocalSubscription(new FPUserSubscription(storePurchase.Purchase.Product));

        // Update VIPExpiryDate (website subscriptions)
        FPUser user = FPUserManager.Instance.CurrentUser;
        // Only for a VIP whose website expiry is now or past. The Parse user's VIPExpiryDate
        // becomes the current subscription's expiry, and user data is saved in the background with
        // its result ignored.
        if (user.IsVIP && DateTime.Compare(user.VIPExpiryDate, DateTime.Now) <= 0)
        {
            ParseUser.CurrentUser["VIPExpiryDate"] = user.Subscription.GetExpiryDate(false);
            StartCoroutine(FPUserManager.Instance.SaveUserData(result => {}));
        }

        // transactionId is the store's id, or "Free" for an offer that skipped the store.
        FPUserPurchase fpUserPurchase = new FPUserPurchase(storePurchase, transactionId);

        // Not awaited; if the save fails, the purchase is queued for
        // SendUnsentUserPurchasesAndSubscriptions.
        StartCoroutine(SendUserPurchaseAndSubscriptionToParse(fpUserPurchase, result => { }));

        // Only Ski applications fire edition events; other types log an error, and the purchase
        // still completes.
        switch (CurrentApplicationInfo.GetApplicationType()) {
        case ApplicationType.Ski:
            this.FireSkiPurchaseEvents(storePurchase.Purchase.Product.Edition.Name);
            break;

        default:
            Debug.LogError("NOT IMPLEMENTED for: " + CurrentApplicationInfo.GetApplicationType());
            break;
        }

        //////////////////////
        // Analytics Stuff  //
        //////////////////////

        this.LogPurchase(storePurchase);

        decimal priceAmount;
        if (!decimal.TryParse(storePurchase.Price, NumberStyles.Number, CultureInfo.InvariantCulture, out priceAmount))
        {
            priceAmount = 0;
        }

        string bundleId;
        if (!storePurchase.TryGetBundleId(out bundleId))
        {
            bundleId = string.Empty;
        }

        ////////////////
        // Send email //
        ////////////////
        IDictionary<string, object> dic = new Dictionary<string, object>();
        // The cloud function receives the user's first name, last name and email;
        // OnUserSubscriptionEventEmail only logs the outcome.
        FPUser fp = FPUserManager.Instance.CurrentUser;
        dic.Add("firstname", fp.FirstName);
        dic.Add("lastname", fp.LastName);
        dic.Add("email", fp.Email);
        StartCoroutine(SendEventEmail("SendEventEmailForUserSubscription", dic, OnUserSubscriptionEventEmail));


        this.isPurchasing = false;

        purchaseCompleteDelegate(true);
    }

    /// <summary>
    /// Builds a UserPurchase row and a UserSubscription row and saves both in one SaveAllAsync
    /// call. User, StorePurchase, Product and Store are given as objects carrying only an ObjectId.
    /// result receives the save outcome, and a failed save adds the purchase to the offline queue
    /// and writes it to disk.
    /// </summary>
    private IEnumerator SendUserPurchaseAndSubscriptionToParse(FPUserPurchase fpUserPurchase, Action<bool> result)
    {
        List<ParseObject> parseObjects = new List<ParseObject>();

        // UserPurchase
        ParseObject userPurchase = new ParseObject("UserPurchase");
        // A new ParseUser holding only the purchase's user id stands for the existing user row.
        ParseUser user = new ParseUser();
        user.ObjectId = fpUserPurchase.UserId;
        userPurchase["User"] = user;

        ParseObject parseStorePurchase = new ParseObject("StorePurchase");
        parseStorePurchase.ObjectId = fpUserPurchase.StorePurchase.Id;

        userPurchase["StorePurchase"] = parseStorePurchase;

        userPurchase["TimeStamp"] = fpUserPurchase.DatePurchase;
        userPurchase["UTCTimeStamp"] = fpUserPurchase.UTCDatePurchase;
        userPurchase["PricePaid"] = fpUserPurchase.StorePurchase.Price;
        userPurchase["TransactionId"] = fpUserPurchase.TransactionId;
        userPurchase["CurrencyCode"] = fpUserPurchase.StorePurchase.CurrencyCode;
        parseObjects.Add(userPurchase);

        // UserSubscription
        ParseObject userSubscription = new ParseObject("UserSubscription");
        FPUserSubscription userSubscriptionLocal = FPUserManager.Instance.CurrentUser.Subscription;
        // With a local subscription, its id is reused so the save updates that row; without one, a
        // new row is created.
        if (userSubscriptionLocal != null)
        {
            userSubscription.ObjectId = userSubscriptionLocal.Id;
        }
        userSubscription["User"] = user;

        ParseObject product = new ParseObject("Product");
        product.ObjectId = fpUserPurchase.StorePurchase.Purchase.Product.Id;
        userSubscription["Product"] = product;

        userSubscription["SubscriptionStatus"] = true;

		bool? isVIP;
		ParseUser.CurrentUser.TryGetValue<bool?>("IsVIP", out isVIP);

		DateTime vipExpiryDate;
		ParseUser.CurrentUser.TryGetValue<DateTime>("VIPExpiryDate", out vipExpiryDate);

		// VIP users take the expiry from the Parse user's VIPExpiryDate; everyone else takes it
		// from the local subscription.
		if(isVIP == true)
		{ // SpecialOffer has to be 'VIP Subscription' aka Website Subscription
			userSubscription["ExpiryDate"] = vipExpiryDate;
		}
		else
		{ 
            userSubscription["ExpiryDate"] = userSubscriptionLocal.GetExpiryDate(false);
		}

        // Platform and store are read at send time rather than kept with the purchase, so a queued
        // retry uses the values current when it runs.
        userSubscription["Platform"] = fpManager.GetPlatform();

        ParseObject store = new ParseObject("Store");
        store.ObjectId = FPManager.Instance.GetStore().Id;

        userSubscription["Store"] = store;

        parseObjects.Add(userSubscription);


        if (parseObjects.Count > 0)
        {
            CoroutineResult<bool> saveResult = new CoroutineResult<bool>();

            // saveResult.val is read only after this coroutine has finished.
            yield return StartCoroutine(ParseUtils.ExecuteTask(
                () => ParseObject.SaveAllAsync(parseObjects),
                "FPPurchaseManager.SendFPUserPurchaseAndSubscriptionsToParse",
                saveResult));

            // A failed save is queued unless an entry with the same user and store purchase id is
            // already there. During a retry the purchase is already in the list, so it is not
            // added twice.
            if (!saveResult.val && !DoesUserPurchaseExist(fpUserPurchase))
            {
                fpUserPurchaseList.Add(fpUserPurchase);
                SaveUserPurchase();
            }

            result(saveResult.val);
        }
        else
        {
            result(true);
        }

        Debug.Log("FINISHED sending user purchase and subscription");
    }

    /// <summary>
    /// Matches on user id and store purchase id only; transaction ids are ignored. For example,
    /// user U buying offer S twice finds the first entry.
    /// </summary>
    bool DoesUserPurchaseExist(FPUserPurchase userPurchase)
    {
        bool found = false;

        if (fpUserPurchaseList.Count > 0)
        {
            foreach (FPUserPurchase storedUserPurchase in fpUserPurchaseList)
            {
                if ((storedUserPurchase.UserId == userPurchase.UserId) &&
                    (userPurchase.StorePurchase.Id == storedUserPurchase.StorePurchase.Id))
                {
                    found = true;
                    break;
                }
            }
        }
        return found;
    }

    //////////////
    // Purchase //
    //////////////

    /// <summary>
    /// FPPurchaseManager.Purchase('Monthly') -> FPStorePurchase (Monthly)
    /// </summary>
    /// <param name="purchaseType"></param>
    /// <returns></returns>
    public FPStorePurchase GetStorePurchase(PurchaseType purchaseType)
    {
        FPStorePurchase storePurchase = null;
        string purchaseTypeId = this.GetPurchaseTypeId(purchaseType);
        // Linear search returning the first offer whose purchase type id matches, or null after an
        // error log. Every offer's Purchase.PurchaseType must be set.
        foreach (FPStorePurchase tempPurchase in this.fpManager.GetStorePurchasesList())
        {
            if (tempPurchase.Purchase.PurchaseType.Id == purchaseTypeId)
            {
                storePurchase = tempPurchase;
                break;
            }
        }
        if (storePurchase == null)
        {
            Debug.LogError("Cannot find StorePurchase for PurchaseType: " + purchaseType.ToString());
        }
        return storePurchase;
    }


    /// <summary>
    /// For orders that we receive from store, we try to find corresponding local FPStorePurchase
    /// </summary>
    /// <param name="bundleId"></param>
    /// <returns></returns>
    private FPStorePurchase GetStorePurchase(string bundleId)
    {
        // An empty id is only logged and the search still runs. Offers with obsolete editions
        // yield no id and are skipped.
        if (string.IsNullOrEmpty(bundleId))
        {
            Debug.LogError("You're trying to find StorePurchase by using empty bundleId");
        }

        foreach (FPStorePurchase tempPurchase in this.fpManager.GetStorePurchasesList())
        {
            string current;
            if (tempPurchase.TryGetBundleId(out current) && current == bundleId)
            {
                return tempPurchase;
            }
        }

        return null;
    }

    /// <summary>
    /// Lists the id of each offer whose edition is not obsolete, in list order; a lookup that gives
    /// null or empty still adds that value.
    /// </summary>
    public List<string> GetStorePurchasesBundleIdsList()
    {
        List<string> arrayList = new List<string>();

        foreach (FPStorePurchase storePurchase in this.fpManager.GetStorePurchasesList())
        {
            string bundleId;
            if (storePurchase.TryGetBundleId(out bundleId))
            {
                arrayList.Add(bundleId);
            }
        }

        return arrayList;
    }

    /// <summary>
    /// Upserts by Id into the list from fpManager: the first offer with the same Id is replaced in
    /// place, otherwise the new one is appended.
    /// </summary>
    public void CreateOrUpdateStorePurchase(FPStorePurchase storePurchase)
    {
        List<FPStorePurchase> storePurchasesList = fpManager.GetStorePurchasesList();

        bool storePurchaseFound = false;

        for (int i = 0; i < storePurchasesList.Count; i++)
        {
            if (storePurchasesList[i].Id == storePurchase.Id)
            {
                storePurchasesList[i] = storePurchase;
                storePurchaseFound = true;
                break;
            }
        }

        if (!storePurchaseFound)
        {
            storePurchasesList.Add(storePurchase);
        }
    }

    /// <summary>
    /// Calls a Parse cloud function and yields one frame at a time until the task completes. It
    /// then reports through the callback, passing back the original parameters, with false for a
    /// faulted or cancelled task.
    /// </summary>
    public IEnumerator SendEventEmail(string parseEventName, IDictionary<string, object> eventParams, SendEventEmailDelegate functionToCall)
    {
        var task = ParseCloud.CallFunctionAsync<string>(parseEventName, eventParams);


        while (!task.IsCompleted)
            yield return null;

        task.ContinueWith(t => {
            if (t.IsFaulted || t.IsCanceled) {
                foreach (var e in t.Exception.InnerExceptions) 
                {
                    ParseException error = (ParseException)e;
                    Debug.Log("Error message " + error.Message);
                    Debug.Log("Error code: " + error.Code);
                    Debug.Log("SendEventEmail failed");
                }
                functionToCall(false, eventParams);
            }
            else
            {
                Debug.Log("SendEventEmail Cloud Function succesfully executed");
                functionToCall(true, eventParams);
            }
        });
    }

    private void OnUserSubscriptionEventEmail(bool success, IDictionary<string, object> eventParams)
    {
        Debug.Log(string.Format("Subscription Event Email {0} for {1}", success ? "succeeded" : "failed", eventParams["email"]));
    }

    /// <summary>
    /// Retries queued purchases one after another and drops only those whose save succeeded.
    /// Removal waits until the loop ends, because a List can't change during foreach. Failures stay
    /// queued and the list is saved back; for example, with three queued and the second failing,
    /// one remains.
    /// </summary>
    public IEnumerator SendUnsentUserPurchasesAndSubscriptions()
    {
        // Replaces any in-memory queue with the file's contents before retrying.
        LoadUserPurchase();

        List<FPUserPurchase> removeFromList = new List<FPUserPurchase>();
        foreach (FPUserPurchase purchase in fpUserPurchaseList)
        {
            bool successful = false;
            yield return StartCoroutine(SendUserPurchaseAndSubscriptionToParse(purchase, value => successful = value));
            if (successful)
            {
                removeFromList.Add(purchase);
            }
        }
        foreach (FPUserPurchase purchase in removeFromList)
        {
            fpUserPurchaseList.Remove(purchase);
        }

        SaveUserPurchase();
    }

    /// <summary>
    /// Monthly maps to the holiday id and YearlyNew to the yearly id. Holiday and Yearly have no
    /// case of their own and get the Piste id through the default.
    /// </summary>
    public string GetPurchaseTypeId(FPPurchaseManager.PurchaseType type)
    {
        string result;
        switch (type)
        {
            case FPPurchaseManager.PurchaseType.Free:
                result = freePurchaseTypeId;
                break;
            case FPPurchaseManager.PurchaseType.Piste:
                result = pistePurchaseTypeId;
                break;
            case FPPurchaseManager.PurchaseType.Upgrade:
                result = upgradePurchaseTypeId;
                break;
            case FPPurchaseManager.PurchaseType.Freeride:
                result = freeRidePurchaseTypeId;
                break;
            case FPPurchaseManager.PurchaseType.Hike:
                result = hikePurchaseTypeId;
                break;
            case FPPurchaseManager.PurchaseType.Monthly:
                result = holidayPurchaseTypeId;
                break;
            case FPPurchaseManager.PurchaseType.YearlyNew:
                result = yearlyPurchaseTypeId;
                break;
            default:
                result = pistePurchaseTypeId;
                break;
        }
        return result;
    }

    /// <summary>
    /// Writes the queue as binary to the subscriptions path; a null list, as before any load, is
    /// skipped.
    /// </summary>
    void SaveUserPurchase()
    {
        if (fpUserPurchaseList == null)
        {
            Debug.Log("NotSaving user purchases as its null, this is not a bad thing");
            return;
        }

        AssetManager.SaveAsBinary(fpUserPurchaseList, AssetManager.Instance.GetFPUserSubscriptionsPath());
    }

    void LoadUserPurchase()
    {
        Debug.Log("Loading User Purchases");
        // A null result becomes an empty list, so the queue is never null after loading.
        fpUserPurchaseList = AssetManager.LoadBinarySerializedAsset<List<FPUserPurchase>>(AssetManager.Instance.GetFPUserSubscriptionsPath(), LogLevel.Info);

        if (fpUserPurchaseList == null)
        {
            fpUserPurchaseList = new List<FPUserPurchase>();
        }
    }

    //////////////
    // Analytics Stuff //
    //////////////
    private void LogPurchase(FPStorePurchase purchase)
    {
        // Price goes into the event as its string, while PaidInTotal gets it converted to float.
        // The edition name is appended to SubscriptionsList and also set as CurrentSubscription.
        mixpanel.Value eventProperties = new mixpanel.Value();
        eventProperties["Price"] = purchase.Price;
        eventProperties["PriceCurrency"] = purchase.CurrencyCode;
        MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PurchaseComplete", eventProperties);

        MonoBehaviourSingleton<AnalyticsController>.Instance.People_Increment("PaidInTotal", float.Parse(purchase.Price));
        MonoBehaviourSingleton<AnalyticsController>.Instance.People_Union("PaidInTotalCurrencies", purchase.CurrencyCode);

        MonoBehaviourSingleton<AnalyticsController>.Instance.People_Append("SubscriptionsList", purchase.Purchase.Product.Edition.Name);
        MonoBehaviourSingleton<AnalyticsController>.Instance.People_Set("CurrentSubscription", purchase.Purchase.Product.Edition.Name);
    }

    /// <summary>
    /// Keyed on the edition name: Monthly and YearlyNew each log their own area event and call the
    /// matching AdjustController method, and any other name logs a warning.
    /// </summary>
    private void FireSkiPurchaseEvents(string purchaseType)
    {
        switch (purchaseType)
        {
            case "Monthly":
                MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PurchaseMonthlySubscription_1.6");
                AdjustController.Instance.Ski_PurchaseMonthly();
                break;

            case "YearlyNew":
                MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("PurchaseYearlySubscription_1.6");
                AdjustController.Instance.Ski_PurchaseYearly();
                break;

            default:
                Debug.LogWarning("Unexpected purchase type: " + purchaseType);
                break;
        }
    }

    /// <summary>
    /// Keeps whichever subscription expires last. The new one replaces the current one when there
    /// is none or its ExpiryDate is later, and FPManager then saves; an equal date keeps the
    /// existing one. An edition outside the new model is logged as an error but still compared.
    /// </summary>
    public void CreateLocalSubscription(FPUserSubscription newSubscription)
    {
        if (!newSubscription.IsNewSubscriptionModelEdition())
        {
            Debug.LogError("Unexpected edition type: " + newSubscription.GetEdition());
        }

        FPUser user = FPUserManager.Instance.CurrentUser;
        
        // First subscription or latest expires
        if ((user.Subscription == null) ||
            (newSubscription.ExpiryDate > user.Subscription.ExpiryDate))
        {
            Debug.Log("Saving new subscription, type: " + newSubscription.GetEdition());

            user.Subscription = newSubscription;

            FPManager.Instance.Save();
        }
    }

    /// <summary>
    /// Receives true from ProcessPurchaseSuccessfull and false from ProcessPurchaseFailed.
    /// </summary>
    public delegate void PurchaseCompleteDelegate(bool isSuccessful);

    public delegate void SendEventEmailDelegate(bool isSuccessful, IDictionary<string, object> eventParams);
}
