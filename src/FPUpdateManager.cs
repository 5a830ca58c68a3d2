/*
 * Keeps the locally cached areas and default store purchases in step with Parse.
 * StartParseUpdatesCheck loads editions first, then reads the TableUpdate rows for server
 * timestamps, and reloads areas, and store purchases when the app uses them, only when the cache
 * is missing or older. Areas are queried for the activity id chosen by application type. They are
 * then filtered by an optional server-side Active expression, evaluated against app, version and
 * platform variables, and by the optional filter from SetAreaFilter. Awake must run before any
 * coroutine, since it captures the FPManager instance that every cache read and write goes
 * through.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Collections.Generic;
using System;
using System.Linq;
using AssemblyCSharp;

public class FPUpdateManager : MonoBehaviour {
	private List<FPEdition> EditionsList;

	//areas
	const String skiActivityId = "DvYaue9yTC";

	private FPManager fpManager;
	/// <summary>
	/// When set, areas whose Active expression evaluates false are skipped.
	/// </summary>
	public bool GetOnlyActiveAreas;

    /// <summary>
    /// Null means no filter, so every returned area is cached.
    /// </summary>
    CountryArea filterArea = null;

    /// <summary>
    /// Load only area files (from Parse) that match the area and it's parents/children
    /// </summary>
    /// <param name="area">Area.</param>
    public void SetAreaFilter(CountryArea area)
    {
        this.filterArea = area;
    }

	void Awake () {
		fpManager = FPManager.Instance;
	}

	/// <summary>
	/// Returns LastUpdated of the first row whose Name matches. With no match it returns
	/// default(DateTime), the minimum value, so no cached date is older and a reload happens only
	/// when the cache is missing.
	/// </summary>
	DateTime GetUpdateObjectLastUpdate (List<ParseObject> parseUpdateObjects, string name) {
		Debug.Log("CHECKING " + name);
		DateTime result = new DateTime();
		foreach (ParseObject pObject in parseUpdateObjects) {
			if (pObject.Get<string> ("Name") == name) {
				result = pObject.Get<DateTime>("LastUpdated");
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Make sure the database stored on the device is the same version as the one in Parse
	/// </summary>
	public IEnumerator StartParseUpdatesCheck (CoroutineResult<bool> success) {
		// Editions must be loaded first because store purchase parsing resolves editions through
		// fpManager.IEdition.
		yield return StartCoroutine(fpManager.IEdition.GetEditionObjects());
		ParseQuery<ParseObject> updateQuery = ParseObject.GetQuery("TableUpdate");
		List<ParseObject> parseUpdateObjects = new List<ParseObject> ();
		yield return StartCoroutine(ParseUtils.ExecuteQuery(this, updateQuery, "FPManager.UpdateCheck", success, parseUpdateObjects));
		// A failed query ends the check with success.val false for the caller.
		if (success.val == false) {
			yield break;
		}

		//get update dates
		DateTime lastUpdateAreas = GetUpdateObjectLastUpdate (parseUpdateObjects, "Area" );
		var lastUpdateStorePurchases = GetUpdateObjectLastUpdate(parseUpdateObjects, "StorePurchase");

		//areas
		fpManager.cacheObject.LoadAreaList();
		if (fpManager.cacheObject.AreaList == null || fpManager.cacheObject.AreasLastUpdated < lastUpdateAreas) {
			Debug.Log ("areas null or out of date, updating");
			if (fpManager.cacheObject.AreaList == null) fpManager.cacheObject.AreaList = new List<FPArea>();
			// The stored timestamp is the server's LastUpdated value, not the local download time.
			fpManager.cacheObject.AreasLastUpdated = lastUpdateAreas;
			yield return StartCoroutine(GetAreasFromParse(success));
		}

		var usesPurchases = CurrentApplicationInfo.GetGO ().usesPurchases;
		
		// A cached date earlier than the server date triggers a reload; the whole block is skipped
		// when the app does not use purchases.
		if (usesPurchases && (fpManager.GetStorePurchasesList () == null || fpManager.cacheObject.StorePurchasesLastUpdated < lastUpdateStorePurchases)) {
			Debug.Log ("storepurchases null or out of date, updating: " + fpManager.GetStorePurchasesList ());
			Debug.Log ("STORE PURCHASE DATE: " + fpManager.cacheObject.StorePurchasesLastUpdated + "\tLAST: " + lastUpdateStorePurchases);
			fpManager.cacheObject.StorePurchasesLastUpdated = lastUpdateStorePurchases;
			yield return StartCoroutine(GetDefaultStorePurchasesFromParse(success));
		}
	}

    private string GetActivityId()
    {
		// Every listed type maps to the same activity id, and any other type throws
		// ApplicationException, which also ends GetAreasFromParse.
		switch (CurrentApplicationInfo.GetApplicationType()) {
		case ApplicationType.AreaLoadTests:
		case ApplicationType.AreaRunTests:
		case ApplicationType.Ski:
			return skiActivityId;

		case ApplicationType.Jaldarel:
			return skiActivityId;

		case ApplicationType.PrisaZo:
			return skiActivityId;

		default:
			throw new ApplicationException("App Type (" + CurrentApplicationInfo.GetApplicationType () + ") not defined");
		}
    }

	public IEnumerator GetAreasFromParse (CoroutineResult<bool> success) {
		Debug.Log("GetAreasFromParse");

        // An unsaved ParseObject with only ObjectId set serves as the pointer value that
        // WhereEqualTo matches against the Activity field.
        ParseObject activity = new ParseObject("Activity");
        activity.ObjectId = this.GetActivityId();
		List<ParseObject> results = new List<ParseObject> ();
        ParseQuery<ParseObject> query = ParseObject.GetQuery("Area")
            .WhereEqualTo("Activity", activity);

		yield return StartCoroutine(ParseUtils.ExecuteQuery(this, query, "FPManager.GetAreasFromParse", success, results));

		if (success.val) {
			var co = CurrentApplicationInfo.GetGO ();
			// These variables are what an area's Active expression can refer to, for example
			// comparing Version or testing IsIOS.
			var evaluator = new ExpressionEvaluator ();
			evaluator.SetVariableVersion("Version", new Version(co.applicationVersion2Part));
			evaluator.SetVariableVersion("VersionFull", new Version(co.applicationVersion3Part));
			evaluator.SetVariableVersion("DataVersion", new Version(AssemblyCSharp.CoreAssembly.DataVersion2Part));
			evaluator.SetVariableString("App", CurrentApplicationInfo.GetApplicationType().ToString());
			evaluator.SetVariableString("Activity", this.GetActivityId());
			evaluator.SetVariableString("Platform", Application.platform.ToString());
			evaluator.SetVariableBool("IsIOS", Application.platform == RuntimePlatform.IPhonePlayer);
			evaluator.SetVariableBool("IsAndroid", Application.platform == RuntimePlatform.Android);
			evaluator.SetVariableBool("IsProduction", CurrentApplicationInfo.IsProduction());
			foreach (var item in results) {
				if (GetOnlyActiveAreas) {
					string activeExpr;
					// An area without an Active field is logged as an error but is still kept.
					if (item.TryGetValue<string>("Active", out activeExpr)) {
						var isActiveArea = evaluator.Evaluate(activeExpr);
						if (!isActiveArea) {
							continue;
						}
					} else {
						Debug.LogError ("Area in Parse should contain Active expression");
					}
				}
				var fpArea = new FPArea (item);

                // only process this area if there is no filter, or if the area is a match for the filter
                if (this.filterArea != null && !fpArea.IsMatch(this.filterArea)) {
                    continue;
                }

				// This loop only adds or updates cached areas; it never removes one that Parse no
				// longer returns.
				fpManager.cacheObject.CreateOrUpdateArea (fpArea);
			}		
		} else {
			Debug.LogError ("GetAreasFromParse is not sucessful.");
		}
	}

	private IEnumerator GetDefaultStorePurchasesFromParse (CoroutineResult<bool> success) {
		Debug.Log ("GetDefaultStorePurchasesFromParse");
		ParseObject storeObject = new ParseObject("Store");
		// The store pointer comes from GetStore, so the query matches only that store's default
		// purchases.
		storeObject.ObjectId = this.GetStore().Id;
		List<ParseObject> results = new List<ParseObject> ();
		// The Include calls load the referenced Purchase, Product, Type, Store and PriceTier
		// objects in the same query, so the nested Get calls below read fetched data.
		var query = ParseObject.GetQuery("StorePurchase")
			.Include("Purchase")
			.Include("Purchase.Product")
			.Include("Purchase.Type")
			.Include("Store")
			.Include("PriceTier")
			.WhereEqualTo("IsDefault", true)
			.WhereEqualTo("Store", storeObject);
		yield return StartCoroutine(ParseUtils.ExecuteQuery(this, query, "FPManager.GetDefaultStorePurchasesFromParse", success, results));
		if (success.val) {
			var storePurchases = new List <FPStorePurchase>();
			foreach (var purchase in results) {	// runs for every FPStorePurchase
				var productParse = purchase.Get<ParseObject>("Purchase").Get<ParseObject>("Product");
				var product = new FPProduct();
				product.Id = productParse.ObjectId;
				product.Description = productParse.Get<string>("Description");
				ParseObject tempParse;
				// EditionNew takes precedence over Edition, and when neither is present
				// product.Edition stays unset.
				if (productParse.TryGetValue("EditionNew", out tempParse)) {
					product.Edition = fpManager.IEdition.GetFPEdition(tempParse.ObjectId);
				} else if (productParse.TryGetValue("Edition", out tempParse)) {
					productParse.TryGetValue ("Edition", out tempParse);
					product.Edition 	= fpManager.IEdition.GetFPEdition(tempParse.ObjectId);
				}
				if (productParse.TryGetValue("Area", out tempParse)) {
					product.AreaId      = tempParse.ObjectId;
				}

				var purchaseType = new FPPurchaseType();
				purchaseType.Id = purchase.Get<ParseObject>("Purchase").Get<ParseObject>("Type").ObjectId;
				// StartType is optional and leaves startEdition unset when absent, while EndType
				// is read without a check.
				if (purchase.Get<ParseObject>("Purchase").Get<ParseObject>("Type").TryGetValue("StartType", out tempParse)) {
					purchaseType.startEdition = fpManager.IEdition.GetFPEdition(tempParse.ObjectId);
				}
				purchaseType.endEdition	= fpManager.IEdition.GetFPEdition(purchase.Get<ParseObject>("Purchase").Get<ParseObject>("Type").Get<ParseObject>("EndType").ObjectId);

				var purchaseObject = new FPPurchase();
				purchaseObject.Id = purchase.Get<ParseObject>("Purchase").ObjectId;
				purchaseObject.Product = product;
				purchaseObject.PurchaseType = purchaseType;

				var storePurchase = new FPStorePurchase();
				storePurchase.Id = purchase.ObjectId;
				storePurchase.Purchase = purchaseObject;
				// Only the integer Tier of the linked PriceTier is kept, and every default
				// purchase starts with a zero promo discount.
				storePurchase.PriceTier = purchase.Get<ParseObject>("PriceTier").Get<int>("Tier");
				storePurchase.PromoDiscount = 0;

				storePurchases.Add(storePurchase);
			}
			Debug.Log ("LENGTH OF STOREPRUCHASES: " + storePurchases.Count);
			// The full list is handed to the manager once, after every row has been converted.
			fpManager.AddStorePurchases(storePurchases);
		}
	}

    /// <summary>
    /// Gets the store. For now just return google.  We don't have a way to know which store the user is in.
    /// </summary>
    /// <returns>The store.</returns>
    public FPStore GetStore()
    {
        // Returns the same fixed id and name on every call, whatever the device or platform.
        var store = new FPStore();
        store.Id = "jE4hyGaUPH";
        store.Name = "google";
        return store;
    }
}
