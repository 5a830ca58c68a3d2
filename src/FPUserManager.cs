/*
 * Manages the signed-in user of a Unity app backed by Parse: email sign-up and login, Facebook
 * login or sign-up, logout, password reset, loading the user and its subscriptions, and recording
 * the device. The Parse session (ParseUser.CurrentUser) is the source of truth. An FPUser wrapper
 * is kept in FPManager's cache object and rebuilt whenever its Id no longer matches the session.
 * Most flows are coroutines that run Parse tasks through ParseUtils and report back through
 * CoroutineResult holders, which the caller passes in and reads after the coroutine ends. The
 * Facebook path runs LoginSignupWithFacebook, FacebookLoginAuthCallback, LoginOrSignupFacebook and
 * LoginInfoCallBack in turn, and ends by calling facebookLoginDelegate.
 */
#define DALVOLIX_DEV

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using AssemblyCSharp;
using Parse;

/// <summary>
/// A MonoBehaviour so it can run coroutines; every async flow here calls StartCoroutine on this
/// component, so it must be active in the scene for those flows to progress.
/// </summary>
public class FPUserManager : MonoBehaviour
{
    /// <summary>
    /// Years added to now when a paid legacy subscription is migrated to VIP; 500 years is well
    /// past the 350-year threshold of IsForLifeSubscription, so the resulting date counts as
    /// lifetime.
    /// </summary>
    private const int kForLifeSubscriptionYears = 500;

    private const int kLifetimeLength = 150; //Number of years. Represents life time

    /// <summary>
    /// Filled by the Instance getter after the first successful scene lookup.
    /// </summary>
    protected static FPUserManager _instance;

    /// <summary>
    /// The value is stored in FPManager's cache object rather than in this component, so it is
    /// shared with whatever else reads that cache; Logout clears it by assigning null.
    /// </summary>
    private AssemblyCSharp.FPUser currentUser
    {
        get { return FPManager.Instance.cacheObject.currentUser; }
        set { FPManager.Instance.cacheObject.currentUser = value; }
    }

    /// <summary>
    /// Looks the component up on first use. If none is in the scene it logs a warning and returns
    /// null, and it repeats the lookup on each later call until one is found.
    /// </summary>
    public static FPUserManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof (FPUserManager)) as FPUserManager;
                if (_instance == null)
                    Debug.LogWarning("There should always be an instance of FPUserManager in the scene.");
            }
            return _instance;
        }
    }

    /// <summary>
    /// success is true only after the whole Facebook chain finishes; when success is false, error
    /// separates a Facebook SDK error from a login that ended without one.
    /// </summary>
    public delegate void FacebookLoginDelegate(bool success, bool error);

    /// <summary>
    /// Set by LoginSignupWithFacebook and invoked from the Facebook callbacks; it stays null until
    /// then, so those callbacks rely on LoginSignupWithFacebook having run first.
    /// </summary>
    public FPUserManager.FacebookLoginDelegate facebookLoginDelegate;

    /// <summary>
    /// True only when a Parse session exists and the cached wrapper belongs to it, found by
    /// comparing the wrapper's Id with the session's ObjectId; this catches a cache left over from
    /// another account.
    /// </summary>
    public bool IsLoginUserCached()
    {
        return IsLoggedIn() && currentUser != null &&
               (currentUser.Id == ParseUser.CurrentUser.ObjectId);
    }

    /// <summary>
    /// Returns null without a session. Otherwise it rebuilds the cached wrapper from the Parse user
    /// when the wrapper is missing or belongs to someone else, then returns it.
    /// </summary>
    public FPUser CurrentUser
    {
        get
        {
            if (IsLoggedIn())
            {
                if (currentUser == null || IsLoginUserCached() == false)
                {
                    SetUserFromParse();
                }
                return currentUser;
            }
            else
            {
                return null;
            }
        }
    }

    

    /// <summary>
    /// Overwrites the cache with a fresh wrapper of the current Parse user; callers must make sure
    /// a session exists.
    /// </summary>
    private void SetUserFromParse()
    {
        currentUser = new FPUser(ParseUser.CurrentUser);
    }



    /// <summary>
    /// Runs once at scene start. For a restored session it refreshes the device record and pushes
    /// user info to analytics, and when a subscription exists whose expiry is in the future it sets
    /// a people property once.
    /// </summary>
    private void Start()
    {
        if (IsLoggedIn())
        {
            StartCoroutine(ParseDeviceVendorIdCreatorCheck());

            SetupUserForAnalytics();

            if (CurrentUser.Subscription != null)
            {
                if (CurrentUser.Subscription.ExpiryDate > DateTime.Now)
                {
                    AnalyticsController.Instance.People_SetOnce("SubscriptionEverExpired", true);
                }
            }
        }
    }

    /// <summary>
    /// Checks only that the Parse SDK holds a current user; no request is sent to the server.
    /// </summary>
    public bool IsLoggedIn()
    {
        return ParseUser.CurrentUser != null;
    }

    /// <summary>
    /// Creates a Parse account. success comes from the sign-up task, and errorMessage gets either a
    /// localized failure text or the success text. A failure reports the email-in-use message
    /// unless the exception matches a network error.
    /// </summary>
    public IEnumerator SignUpWithParse(string newUserName, string newPassword, string newEmail, string displayName, CoroutineResult<bool> success, CoroutineResult<String> errorMessage)
    {
        Debug.Log("SIGNING UP");

        ParseUser newUser = new ParseUser
        {
            Username = newUserName,
            Password = newPassword,
            Email = newEmail
        };

        string displayNameToSave = String.Empty;

        // A null or empty display name falls back to the email, so DisplayName and SearchName are
        // always filled; SearchName is lower-cased, for example SkiFan is stored as skifan.
        if (String.IsNullOrEmpty(displayName))
        {
            displayNameToSave = newEmail;
        }
        else
        {
            displayNameToSave = displayName;
        }

        newUser["DisplayName"] = displayNameToSave;
        newUser["SearchName"] = displayNameToSave.ToLower();

        // Marks the account as not Facebook-based. SetupUserForAnalytics casts this field to bool,
        // and each sign-in path in this class sets it before that call.
        newUser["loginWfb"] = false;


        //Sending first app user used when registering
        if (CurrentApplicationInfo.GetGO().usesDalvolixAccount)
        {
            // An AppType object that has only an ObjectId acts as a pointer to the existing row.
            // It is stored as FirstApp and added to the UsedApps relation that MarkAppAsUsed later
            // queries.
            ParseObject NewAppType = new ParseObject("AppType");
            NewAppType.ObjectId = CurrentApplicationInfo.GetParseSettings().AppTypeId;
            newUser["FirstApp"] = NewAppType;
            ParseRelation<ParseObject> usedApps = newUser.GetRelation<ParseObject>("UsedApps");
            usedApps.Add(NewAppType);
        }

        // Receives the AggregateException from the task so GetFPErrorMessage can inspect it.
        CoroutineResult<AggregateException> loginException = new CoroutineResult<AggregateException>();
        // A successful SignUpAsync leaves the new account as ParseUser.CurrentUser, which the
        // success branch below relies on.
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => newUser.SignUpAsync(), "FPUserManager.SignUpWithParse", success, loginException));

        if (!success.val)
        {
            errorMessage.val = GetFPErrorMessage(loginException.val, LocalizationUtils.ErrorMessageEmailInUse);
        }
        else
        {
            Debug.Log("Sign up SUCCESFUL!");

            // The save is started without waiting and its result is ignored, so errorMessage is
            // set before the save completes.
            StartCoroutine(SaveUserData((value) => { }));
            errorMessage.val = LocalizationUtils.MessageRegisterSuccess;

            // Links the existing analytics identity to the new Parse ObjectId before user info is
            // sent.
            AnalyticsController.Instance.MakeAlias(ParseUser.CurrentUser.ObjectId);

            SetupUserForAnalytics();

            AnalyticsController.Instance.LogEvent("Registered");

            var eventPars = new mixpanel.Value();
            eventPars["IsFacebook"] = false;
            AnalyticsController.Instance.LogEvent("RegistrationEnd", eventPars);

            // Stored in the sortable "s" format in UTC; People_SetOnce keeps the first value it
            // receives.
            AnalyticsController.Instance.People_SetOnce("CreatedAt", DateTime.UtcNow.ToString("s"));

            if (CurrentApplicationInfo.GetGO().usesAdjust)
            {
                // Only the Ski application type has an Adjust registration event; any other type
                // logs an error and sends nothing.
                switch (CurrentApplicationInfo.GetApplicationType())
                {
                    case ApplicationType.Ski:
                        AdjustController.Instance.Ski_Register();
                        break;

                    default:
                        Debug.LogError("NOT IMPLEMENTED for: " +
                                       CurrentApplicationInfo.GetApplicationType());
                        break;
                }
            }

            StartCoroutine(ParseDeviceVendorIdCreatorCheck());
        }
    }



    /// <summary>
    /// Creates or updates this device's Device row. It looks for a row with the same VendorID and
    /// reuses that row's ObjectId, so the save updates it instead of adding one. It then writes the
    /// current user and hardware details.
    /// </summary>
    private IEnumerator ParseDeviceVendorIdCreatorCheck()
    {
        string vendorId = GetVendorId();
        string objectId = string.Empty;

        // The query task is polled once per frame because a coroutine cannot await a Task
        // directly.
        var doesVendorIDExistTask = ParseObject.GetQuery("Device").WhereEqualTo("VendorID", vendorId).FirstAsync();
        while (!doesVendorIDExistTask.IsCompleted) yield return null;

        var readObjectIdTask = doesVendorIDExistTask.ContinueWith(t =>
        {
            // On a fault or cancellation objectId stays empty, and the save below then creates a
            // new row.
            if (t.IsFaulted || t.IsCanceled) return;

            ParseObject objFound = t.Result;
            if (objFound != null)
            {
                objectId = objFound.ObjectId;
            }
        });
        while (!readObjectIdTask.IsCompleted) yield return null;

        ParseObject deviceObject = new ParseObject("Device");

        if (!string.IsNullOrEmpty(objectId))
        {
            deviceObject.ObjectId = objectId;
        }

        deviceObject["VendorID"] = GetVendorId();
        deviceObject["User"] = ParseUser.CurrentUser;
        deviceObject["Platform"] = "Android";
        deviceObject["Model"] = SystemInfo.deviceModel;
        deviceObject["OS"] = SystemInfo.operatingSystem;
        deviceObject["MemorySize"] = SystemInfo.systemMemorySize;
        deviceObject["SupportsLocationServices"] = SystemInfo.supportsLocationService;
        deviceObject["BundleVersion"] = CurrentApplicationInfo.GetGO().applicationVersion3Part;

        // The save is started but not awaited, so the coroutine ends before it completes and its
        // outcome is not observed.
        deviceObject.SaveAsync();
    }

    /// <summary>
    /// Starts from the caller's default text and switches to the no-internet message when any inner
    /// exception message contains one of three network phrases. Other failures keep the default,
    /// and a null exception only logs a warning.
    /// </summary>
    private String GetFPErrorMessage(AggregateException ex, string defaultMessage)
    {
        String message = defaultMessage;

        if (ex != null)
        {
            foreach (var pe in ex.InnerExceptions)
            {
                if (pe.Message != null)
                {
                    if (pe.Message.Contains("Could not resolve host") ||
                        pe.Message.Contains("The Internet connection appears to be offline") ||
                        pe.Message.Contains("Invalid response from server"))
                    {
                        message = LocalizationUtils.ErrorMessageNoInternetLogin;
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("Looking for Parse exception, but it is null");
        }

        return message;
    }

    /// <summary>
    /// Logs in with username and password. On success it marks the account as non-Facebook, adds
    /// the app to UsedApps without saving, and then saves once, so both changes go out in a single
    /// save.
    /// </summary>
    public IEnumerator LoginWithParse(string userName, string password, CoroutineResult<bool> success, CoroutineResult<string> errorMessage)
    {
        Debug.Log("LOGGING IN !!!!!!!!!!!");

        CoroutineResult<AggregateException> loginException = new CoroutineResult<AggregateException>();
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => ParseUser.LogInAsync(userName, password), "FPUserManager.LoginWithParse", success, loginException));

        if (!success.val)
        {
            errorMessage.val = GetFPErrorMessage(loginException.val, LocalizationUtils.ErrorMessageLoginFailed);
        }
        else
        {
            Debug.Log("Login SUCCESFUL!");

            ParseUser.CurrentUser["loginWfb"] = false;

            if (CurrentApplicationInfo.GetGO().usesDalvolixAccount)
            {
                // Awaited so the relation change is in place before the save below; passing false
                // avoids a second save.
                yield return StartCoroutine(MarkAppAsUsed(false));
            }

            StartCoroutine(SaveUserData((value) => { }));

            errorMessage.val = LocalizationUtils.MessageLoginSuccess;

            SetupUserForAnalytics();

            AnalyticsController.Instance.LogEvent("SignedIn");

            StartCoroutine(ParseDeviceVendorIdCreatorCheck());
        }
    }

    /// <summary>
    /// Sends the user id, display name, email, VIP flag and login type to analytics; the free-trial
    /// flag is sent as false. The unchecked cast needs loginWfb to be present on the Parse user.
    /// </summary>
    private void SetupUserForAnalytics()
    {
        bool freeTrialActive = false;

        var loginWfb = ParseUser.CurrentUser == null ? false : (bool)ParseUser.CurrentUser["loginWfb"];

        AnalyticsController.Instance.SetUserInfo(CurrentUser.Id, GetUserDisplayName(), CurrentUser.Email ?? String.Empty, CurrentUser.IsVIP, freeTrialActive, loginWfb);
    }

    /// <summary>
    /// Logs out of Parse and Facebook, then clears the cached wrapper, FPManager's cache and all
    /// PlayerPrefs, and schedules logout in UserSettings. This local cleanup runs whatever the
    /// Parse task reports.
    /// </summary>
    public IEnumerator Logout(CoroutineResult<bool> success)
    {
        Debug.Log("Logging out");

        yield return StartCoroutine(ParseUtils.ExecuteTask(() => ParseUser.LogOutAsync(), "FPUserManager.Logout", success));

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Facebook.Unity.FB.LogOut();
        }

        currentUser = null;

        FPManager.Instance.DeleteFPCache(true);
        PlayerPrefs.DeleteAll();

        UserSettings.LogoutScheduled = true;
    }

    /// <summary>
    /// Adds this app's AppType to the current user's UsedApps relation when a query of that
    /// relation does not find it. A failed query counts as "not used", so the add still happens.
    /// The change stays local unless save is true.
    /// </summary>
    private IEnumerator MarkAppAsUsed(bool save)
    {
        string appTypeId = CurrentApplicationInfo.GetParseSettings().AppTypeId;

        List<ParseObject> usedAppsList = new List<ParseObject>();

        ParseQuery<ParseObject> query = ParseUser.CurrentUser.GetRelation<ParseObject>("UsedApps").Query.WhereEqualTo("ObjectId", appTypeId);

        CoroutineResult<bool> success = new CoroutineResult<bool>();

        yield return StartCoroutine(ParseUtils.ExecuteQuery(this, query, "FPUserManager.LoginWithParse.GetUsedApps", success, usedAppsList));

        var appWasUsed = false;

        if (success.val)
        {
            appWasUsed = usedAppsList.Count > 0;
        }

        if (!appWasUsed)
        {
            //This is the first time this user logs in this app
            ParseRelation<ParseObject> usedApps = ParseUser.CurrentUser.GetRelation<ParseObject>("UsedApps");
            ParseObject newApp = new ParseObject("AppType");
            newApp.ObjectId = appTypeId;
            usedApps.Add(newApp);
        }

        if (save)
        {
            yield return StartCoroutine(SaveUserData((value) => { }));
        }
    }

    /// <summary>
    /// Requests a password reset email; any failure, network errors included, is reported with the
    /// not-registered message.
    /// </summary>
    public IEnumerator ResetPassword(String toEmail, CoroutineResult<bool> success, CoroutineResult<String> errorMessage)
    {
        yield return StartCoroutine(ParseUtils.ExecuteTask(() => ParseUser.RequestPasswordResetAsync(toEmail), "FPUserManager.ResetPassword", success));

        errorMessage.val = success.val ? LocalizationUtils.MessageLoginPasswordResetSent : LocalizationUtils.ErrorMessageNotRegistered;
    }

    /// <summary>
    /// False when signed out, or when IsTestUser is missing or not a bool.
    /// </summary>
    public bool IsTestUser()
    {
        if (!IsLoggedIn())
        {
            return false;
        }

        bool isTestUser = false;

        return ParseUser.CurrentUser.TryGetValue<bool>("IsTestUser", out isTestUser) ? isTestUser : false;
    }

    /// <summary>
    /// Unlike IsTestUser there is no signed-in check here, so callers need a session.
    /// </summary>
    public bool HasHadFreeTrial()
    {
        bool hasHadFreeTrial = false;
        return ParseUser.CurrentUser.TryGetValue<bool>("HadFreeTrial", out hasHadFreeTrial) ? hasHadFreeTrial : false;
    }

    /// <summary>
    /// Reads DisplayName and falls back to the account email when DisplayName is empty or missing.
    /// </summary>
    public string GetUserDisplayName()
    {
        string displayName = "User";
        var tryValueResult = ParseUser.CurrentUser.TryGetValue<string>("DisplayName", out displayName);
        if (string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(ParseUser.CurrentUser.Email))
        {
            displayName = ParseUser.CurrentUser.Email;
        }

        return displayName;
    }

    /// <summary>
    /// Returns an empty string instead of null when the account has no email; a session is
    /// required.
    /// </summary>
    public string GetUserEmail()
    {
        if (!string.IsNullOrEmpty(ParseUser.CurrentUser.Email))
        {
            return ParseUser.CurrentUser.Email;
        }

        return string.Empty;
    }

    /// <summary>
    /// Starts the Facebook chain. It logs the registration start, starts timing RegistrationEnd,
    /// stores the delegate and opens the Facebook login; FacebookLoginAuthCallback continues from
    /// there. The indicator is hidden as soon as the login call returns, and LoginOrSignupFacebook
    /// shows it again.
    /// </summary>
    public void LoginSignupWithFacebook(FPUserManager.FacebookLoginDelegate functionToCall)
    {
        BlockerPanel.Instance.SetActivityIndicatorEnabled(true);
        var eventPars = new mixpanel.Value();
        eventPars["IsFacebook"] = true;
        AnalyticsController.Instance.LogEvent("RegistrationStart", eventPars);
        AnalyticsController.Instance.LogTimeEvent("RegistrationEnd");

        facebookLoginDelegate = functionToCall;
        if (Facebook.Unity.FB.IsLoggedIn) Debug.LogError("Oops! App is proceeding with Facebook login, even though FB.IsLoggedIn is set to true. Might come into trouble...");
        List<string> permissions = new List<string>() {"email, public_profile, user_friends"};
        Facebook.Unity.FB.LogInWithReadPermissions(permissions, FacebookLoginAuthCallback);
        BlockerPanel.Instance.SetActivityIndicatorEnabled(false);
    }

    /// <summary>
    /// Maps the Facebook result: a logged-in SDK continues to the Parse step, a non-empty error
    /// reports (false, true), and any other outcome reports (false, false).
    /// </summary>
    private void FacebookLoginAuthCallback(Facebook.Unity.ILoginResult result)
    {
        Debug.Log("Starting FacebookLoginAuthCallback()");

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Debug.Log("FB.Login successfull: " + (Facebook.Unity.AccessToken.CurrentAccessToken.UserId) + ", proceeding to login with Parse...");
            StartCoroutine(LoginOrSignupFacebook());
        }
        else if (String.IsNullOrEmpty(result.Error) == false)
        {
            facebookLoginDelegate(false, true);
        }
        else
        {
            facebookLoginDelegate(false, false);
            Debug.Log("FB login RawResult:: " + result.RawResult);
        }

        Debug.Log("Done FacebookLoginAuthCallback()");
    }

    /// <summary>
    /// Exchanges the Facebook user id and token for a Parse session, with an expiry one day ahead.
    /// On failure it logs, hides the indicator and stops without calling facebookLoginDelegate.
    /// </summary>
    private IEnumerator LoginOrSignupFacebook()
    {
        BlockerPanel.Instance.SetActivityIndicatorEnabled(true);
        Debug.Log("Entering LoginOrSignupFacebook");

        CoroutineResult<bool> success = new CoroutineResult<bool>();
        CoroutineResult<ParseUser> resultUser = new CoroutineResult<ParseUser>();
        // The task is already running once this line completes; the lambda passed to ExecuteTask
        // only hands it back.
        Task<ParseUser> logInTask =
            ParseFacebookUtils.LogInAsync(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, DateTime.Now.AddDays(1));

        yield return StartCoroutine(ParseUtils.ExecuteTask(() => logInTask, "FPUserManager.LoginOrSignupFacebook", success, resultUser));

        if (!success.val)
        {
            Debug.LogError("ParseFacebookUtils.LogInAsync() failed!");
            BlockerPanel.Instance.SetActivityIndicatorEnabled(false);
            yield break;
        }

        Debug.Log("Parse Facebook login login login successfull!");
        ParseUser.CurrentUser["loginWfb"] = true;

        DateTime? t_created = ParseUser.CurrentUser.CreatedAt;
        DateTime? t_updated = ParseUser.CurrentUser.UpdatedAt;

        bool hasTimes = t_created != null && t_updated != null;
        // A first-time user gets both timestamps from the same creation, so they compare equal and
        // the registration branch runs; if either timestamp is missing, the user is treated as
        // returning.
        bool userIsNew = hasTimes ? t_created.Equals(t_updated) : false;
        if (!hasTimes)
        {
            Debug.LogError("ParseUser.CreatedAt or ParseUser.UpdatedAt is null!!!");
        }

        Debug.Log("t_updated == null: " + (t_updated == null));
        Debug.Log("t_created == null: " + (t_created == null));

        Debug.Log("FB TEST: Created at: " + t_created + ", updated at: " + t_updated + ", equals? " + userIsNew);

        if (userIsNew)
        {
            Debug.Log("Facebook user was REGISTERED");

            AnalyticsController.Instance.MakeAlias(ParseUser.CurrentUser.ObjectId);

            if (CurrentApplicationInfo.GetGO().usesDalvolixAccount)
            {
                // Only FirstApp is set here; MarkAppAsUsed below adds the UsedApps entry, and its
                // save also stores FirstApp and loginWfb.
                ParseObject NewAppType = new ParseObject("AppType");
                NewAppType.ObjectId = CurrentApplicationInfo.GetParseSettings().AppTypeId;
                ParseUser.CurrentUser["FirstApp"] = NewAppType;
            }

            // Only the Ski type has a registration event; any other type logs an error.
            switch (CurrentApplicationInfo.GetApplicationType())
            {
                case ApplicationType.Ski:
                    AdjustController.Instance.Ski_Register();
                    break;

                default:
                    Debug.LogError("NOT IMPLEMENTED for: " + CurrentApplicationInfo.GetApplicationType());
                    break;
            }

            AnalyticsController.Instance.LogEvent("RegisteredWithFacebook");
            var eventPars = new mixpanel.Value();
            eventPars["IsFacebook"] = true;
            AnalyticsController.Instance.LogEvent("RegistrationEnd", eventPars);
            AnalyticsController.Instance.People_SetOnce("CreatedAt", DateTime.UtcNow.ToString("s"));
        }
        else
        {
            Debug.Log("Facebook user was LOGGED IN");
            AnalyticsController.Instance.LogEvent("SignedInWithFacebook");
        }

        Debug.Log("Logging in done. Starting MarkAppAsUsed()");

        if (CurrentApplicationInfo.GetGO().usesDalvolixAccount)
        {
            yield return StartCoroutine(MarkAppAsUsed(true));
        }

        Debug.Log("MarkAppAsUsed() done, retrieving email,name from FB");

        // Asks the Graph API for email and name. LoginInfoCallBack finishes the chain, so
        // facebookLoginDelegate is called only after this response arrives.
        Facebook.Unity.FB.API("me?fields=email,name", Facebook.Unity.HttpMethod.GET, LoginInfoCallBack);

        Debug.Log("Done retrieving info from FB");

        StartCoroutine(ParseDeviceVendorIdCreatorCheck());

        BlockerPanel.Instance.SetActivityIndicatorEnabled(false);
    }

    /// <summary>
    /// Copies the Facebook email into both Email and Username, and the name into FacebookName,
    /// DisplayName and a lower-cased SearchName; a missing field is logged and the old value kept.
    /// It then saves, refreshes analytics and reports success to the delegate even if neither field
    /// arrived.
    /// </summary>
    private void LoginInfoCallBack(Facebook.Unity.IGraphResult result)
    {
        Debug.Log("doing LoginInfoCallBack()");

        BlockerPanel.Instance.SetActivityIndicatorEnabled(true);

        if (result.ResultDictionary.ContainsKey("email"))
        {
            string email = result.ResultDictionary["email"].ToString();
            ParseUser.CurrentUser.Email = email;
            ParseUser.CurrentUser.Username = email;
        }
        else
        {
            Debug.LogError("Cannot get user information from Facebook (email / username): email is null");
        }

        if (result.ResultDictionary.ContainsKey("name"))
        {
            string name = result.ResultDictionary["name"].ToString();
            ParseUser.CurrentUser["FacebookName"] = name;
            ParseUser.CurrentUser["DisplayName"] = name;
            ParseUser.CurrentUser["SearchName"] = name.ToLower();
        }
        else
        {
            Debug.LogError("Cannot get user information from Facebook (Facebook/Display/Search names): name is null");
        }

        // Not awaited, so the delegate hears of success before the save finishes.
        StartCoroutine(SaveUserData((value) => { }));

        SetupUserForAnalytics();
        facebookLoginDelegate(true, false);
        BlockerPanel.Instance.SetActivityIndicatorEnabled(false);

        Debug.Log("Done LoginInfoCallBack()");
    }

    /// <summary>
    /// Returns Unity's deviceUniqueIdentifier, which serves as the key of the Device row.
    /// </summary>
    private string GetVendorId()
    {
        string vendorId = string.Empty;

        //Unique identifier should work on ios and android
        vendorId = SystemInfo.deviceUniqueIdentifier;

        return vendorId;
    }

    /// <summary>
    /// Reloads the Parse user from the server, rebuilds the cached wrapper and then loads
    /// subscriptions with the same success holder; the IsVIP read only feeds the log. If the fetch
    /// fails, nothing else runs.
    /// </summary>
    public IEnumerator FetchUserData()
    {
        CoroutineResult<bool> success = new CoroutineResult<bool>();

        yield return StartCoroutine(ParseUtils.ExecuteTask(() => ParseUser.CurrentUser.FetchAsync(), "FPUserManager.FetchUserData", success));

        if (success.val)
        {
            Debug.Log("Fetched User data!!");

            bool isVip = false;

            ParseUser.CurrentUser.TryGetValue<bool>("IsVIP", out isVip);
            Debug.Log("User is VIP: " + isVip);

            SetUserFromParse();

            yield return StartCoroutine(GetUserSubscriptionsFromParse(success));
        }
    }

    /// <summary>
    /// Loads every UserSubscription row whose User pointer matches the current user. Product and
    /// its Area and edition pointers are included, so FPProduct can read them without further
    /// queries. Rows without a Product are logged and skipped. New-model subscriptions become local
    /// subscriptions, and legacy ones go to MigrateOldSubscriptions.
    /// </summary>
    private IEnumerator GetUserSubscriptionsFromParse(CoroutineResult<bool> success)
    {
        // A query on the user table that WhereMatchesQuery uses to match the User pointer.
        var userQuery = ParseUser.Query.WhereEqualTo("objectId", ParseUser.CurrentUser.ObjectId);

        List<ParseObject> results = new List<ParseObject>();

        ParseQuery<ParseObject> task =
            ParseObject.GetQuery("UserSubscription").Include("Product").Include("Product.Area").Include("Product.EditionNew").Include("Product.Edition").WhereMatchesQuery("User", userQuery);

        yield return StartCoroutine(ParseUtils.ExecuteQuery(this, task, "FPUserManager.GetUserSubscriptionsFromParse", success, results));

        if (!success.val)
            yield break;

        List<FPUserSubscription> newSubscriptions = new List<FPUserSubscription>();
        List<FPUserSubscription> oldSubscriptions = new List<FPUserSubscription>();

        foreach (ParseObject auxUserSubscriptions in results)
        {
            FPUserSubscription auxNewUserSuscription = new FPUserSubscription();
            auxNewUserSuscription.Id = auxUserSubscriptions.ObjectId;
            auxNewUserSuscription.ExpiryDate = auxUserSubscriptions.Get<DateTime>("ExpiryDate");

            ParseObject parseProduct = null;

            if (!auxUserSubscriptions.TryGetValue<ParseObject>("Product", out parseProduct))
            {
                Debug.LogError(string.Format("FPManager.GetUserSubscriptionsFromParse: Product not found; UserSusbcriptionID={0}", auxUserSubscriptions.ObjectId));
            }
            else
            {
                auxNewUserSuscription.Product = new FPProduct(parseProduct);

                if (auxNewUserSuscription.IsNewSubscriptionModelEdition())
                {
                    newSubscriptions.Add(auxNewUserSuscription);
                }
                else
                {
                    oldSubscriptions.Add(auxNewUserSuscription);
                }
            }
        }

        Debug.Log(string.Format("NUMBER OF SUBSCRIPTIONS: new: {0} old: {1}", newSubscriptions.Count, oldSubscriptions.Count));

        foreach (FPUserSubscription sub in newSubscriptions)
        {
            FPPurchaseManager.Instance.CreateLocalSubscription(sub);
        }

        MigrateOldSubscriptions(oldSubscriptions);
    }

    /// <summary>
    /// An expiry more than 350 years ahead counts as lifetime; for example, the 500-year VIP date
    /// set by MigrateOldSubscriptions qualifies, while a one-year expiry does not.
    /// </summary>
    public static bool IsForLifeSubscription(DateTime expiryDate)
    {
        return expiryDate > DateTime.Now.AddYears(350);
    }

    /// <summary>
    /// Grants lifetime VIP when the user has no premium and owns a legacy subscription whose
    /// edition is not Free. Users with premium, with no paid legacy subscription, or already VIP
    /// are left unchanged. The VIP fields are set on both the wrapper and the Parse user, then
    /// saved without waiting.
    /// </summary>
    public void MigrateOldSubscriptions(List<FPUserSubscription> subscriptions)
    {
        FPUser user = CurrentUser;

        if (user.HasPremium)
        {
            return;
        }

        Debug.Log("Migrating user to new subscription model. Subscription count: " + subscriptions.Count);

        bool isPaid = false;

        foreach (FPUserSubscription sub in subscriptions)
        {
            // Skips new-model entries, so only legacy subscriptions count in whatever list is
            // passed in.
            if (!sub.IsNewSubscriptionModelEdition())
            {
                if (sub.GetEdition() != FPEdition.EditionType.Free)
                {
                    isPaid = true;
                    break;
                }
            }
        }

        Debug.Log("isPaid: " + isPaid + ", isVIP: " + user.IsVIP);

        if (isPaid && !user.IsVIP)
        {
            user.IsVIP = true;
            user.VIPExpiryDate = DateTime.Now.AddYears(kForLifeSubscriptionYears);

            ParseUser.CurrentUser["IsVIP"] = true;
            ParseUser.CurrentUser["VIPExpiryDate"] = user.VIPExpiryDate;

            StartCoroutine(SaveUserData((value) => { }));

            Debug.Log("Congrats! Now you are our valuable VIP customer for life!");
        }
    }

    /// <summary>
    /// Saves the current Parse user and passes the outcome to result once the save finishes;
    /// failures are logged, not thrown. Callers in this class pass an empty callback, and only
    /// MarkAppAsUsed waits for the save.
    /// </summary>
    public IEnumerator SaveUserData(Action<bool> result)
    {
        Debug.Log("SAVING USER DATA");
        CoroutineResult<bool> success = new CoroutineResult<bool>();

        yield return StartCoroutine(ParseUtils.ExecuteTask(() => ParseUser.CurrentUser.SaveAsync(), "FPUserManager.SaveUserData", success));

        if (!success.val)
        {
            Debug.LogError("FAILED SAVING USER DATA");
        }
        else
        {
            Debug.Log("Saved User data!!");
        }
        result(success.val);
    }
}
