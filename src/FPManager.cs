using AssemblyCSharp;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class FPManager : MonoBehaviour
{    
    #region Variables
    protected static FPManager _instance = null;

    // Delegate
    public delegate void FPObjectsReadyDelegate(bool isSuccessful);
    public delegate void PostCommentDelegate(bool isSuccessful, string message);
    public delegate void GetCommentsDelegate(List<FPComment> comments, bool isSuccessful, string message);
    public delegate void CountCommentsDelegate(int num, bool isSuccessful , string message);
    public delegate void SendEventEmailDelegate(bool isSuccessful, IDictionary<string, object> eventParams);
    public delegate void SendFriendRequestDelegate(bool isSuccessful, string message);
    public delegate void RecievedFriendsListDelegate(bool isSuccessful, string message);
    public delegate void AcceptFriendRequestDelegate(bool isSuccessful, string message);
    public delegate void RecievedFriendRequestsListDelegate(bool isSuccessful, string message);
    public delegate void SentFriendRequestsListDelegate(bool isSuccessful, string message);
    public delegate void RejectFriendRequestDelegate(bool isSuccessful, string message);
    public delegate void RemoveFriendDelegate(bool isSuccessful, string message);
    public delegate void SearchForFriendListDelegate(List<FPUser> friendsList, bool isSuccessful, string message);


    [HideInInspector]
    public FPCacheObject cacheObject;

    #region Data Managers
    private FPUserManager fpUserManager;
    private FPUpdateManager fpUpdateManager;
    private IAPManager iapManager;
    private FPPurchaseManager fpPurchaseManager;
    #endregion
    
    #region Sales Receipt Variables
    public enum ProductDataStates { None, Started, Complete };
    private ProductDataStates productDataState = ProductDataStates.None;
    #endregion

    #region Map Downloading Variables
    private DataDownloader dataDownloader;
    #endregion


    //Check List Variables
    private bool freeRideChecklistHasBeenSeen = false;
    #endregion

    #region Properties

    public static FPManager Instance {
        get {
            if (_instance == null)
            {
                _instance = (FPManager)FindObjectOfType(typeof(FPManager));
                if (_instance == null)
                {
                    Debug.Log("Warning: there should always be an instance of FPManager in the scene.");
                }
            }
            return _instance;
        }
    }

    private bool useXml {
        get { return false; }
    }

    public ProductDataStates ProductDataState
    {
        get { return productDataState; }
    }
    

    public FPArea CurrentArea
    {
        get { return UIMainController.instance.chosenArea; }
    }

    public string GetCurrencySymbol {
        get { return cacheObject.currencySymbol; }
    }

    public FPIEditionManager IEdition
    {
        get;
        set;
    }
    #endregion

    #region Methods
    public List<FPStorePurchase> GetStorePurchasesList()
    {
        return cacheObject.StorePurchasesList;
    }

    void Awake()
    {
        fpUserManager = FPUserManager.Instance;
        fpUpdateManager = GetComponent<FPUpdateManager>();
        iapManager = GetComponent<IAPManager>();
        fpPurchaseManager = FPPurchaseManager.Instance;
    }

    public IEnumerator LoadFPObjects(CoroutineResult<bool> success)
    {
        Debug.Log("FPManager::LoadFPObjects()...");

        yield return StartCoroutine(fpUserManager.FetchUserData());

        yield return StartCoroutine(fpUpdateManager.StartParseUpdatesCheck(success));

        MonoBehaviourSingleton<ModelDataManager>.Instance.SetAreaList(cacheObject.AreaList, true);
        if (CurrentApplicationInfo.GetGO().usesPurchases)
        {
            FinishedGettingUserSubscriptions(success.val);
        }

        Save();
    }

    void FinishedGettingUserSubscriptions(bool isSuccessful)
    {
        StartCoroutine(fpPurchaseManager.SendUnsentUserPurchasesAndSubscriptions());

        if (fpUserManager.CurrentUser.IsVIP && fpUserManager.CurrentUser.VIPExpiryDate > DateTime.Now) {
            foreach (FPStorePurchase sp in GetStorePurchasesList()) {
                sp.Price = "Free";
                sp.FormattedPrice = "Free";
			}

            Debug.Log("FPManager::FinishedGettingUserSubscriptions() user is VIP");
        }
        else {
            if (GetStorePurchasesList().Count > 0)
            {
                productDataState = ProductDataStates.Started;
                Debug.Log("FPManager::FinishedGettingUserSubscriptions() productDataState = ProductDataStates.Started");

                StartCoroutine(iapManager.GetProductData(
                    fpPurchaseManager.GetStorePurchasesBundleIdsList(), 
                    new IAPManager.RecievedProductData(RecievedProductData)
                    ));
            }
        }     
    }

    public void RecievedProductData(List<Prime31.IAPProduct> products)
    {
        if (products != null)
        {
            Debug.Log(string.Format("FPManager::RecievedProductData() received products cout = {0}", products.Count));

            bool savedCurrencySymbol = false;
            foreach (FPStorePurchase sp in GetStorePurchasesList())
            {
                foreach (Prime31.IAPProduct product in products)
                {
                    string bundleId;
                    if (sp.TryGetBundleId(out bundleId) && 
                        bundleId == product.productId)
                    {
                        sp.Price = product.price;
                        sp.FormattedPrice = product.formattedPrice;
                        sp.CurrencySymbol = product.currencySymbol;
                        sp.CurrencyCode = product.currencyCode;
                        if (!savedCurrencySymbol)
                        {
                            cacheObject.currencySymbol = sp.CurrencySymbol;
                            savedCurrencySymbol = true;
                        }
                    }
                }
            }
        }
        else {            
            Debug.LogWarning("FPManager.RecievedProductData() products list is null.");
        }

        productDataState = ProductDataStates.Complete;
        Debug.Log("FPManager::RecievedProductData() productDataState = ProductDataStates.Complete");       
    }

    public string GetPlatform()
    {
        #if UNITY_IPHONE && !UNITY_EDITOR
        return "iOS";
        #else
        return "Android";
        #endif
    }

    public void AddStorePurchases(List<FPStorePurchase> storePurchases)
    {
        foreach (FPStorePurchase sp in storePurchases) {
            fpPurchaseManager.CreateOrUpdateStorePurchase(sp);
        }
    }

    public FPArea GetAreaById(string areaId)
    {
        return cacheObject.GetAreaById(areaId);
    }

    public FPStore GetStore()
    {
        FPStore store = new FPStore();
        store.Id = "jE4hyGaUPH";
        store.Name = "google";

        return store;
    }

    public void ShouldShowFreeRideCheckList()
    {
			Debug.Log("SHOULD SHOW FREE RIDE CHECK LIST!!!!!!!!!!");

			//Return if current area is null
			if (UIMainController.instance.chosenArea == null){
				return;
			}

			//Return if freeRideChecklistHasBeenSeen is already true since this function is called every time the main map is shown
			if (freeRideChecklistHasBeenSeen)
			{
				return;
			}
        
			//Set x days
			DateTime currentDate = DateTime.Now.Date; 
      

			//Show check list if x days have passed
			if (cacheObject.FreeRideCheckListDate.Date < currentDate.Date.AddDays(-1))
			{
				cacheObject.FreeRideCheckListDate = currentDate.Date; //set date to current
				Save();

				freeRideChecklistHasBeenSeen = true;
				MenuControllerFreerideChecklist.instance.Show();
			}
    }

    public static List<FPArea> SearchList(List<FPArea> list, string text) 
    {
        int length = text.Length;
        List<FPArea> returnList = new List<FPArea>();
        foreach (FPArea area in list)
        {
            string areaName = area.Name;
            if (length <= areaName.Length && areaName.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1)
            {
                returnList.Add(area);
            }
            else if (area.DisplayName != area.Name && length <= area.DisplayName.Length && area.DisplayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1)
            {
                returnList.Add(area);
            }
            else 
            {                
                areaName = area.Country;
                if (length <= area.Country.Length && area.Country.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    returnList.Add(area);
                }    
            }
            
        }
        return returnList;
    }

    public List<FPArea> GetDownloadedAreas(bool filterSeason)
    {
        return GetAreas(area => area.DownloadStarted() && FilterAreaSeason(area, filterSeason));
    }

    public List<FPArea> GetNonDownloadedAreas(bool filterSeason)
    {
        List<FPArea>list = GetAreas (area => !area.IsComingSoonArea && !area.DownloadStarted() && FilterAreaSeason(area, filterSeason));
        return list;
    }

    public List<FPArea> GetComingSoonAreas(bool filterSeason)
    {
        return GetAreas (area => area.IsComingSoonArea && FilterAreaSeason(area, filterSeason));
    }

    public List<FPArea> GetStreamedAreas(bool filterSeason)
    {
        return GetAreas (area => area.DownloadStarted() && area.IsStreaming() && FilterAreaSeason(area, filterSeason));
    }

    public List<FPArea> GetDownloadedFullAreas(bool filterSeason)
    {
        return GetAreas (area => area.DownloadStarted() && !area.IsStreaming() && FilterAreaSeason(area, filterSeason));
    }

    List<FPArea> GetAreas(Func<FPArea, bool> predicate) {
        List<FPArea> tempList = cacheObject.AreaList
                                            .Where(predicate)
                                            .ToList();



        return tempList.OrderBy(n => n.DisplayName).ToList();
    }

    private bool FilterAreaSeason(FPArea area, bool useFilter)
    {
        MapSeason currentSeason = CurrentApplicationInfo.DynamicInfo.CurrentSeason;
        return !useFilter || (useFilter && area.Season == currentSeason);
    }

    private FPArea GetAreaByCode(string code)
    {
        FPArea area = null;
        foreach (FPArea a in cacheObject.AreaList)
        {
            if (a.Code == code)
            {
                area = a;
                break;
            }
        }
        return area;
    }

    //##########################################################
    //FRIENDS FUNCTIONS    
    public List<FPUser> GetFriendsList()
    {
        return cacheObject.Friends;
    }

    public List<FPUser> GetRecievedFriendRequestsList()
    {
        return cacheObject.ReceivedFriendRequests;
    }
    public List<FPUser> GetSentFriendRequestsList()
    {
        return cacheObject.SentFriendRequests;
    }

    public void SendFriendRequest(FPUser friend, SendFriendRequestDelegate functionToCall)
    {
        StartCoroutine(SendFriendRequestFromParse(friend, functionToCall));
    }

    public void GetFriends(RecievedFriendsListDelegate functionToCall)
    {
        StartCoroutine(GetFriendsFromParse(functionToCall));
    }

    public void AcceptFriendRequest(string friendsId, AcceptFriendRequestDelegate functionToCall)
    {
        StartCoroutine(AcceptFriendRequestFromParse(friendsId, functionToCall));
    }

    public void GetReceivedFriendRequests(RecievedFriendRequestsListDelegate functionToCall)
    {
        StartCoroutine(GetFriendRequestsFromParse(functionToCall));
    }

    public void GetSentFriendRequests(SentFriendRequestsListDelegate functionToCall)
    {
        StartCoroutine(GetSentFriendRequestsFromParse(functionToCall));
    }

    public void RejectFriendRequest(string rejectId, RejectFriendRequestDelegate functionToCall)
    {
        StartCoroutine(RejectFriendRequestFromParse(rejectId, functionToCall));
    }

    public void RemoveFriend(string friendToRemoveId, RemoveFriendDelegate functionToCall)
    {
        StartCoroutine(RemoveFriendFromParse(friendToRemoveId, functionToCall));
    }

    public void SearchForUser(string emailOrUserName, SearchForFriendListDelegate functionToCall)
    {
        StartCoroutine(SearchForFriendFromParse(emailOrUserName, functionToCall));
    }

    IEnumerator GetFriendsFromParse(RecievedFriendsListDelegate functionToCall) {
        var friendsRelation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("friends").Query;
        var success = new CoroutineResult<bool>();
        var results = new List<Parse.ParseUser>();

        yield return StartCoroutine(ParseUtils.ExecuteQuery(this, friendsRelation, "FPManager.GetFriendsFromParse", success, results));

        if (!success.val)
        {
            functionToCall(false, "Error getting friends, please try again later");
            yield break;
        }
            
        cacheObject.Friends.Clear();
        foreach (Parse.ParseUser user in results)
        {
            FPUser fpUser = new FPUser(user);
            cacheObject.Friends.Add(fpUser);
            Debug.Log("FOUND FREIND: " + user.Username);
        }
        Save();
        functionToCall(true, string.Empty);
    }

    IEnumerator SendFriendRequestFromParse(FPUser friendToAdd, SendFriendRequestDelegate functionToCall)
    {
        bool friendRequestExists = false;
        foreach (FPUser sentFriendRequest in cacheObject.SentFriendRequests)
        {
            if (sentFriendRequest.Email == friendToAdd.Email)
            {
                friendRequestExists = true;
                break;
            }
        }

        if (friendRequestExists)
        {
            functionToCall(true, "You have already sent this request");
            yield break;
        }

        cacheObject.SentFriendRequests.Add(friendToAdd);

        CoroutineResult<Parse.ParseUser> requestedUser = new CoroutineResult<Parse.ParseUser>();

        yield return StartCoroutine(GetUserByIdFromParse(friendToAdd.Id, requestedUser));
        if (requestedUser.val == null)
        {
            Debug.LogError("user doesnt exist: " + friendToAdd.Id);
            functionToCall(false, "User Doesn't Exist");
            yield break;
        }

        Parse.ParseRelation<Parse.ParseUser> relation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("sentInvites");

        relation.Add(requestedUser.val);

        IDictionary<string,object> dictToSend = new Dictionary<string,object>();
        dictToSend.Add("userToInvite", requestedUser.val.Email);

        var success = new CoroutineResult<bool>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => Parse.ParseCloud.CallFunctionAsync<string>("SendFriendInvite", dictToSend), "FPManager.SendFriendRequestFromParse", success));
        if (!success.val)
        {
            cacheObject.SentFriendRequests.Remove(friendToAdd);
            functionToCall(false, "Error getting your friend at this time");
            yield break;
        }

        yield return this.StartCoroutine(fpUserManager.SaveUserData((value) =>{}));
        Save();        
        functionToCall(true, "Success sent request to " + friendToAdd.Id);      
    }
    

    IEnumerator GetUserByIdFromParse(string id, CoroutineResult<Parse.ParseUser> result)
    {
        var success = new CoroutineResult<bool>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => Parse.ParseUser.Query.GetAsync(id), "FPManager.GetUserByIdFromParse", success, result));
        if (success.val) {
            Debug.Log("FRIEND: " + result.val.Username);    
        } else {
            Debug.Log("FRIEND: NOT FOUND");    
        }
    }

    IEnumerator AcceptFriendRequestFromParse(string userId, AcceptFriendRequestDelegate functionToCall)
    {
        cacheObject.AcceptFriendRequestFromList(userId);        
        CoroutineResult<Parse.ParseUser> requestedUser = new CoroutineResult<Parse.ParseUser>();

        yield return StartCoroutine(GetUserByIdFromParse(userId, requestedUser));

        Parse.ParseRelation<Parse.ParseUser> friendsRelation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("recievedInvites");           
        if (requestedUser.val == null)
        {
            cacheObject.RemoveFriendsFromList(userId);
            functionToCall(false, "User Doesn't Exist");
            yield break;
        }
        friendsRelation.Remove(requestedUser.val);

        IDictionary<string,object> dictToSend = new Dictionary<string,object>();
        dictToSend.Add("acceptedFromUser",requestedUser.val.Email);

        Debug.Log("Running cloud");

        var success = new CoroutineResult<bool>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => Parse.ParseCloud.CallFunctionAsync<string>("AcceptFriendRequest", dictToSend), "FPManager.AcceptFriendRequestFromParse", success));
        if (!success.val)
        {
            cacheObject.RemoveFriendsFromList(userId);  
            functionToCall(false, "Failed Accepting Request");
            yield break;
        }

        yield return StartCoroutine(AddFriendFromParse(requestedUser.val, functionToCall));         
    }

    IEnumerator RejectFriendRequestFromParse(string userId, RejectFriendRequestDelegate functionToCall)
    {
        FPUser userToReject = cacheObject.GetUserFromList(cacheObject.ReceivedFriendRequests, userId);

        cacheObject.RejectFriendRequestFromList(userId);        
        CoroutineResult<Parse.ParseUser> requestedUser = new CoroutineResult<Parse.ParseUser>();

        yield return StartCoroutine(GetUserByIdFromParse(userId, requestedUser));

        Parse.ParseRelation<Parse.ParseUser> friendsRelation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("recievedInvites");
        if (requestedUser.val == null)
        {
            cacheObject.ReceivedFriendRequests.Add(userToReject);
            functionToCall(false, "User Doesn't Exist");
            yield break;
        }
        friendsRelation.Remove(requestedUser.val);

        bool isSuccessful = true;
        yield return this.StartCoroutine(fpUserManager.SaveUserData(
            (value) => isSuccessful = value
        ));

        if (!isSuccessful) {
            functionToCall(false, "Failed saving user data");
            yield break;
        }

        IDictionary<string,object> dictToSend = new Dictionary<string,object>();
        dictToSend.Add("rejectedFromUser",requestedUser.val.Email);

        Debug.Log("Running cloud");

        var success = new CoroutineResult<bool>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => Parse.ParseCloud.CallFunctionAsync<string>("RejectFriendRequest", dictToSend), "FPManager.RejectFriendRequestFromParse", success));
        if (!success.val)
        {
            cacheObject.ReceivedFriendRequests.Add(userToReject);
            functionToCall(false, "Failed Rejecting Request");
            yield break;
        }

        Save();
        functionToCall(true, "Successfully Rejected Someone");   
    }

    IEnumerator RemoveFriendFromParse(string userId, RemoveFriendDelegate functionToCall)
    {
        FPUser friendToRemove = cacheObject.GetUserFromList(cacheObject.Friends, userId);

        cacheObject.RemoveFriendsFromList(userId);        
        CoroutineResult<Parse.ParseUser> requestedUser = new CoroutineResult<Parse.ParseUser>();

        yield return StartCoroutine(GetUserByIdFromParse(userId, requestedUser));

        Parse.ParseRelation<Parse.ParseUser> friendsRelation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("friends");
        if (requestedUser.val == null)
        {
            cacheObject.Friends.Add(friendToRemove);
            functionToCall(false, "User Doesn't Exist");
            yield break;
        }
        friendsRelation.Remove(requestedUser.val);

        bool isSuccessful = true;
        yield return this.StartCoroutine(fpUserManager.SaveUserData(
            (value) => isSuccessful = value
        ));

        if (!isSuccessful) {
            functionToCall(false, "Failed saving user data");
            yield break;
        }

        IDictionary<string,object> dictToSend = new Dictionary<string,object>();
        dictToSend.Add("RemovedFromUser",requestedUser.val.Email);

        Debug.Log("Running cloud");

        var success = new CoroutineResult<bool>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => Parse.ParseCloud.CallFunctionAsync<string>("RemoveFriend", dictToSend), "FPManager.RemoveFriendFromParse", success));
        if (!success.val)
        {
            cacheObject.Friends.Add(friendToRemove);
            functionToCall(false, "Failed Removing Friend");
            yield break;
        }

        Save();
        functionToCall(true, "Successfully Removed a friend");   
    }

    IEnumerator AddFriendFromParse(Parse.ParseUser userToAdd, AcceptFriendRequestDelegate functionToCall)
    {
        Parse.ParseRelation<Parse.ParseUser> relation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("friends");
        relation.Add(userToAdd);
        bool isSuccessful = true;
        yield return this.StartCoroutine(fpUserManager.SaveUserData(
            (value) => isSuccessful = value
        ));

        if (isSuccessful) {
            Save();
            functionToCall(true, "Success Accepting Request");
            yield break;
        }

        functionToCall(false, "Failed Accepting Request");
        yield break;
    }

    //WILL BE USED TO GET ANOTHER USER TO CHECK STATUS WITH NO INTERNET
    IEnumerator GetFriendByObjIdFromParse(string id, Action<Parse.ParseUser> result)
    {
        Parse.ParseQuery<Parse.ParseUser> query = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("friends").Query
                                                  .WhereEqualTo("ObjectId", id);

        var success = new CoroutineResult<bool>();

        var queryResult = new CoroutineResult<Parse.ParseUser>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => query.FirstAsync(), "FPManager.GetFriendByObjIdFromParse", success, queryResult));
        result(queryResult.val);
    }

    IEnumerator GetFriendRequestsFromParse(RecievedFriendRequestsListDelegate functionToCall)
    {
        Debug.Log("GetFriendRequests");
        var friendsRelation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("recievedInvites").Query.FindAsync();

        while (!friendsRelation.IsCompleted)
        {
            yield return null;
        }
        if (friendsRelation.IsFaulted || friendsRelation.IsCanceled)
        {

            foreach (Exception e in friendsRelation.Exception.InnerExceptions)
            {
                Parse.ParseException parseException = e as Parse.ParseException;
                Debug.Log("Error message " + e.Message);
                if (parseException != null)
                    Debug.Log("Error code: " + parseException.Code);
            }
            functionToCall(false, "Error getting friend requests, please try again later");
           
        }
        else
        {
            cacheObject.ReceivedFriendRequests.Clear();

            foreach (Parse.ParseUser user in friendsRelation.Result)
            {
                FPUser fpUser = new FPUser(user);
                cacheObject.ReceivedFriendRequests.Add(fpUser);
                Debug.Log("FOUND FREIND REQUEST: " + user.Username);
            }
            Save();
            functionToCall(true, string.Empty);

        }
    }

    IEnumerator GetSentFriendRequestsFromParse(SentFriendRequestsListDelegate functionToCall)
    {
        Debug.Log("GetSentFriendRequests");
        var friendsRelation = Parse.ParseUser.CurrentUser.GetRelation<Parse.ParseUser>("sentInvites").Query.FindAsync();

        while (!friendsRelation.IsCompleted)
        {
            yield return null;
        }
        if (friendsRelation.IsFaulted || friendsRelation.IsCanceled)
        {

            foreach (Exception e in friendsRelation.Exception.InnerExceptions)
            {
                Parse.ParseException parseException = e as Parse.ParseException;
                Debug.Log("Error message " + e.Message);
                if (parseException != null)
                    Debug.Log("Error code: " + parseException.Code);
            }
            functionToCall(false, "Error getting sent friend requests, please try again later");
        }
        else
        {
            cacheObject.SentFriendRequests.Clear();

            foreach (Parse.ParseUser user in friendsRelation.Result)
            {
                FPUser fpUser = new FPUser(user);
                cacheObject.SentFriendRequests.Add(fpUser);
                Debug.Log("FOUND FREIND SENT REQUEST: " + user.Username);
            }
            Save();
            functionToCall(true, string.Empty);
        }      
    }

    IEnumerator SearchForFriendFromParse(string emailOrUserName, SearchForFriendListDelegate functionToCall)
    {
        Debug.Log("SearchForFriend");

        if (fpUserManager.CurrentUser.Email == emailOrUserName || fpUserManager.CurrentUser.DisplayName.ToLower() == emailOrUserName)
        {
            yield break;
        }

        // User query object
        List<FPUser> searchList = new List<FPUser>();

        string parameterToSearch = string.Empty;
        if (emailOrUserName.Contains("@"))
        {
            parameterToSearch = "email";
            emailOrUserName = emailOrUserName.ToLower();
            Debug.Log("SEARCHING FOR EMAIL: " + emailOrUserName);
        }
        else
        {
            parameterToSearch = "SearchName";
        }

        var searchQuery = Parse.ParseUser.Query.WhereEqualTo(parameterToSearch, emailOrUserName).FindAsync();
        while (!searchQuery.IsCompleted)
        {
            yield return null;
        }

        if (searchQuery.IsFaulted || searchQuery.IsCanceled)
        {
            foreach (Exception e in searchQuery.Exception.InnerExceptions)
            {
                Parse.ParseException parseException = e as Parse.ParseException;
                Debug.Log("Error message " + e.Message);
                if (parseException != null)
                    Debug.Log("Error code: " + parseException.Code);
            }
            functionToCall(searchList, false, "Error searching for a friend, please try again later");

        }
        else
        {
            Debug.Log("SEARCH SUCCESSFUL");
            IEnumerable<Parse.ParseUser> users = searchQuery.Result;

            foreach (Parse.ParseUser user in users)
            {
                //Make sure person isnt already in your fr list
                FPUser fpUser = new FPUser(user);


                bool isAlreadyFriend = false;
                for (int i = 0; i < cacheObject.Friends.Count; i++) {
                    if (cacheObject.Friends[i].Email == fpUser.Email || Parse.ParseUser.CurrentUser.Email == fpUser.Email) {
                        isAlreadyFriend = true;
                        break;
                    }
                }

                if (!isAlreadyFriend) {
                    searchList.Add(fpUser);
                }
                Debug.Log("FOUND FREIND SENT REQUEST: " + user.Username);
            }

            functionToCall(searchList, true, string.Empty);

        }

        yield break;
        
    }

    #region Comments
    public IEnumerator GetComments(string objectId, CoroutineResult<bool> success, List<FPComment> comments) {
        List<Parse.ParseObject> commentsParse = new List<Parse.ParseObject>();

        var task = Parse.ParseObject.GetQuery("Comment")
                .WhereEqualTo("ObjectId", objectId);

        yield return StartCoroutine(ParseUtils.ExecuteQuery(this, task, "GetComments", success, commentsParse));

        if (success.val) {
            comments.AddRange(commentsParse.ConvertAll(c => new FPComment(c)));
        }
    }

    public IEnumerator CountComments(string objectId, CoroutineResult<bool> success, CoroutineResult<int> count) {
        var query = Parse.ParseObject.GetQuery("Comment")
                    .WhereEqualTo("ObjectId", objectId);

        yield return StartCoroutine(ParseUtils.ExecuteTask(() => query.CountAsync(), "FPManager.CountCommentsFromParse", success, count));
    }

    public IEnumerator PostComment(FPComment comment, CoroutineResult<bool> success)
    {
        
        Parse.ParseObject commentObject = new Parse.ParseObject("Comment");

        commentObject["User"] = Parse.ParseUser.CurrentUser;
        commentObject["DisplayName"] = fpUserManager.GetUserDisplayName();
        commentObject["Comment"] = comment.Comment;
        commentObject["ObjectType"] = comment.ObjectType.ToString();
        commentObject["ObjectId"] = comment.ObjectId;

        yield return StartCoroutine(ParseUtils.ExecuteTask(() => commentObject.SaveAsync(), "FPManager.PostComment", success));
    }

    #endregion
        
    #region User Tracks
    public void SendUserTrackToParse(string trackName, string gpx, long trackId)
    {
        Debug.Log("Sending user track to Parse. " + trackName + ", " + Time.time);
        StartCoroutine(SendUserTrackToParseCo(trackName, gpx, CurrentArea, trackId));
    }

    public void DeleteUserTrackFromParse(string parseObjectId, long trackId) {

        Debug.Log("Delete User Track From Parse " + parseObjectId);
        StartCoroutine(DeleteUserTrackFromParseCo(parseObjectId, trackId));
    }

    IEnumerator DeleteUserTrackFromParseCo(string parseObjectId, long trackId) {
        var success = new CoroutineResult<bool>();
        Parse.ParseObject parseObj = new Parse.ParseObject("UserTrack");
        parseObj.ObjectId = parseObjectId;
        parseObj["Deleted"] = true;
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => parseObj.SaveAsync(), "FPManager.DeleteUserTrackFromParse", success));

        if (!success.val) {
            Debug.LogError("Can't delete user track from parse");
            yield break;
        }

        DateTime updatedAt = parseObj.UpdatedAt.Value;
        Terrascope.Instance.TrackManager.UpdateTrackParseObjectId(trackId, parseObj.ObjectId, updatedAt.Ticks);

    }

    public IEnumerator SendUserTrackToParseCo(string trackName, string gpx, FPArea area, long trackId)
    {
        var success = new CoroutineResult<bool>();
        string filename = PathTools.SanitizeFileNameRegex(trackName) + ".gpx";
        Parse.ParseFile file = new Parse.ParseFile(filename, new MemoryStream(Encoding.UTF8.GetBytes(gpx)));        
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => file.SaveAsync(), "FPManager.SyncUserTrackToParse:SendingFile", success));

        if (!success.val) {
            Debug.LogError("Cannot save file to Parse: " + filename);
            yield break;
        }

        Parse.ParseObject trackObject = new Parse.ParseObject("UserTrack");
        trackObject["User"] = Parse.ParseUser.CurrentUser;
        trackObject["GPXFile"] = file;
        trackObject["Name"] = trackName;
        trackObject["VideoURL"] = string.Empty;
        //to support the Testing Mode
        trackObject["TestMode"] = Terrascope.Instance.TestMode;

        Parse.ParseObject parseArea = new Parse.ParseObject("Area");
        parseArea.ObjectId = area.Id;

        trackObject["Area"] = parseArea;

        Parse.ParseObject[] parseObj = new Parse.ParseObject[] { trackObject };
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => Parse.ParseObject.SaveAllAsync(parseObj), "FPManager.SyncUserTrackToParse", success));
        if (success.val)
        {
            DateTime updatedAt = trackObject.UpdatedAt.Value;
            Terrascope.Instance.TrackManager.UpdateTrackParseObjectId(trackId, trackObject.ObjectId, updatedAt.Ticks);
        }
        else
        {
            Debug.LogError("Failed to sync user track for area: " + area.Name);
        }
    }

    public IEnumerator UpdateUserTrackOnParseCo(TrackData trackData)
    {

        var success = new CoroutineResult<bool>();
        Parse.ParseObject parseObj = new Parse.ParseObject("UserTrack");
        parseObj.ObjectId = trackData.ParseObjectId;
        parseObj["Deleted"] = trackData.Deleted;
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => parseObj.SaveAsync(), "FPManager.DeleteUserTrackFromParse", success));

        if (!success.val) {
            Debug.LogError("Can't delete user track from parse");
            yield break;
        }

        DateTime updatedAt = parseObj.UpdatedAt.Value;
        Terrascope.Instance.TrackManager.UpdateTrackParseObjectId(trackData.Id, parseObj.ObjectId, updatedAt.Ticks);
    }
    #endregion User Tracks

    #region Cache
    public void DeleteFPCache(bool deleteFPSettings)
    {
        if (useXml) {
            cacheObject = AssetManager.LoadXmlSerializedAsset<FPCacheObject>(AssetManager.Instance.GetFPCacheObjectPath(useXml), LogLevel.Warning);
        }
        else {
            cacheObject = AssetManager.LoadBinarySerializedAsset<FPCacheObject>(AssetManager.Instance.GetFPCacheObjectPath(useXml), LogLevel.Warning);
        }

        if (cacheObject == null)
        {
            cacheObject = new FPCacheObject();
            cacheObject.LoadAreaList();
        }

        if (cacheObject.AreaList == null)
        {
            Debug.LogWarning("FPManager: saving empty list to AreaList.bytes");
        }
        else
        {
            Debug.Log("Saving AreaList.bytes before deleting cache. Count: " + cacheObject.AreaList.Count);
        }
        AssetManager.SaveAsBinary(cacheObject.AreaList, AssetManager.Instance.GetFPAreaListPath());

        string cachePath = AssetManager.Instance.GetFPCacheObjectPath(useXml);
        string editionsPath = AssetManager.Instance.GetFPEditionsPath();
        string userSubsPath = AssetManager.Instance.GetFPUserSubscriptionsPath();

        if (File.Exists(cachePath))
        {
            File.Delete(cachePath);
        }
        if (File.Exists(editionsPath)) {
            File.Delete(editionsPath);
        }
        if (File.Exists(userSubsPath)) {
            File.Delete(userSubsPath);
        }

        if (deleteFPSettings && File.Exists(AssetManager.Instance.GetFPSettingsPath())) {
            File.Delete(AssetManager.Instance.GetFPSettingsPath());
        }

    }

    public bool LoadCache()
    {
        UIMainController.instance.chosenArea = null;
        Debug.Log("Loading Cache");
        if (useXml) {
            cacheObject = AssetManager.LoadXmlSerializedAsset<FPCacheObject>(AssetManager.Instance.GetFPCacheObjectPath(useXml), LogLevel.Warning);
        }
        else {
            cacheObject = AssetManager.LoadBinarySerializedAsset<FPCacheObject>(AssetManager.Instance.GetFPCacheObjectPath(useXml), LogLevel.Warning);
        }

        if (cacheObject == null) {
            Debug.LogWarning("CACHE IS NULL");            
            cacheObject = new FPCacheObject();
            cacheObject.LoadAreaList();

            return false;
        }

        cacheObject.LoadAreaList();
        if (cacheObject.currentUser != null && !fpUserManager.IsLoginUserCached())
        {
            Debug.LogWarning("User is different - reseting cache");
                
            cacheObject = new FPCacheObject();
            cacheObject.LoadAreaList();

            return false;
        }
            

        MonoBehaviourSingleton<ModelDataManager>.Instance.SetAreaList(cacheObject.AreaList, false);
        List<FPUserSubscription> userSubscription = new List<FPUserSubscription>();
        foreach (FPArea area in cacheObject.AreaList) {
            if (area.Subscription != null) {
                userSubscription.Add(area.Subscription);
            }
        }
        fpUserManager.MigrateOldSubscriptions(userSubscription);

        if (IEdition.HasEditions() && cacheObject.AreaList.Count > 0)
        {
            return true;
        }
        else
        {
            Debug.LogWarning("Data is not available (" + IEdition.HasEditions() + " " + cacheObject.AreaList.Count + ") - reseting cache");
            return false;
        }       
            
    }
        
    public void Save()
    {
        if (useXml) {
            AssetManager.SaveAsXml<FPCacheObject>(cacheObject, AssetManager.Instance.GetFPCacheObjectPath(useXml));
        }
        else {
            AssetManager.SaveAsBinary(cacheObject, AssetManager.Instance.GetFPCacheObjectPath(useXml));
        }
        AssetManager.SaveAsBinary(cacheObject.AreaList, AssetManager.Instance.GetFPAreaListPath());
    }
    #endregion
    #endregion

    #region Web
    public void SetAreaFilter(CountryArea area) { 
        fpUpdateManager.SetAreaFilter(area);
    }
    #endregion
}
