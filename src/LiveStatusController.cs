/*
 * Polls a live-status web feed for the current area, parses lift, piste and resort-link statuses
 * from its JSON, and draws or removes billboard icons on lift and piste lines. Start builds the
 * endpoint and hands ShowLift, HideLift, ShowPiste and HidePiste to the lift and piste managers as
 * callbacks. StatusUpdate then loops for the component's lifetime: LoadStatus fetches and
 * classifies one response, and WaitForSomeSeconds sleeps for the sleepTimeout that LoadStatus just
 * set. Awake creates the dictionaries, status tables and renderer that everything else uses, so it
 * must have run first. dataUpdateDelegates fires once per finished retrieval, not once per
 * attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using LitJson;

public class LiveStatusController : MonoBehaviour
{
    #region Private constants

    /// <summary>
    /// retriesCount is incremented before this comparison. Failures one to five therefore back off
    /// 2, 4, 8, 16 and 32 seconds. The sixth failure (6 &gt; 5) ends the retrieval with the short
    /// interval.
    /// </summary>
    private const int kMaxRetriesCount = 5;
    /// <summary>
    /// sleepTimeout counts steps of this many seconds. It is reread before each step, so lowering
    /// it ends a wait that is already running.
    /// </summary>
    private const int kBaseSleepTimeout = 1;

    /// <summary>
    /// Intervals are in seconds. The normal one follows a successful fetch, and the short one
    /// follows a retrieval that used up its retries.
    /// </summary>
    private const int kNormalUpdateIntervalProduction = 120;
    private const int kNormalUpdateIntervalDevelopment = 30;

    private const int kShortUpdateIntervalProduction = 60;
    private const int kShortUpdateIntervalDevelopment = 10;

    private const string kAddressDevelopment = "https://api.dev.dalvolix.com/v2/maps/{0}/statuses";
    private const string kAddressProduction = "https://api.dalvolix.com/v2/maps/{0}/statuses";

    /// <summary>
    /// These are matched without regard to case against the ERROR-TYPE response header in
    /// LoadStatus.
    /// </summary>
    private const string kErrorTypeNoLiveStatus = "DALVOLIX::NoLiveStatus";
    private const string kErrorTypeInvalidArea = "DALVOLIX::InvalidArea";

    #endregion

    #region Public constants

    /// <summary>
    /// The outcome of the last finished retrieval, passed to dataUpdateDelegates. Success also
    /// covers a server reply that the area has no live status.
    /// </summary>
    public enum ServerRequestStatus : int
    {
        Success = 0,
        InvalidArea,
        ConnectionError,
        JsonError,
        JsonDataError,
        UnknownError
    };

    #endregion

    #region Private types

    /// <summary>
    /// Only server responses set this. Unavailable stops StatusUpdate from polling and makes the
    /// LiveStatusEnabled setter skip processing.
    /// </summary>
    private enum LiveStatusAvailability : int
    {
        Unknown = 0,
        Available,
        Unavailable
    };

    /// <summary>
    /// This is Retrieving from the start of LoadStatus until a retrieval finishes. While it is
    /// Retrieving, ForceRetrieveLiveStatus does nothing, so the retry backoff is not cut short.
    /// </summary>
    private enum RetrieveLiveStatusState : int
    {
        Idle = 0,
        Retrieving
    };

    public delegate void OnDataUpdated(ServerRequestStatus status_);

    #endregion

    /// <summary>
    /// The status feed's address, {0} standing for the area ("country-area"); the scene may point
    /// it elsewhere (the host and tests point it at a local server).
    /// </summary>
    public string addressDevelopment = kAddressDevelopment;
    public string addressProduction = kAddressProduction;

    /// <summary>
    /// The number of seconds StatusUpdate waits after each LoadStatus.
    /// </summary>
    private int sleepTimeout;
    private int retriesCount;
    private string endpoint;
    private string area;

    public Material billboardMaterial;

    public Texture textureSquareTick;
    public Texture textureSquareMinus;
    public Texture textureSquareHourglass;
    public Texture textureSquareCross;

    public Texture textureRoundTick;
    public Texture textureRoundMinus;
    public Texture textureRoundHourglass;

    /// <summary>
    /// These map a content id to the Uid of the line whose icon was added. The renderer keys its
    /// items by that Uid, so update and removal go through these maps.
    /// </summary>
    private Dictionary<string, Guid> lifts;
    private Dictionary<string, Guid> pistes;

    private OccludedBillboardRenderer billboardRenderer;
    /// <summary>
    /// ParseStatus fills these tables, and they are looked up by content id parsed as an integer.
    /// </summary>
    private LiveStatusUtils.LiveStatusInfos liftsLiveStatus;
    private LiveStatusUtils.LiveStatusInfos pistesLiveStatus;
    private LiveStatusUtils.LiveStatusInfos resortLinkConnectionsLiveStatus;

    /// <summary>
    /// Start seeds this from stored settings or configuration. UpdateUserLiveStatusAvailability
    /// later changes it from server answers.
    /// </summary>
    private bool isLiveStatusAvailable;

    private bool isDataRetrieved;

    private LiveStatusAvailability liveStatusAvailability;

    private RetrieveLiveStatusState retrieveState;

    private string errorMessage;
    public string ErrorMessage
    {
        get { return errorMessage; }
    }

    private ServerRequestStatus requestStatus;
    public ServerRequestStatus RequestStatus
    {
        get { return requestStatus; }
    }

    public bool IsLiveStatusAvailable()
    {
        return isLiveStatusAvailable;
    }

    public bool IsDataRetrieved()
    {
        return isDataRetrieved;
    }

    /// <summary>
    /// contentId_ must be a decimal integer string, because int.Parse throws on anything else.
    /// </summary>
    public LiveStatusUtils.LiveStatusInfo GetLiftInfo(string contentId_)
    {
        return liftsLiveStatus.GetEntry(int.Parse(contentId_));
    }

    public LiveStatusUtils.LiveStatusInfo GetPisteInfo(string contentId_)
    {
        return pistesLiveStatus.GetEntry(int.Parse(contentId_));
    }

    /// <summary>
    /// A zero timeout makes WaitForSomeSeconds stop after its current one-second step, so the next
    /// LoadStatus starts early.
    /// </summary>
    public void ForceRetrieveLiveStatus()
    {
        if (retrieveState != RetrieveLiveStatusState.Retrieving)
        {
            sleepTimeout = 0;
        }
    }

    #region Status Update

    /// <summary>
    /// The setter stores the choice. Unless the server has said the area has no live status, it
    /// also starts or stops polling and refreshes or clears the icons.
    /// </summary>
    public bool LiveStatusEnabled
    {
        get { return UserSettings.LiveStatusEnabled; }
        set
        {
            UserSettings.LiveStatusEnabled = value;

            if (liveStatusAvailability != LiveStatusAvailability.Unavailable)
            {
                ProcessLiveStatus(value);
            }
        }
    }

    public bool LiveStatusAvailable
    {
        get { return isLiveStatusAvailable; }
    }

    private bool isStatusUpdateRunning;

    public OnDataUpdated dataUpdateDelegates;

    /// <summary>
    /// It polls while polling is enabled and the area is not known to be unavailable. It also polls
    /// whenever availability is still Unknown, so a first request is made even with live status
    /// turned off. Otherwise it yields one frame and checks again.
    /// </summary>
    IEnumerator StatusUpdate()
    {
        while (true)
        {
            if ((isStatusUpdateRunning && liveStatusAvailability != LiveStatusAvailability.Unavailable) ||
                liveStatusAvailability == LiveStatusAvailability.Unknown)
            {
                yield return StartCoroutine(LoadStatus());
                yield return StartCoroutine(WaitForSomeSeconds());
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// With sleepTimeout 3 the checks are 0&lt;3, 1&lt;3 and 2&lt;3, giving three one-second waits,
    /// and 3&lt;3 ends it. A sleepTimeout of 0 means no wait at all.
    /// </summary>
    IEnumerator WaitForSomeSeconds()
    {
        int secondsElapsed = 0;
        while (secondsElapsed++ < sleepTimeout)
        {
            yield return new WaitForSeconds(kBaseSleepTimeout);
        }
    }

    /// <summary>
    /// Disabling clears both id maps and every billboard item. Enabling asks each lift and piste to
    /// refresh, and they call back into ShowLift and ShowPiste.
    /// </summary>
    private void ProcessLiveStatus(bool isStatusEnabled)
    {
        RefreshStatusUpdateProcess(isStatusEnabled);
        if (isStatusEnabled)
        {
            RefreshLiftsLiveStatusInfo();
            RefreshPistesLiveStatusInfo();
        }
        else
        {
            // Remove all status icons.
            lifts.Clear();
            pistes.Clear();
            billboardRenderer.RemoveAllItems();
        }
    }

    /// <summary>
    /// A response carrying an ERROR-TYPE header, or a body that parses to Success, counts as
    /// acceptable and finishes the retrieval. Connection errors and bad JSON are retried with
    /// backoff.
    /// </summary>
    IEnumerator LoadStatus()
    {
        if (retrieveState != RetrieveLiveStatusState.Retrieving)
        {
            retrieveState = RetrieveLiveStatusState.Retrieving;
        }

        WWW request = new WWW(endpoint);

        yield return request;

        requestStatus = ServerRequestStatus.Success;
        bool isServerResponseAcceptable = false;

        // if an ERROR-TYPE header comes back this will be an error state
        if (request.error != null)
        {
            // Is it possible to receive the response headers even if there is an error,
            // for example: error 400 is returned because the Sport Index Resort does not have live status.

            string serverErrorType;
            // With an ERROR-TYPE header the request counts as answered, so no retry follows, the
            // data counts as retrieved and every icon is removed. Without the header it is treated
            // as a connection error and retried.
            request.responseHeaders.TryGetValue("ERROR-TYPE", out serverErrorType);

            if (!string.IsNullOrEmpty(serverErrorType))
            {
                isServerResponseAcceptable = true;

                string serverErrorMessage;
                request.responseHeaders.TryGetValue("ERROR-MESSAGE", out serverErrorMessage);

                errorMessage = !string.IsNullOrEmpty(serverErrorMessage) ? serverErrorMessage : serverErrorType;

                if (string.Equals(serverErrorType, kErrorTypeNoLiveStatus,
                    StringComparison.OrdinalIgnoreCase))
                {
                    // This marks the area unavailable and stores that. StatusUpdate then stops
                    // polling, even though the status reported is Success.
                    UpdateUserLiveStatusAvailability(false);
                    requestStatus = ServerRequestStatus.Success;
                }
                else if (string.Equals(serverErrorType, kErrorTypeInvalidArea,
                    StringComparison.OrdinalIgnoreCase))
                {
                    requestStatus = ServerRequestStatus.InvalidArea;
                }
                else
                {
                    requestStatus = ServerRequestStatus.UnknownError;
                }
                isDataRetrieved = true;
                ProcessLiveStatus(false);
            }
            else
            {
                errorMessage = request.error;
                requestStatus = ServerRequestStatus.ConnectionError;
            }
        }
        else
        {
            try
            {
                // ParseStatus can downgrade the Success set above. An exception while reading the
                // JSON lands in the catch as JsonDataError, which is retried.
                ParseStatus(request.text);

                if (requestStatus == ServerRequestStatus.Success)
                {
                    UpdateUserLiveStatusAvailability(true);
                    isServerResponseAcceptable = true;
                    isDataRetrieved = true;
                }
            }
            catch (Exception e)
            {
                requestStatus = ServerRequestStatus.JsonDataError;
                errorMessage = e.Message;
            }
        }

        // This starts as true so that an acceptable response ends the retrieval at once.
        bool isDataRetrieveProcessFinished = true;
        if (isServerResponseAcceptable)
        {
            // If the area is unavailable, sleepTimeout is left unchanged.
            if (IsLiveStatusAvailable())
            {
                RefreshLiftsLiveStatusInfo();
                RefreshPistesLiveStatusInfo();

                sleepTimeout = GetNormalUpdateInterval();
            }
        }
        else
        {
            // This is the backoff case: retriesCount 3 gives 1 << 3 = 8 seconds. Only on the sixth
            // failure does the retrieval finish.
            isDataRetrieveProcessFinished = ++retriesCount > kMaxRetriesCount;
            sleepTimeout = isDataRetrieveProcessFinished ? GetShortUpdateInterval() : 1 << retriesCount;
        }

        // The delegate fires and retries reset only here, so intermediate failed attempts are not
        // reported.
        if (isDataRetrieveProcessFinished)
        {
            // Fire delegate.
            if (dataUpdateDelegates != null)
            {
                dataUpdateDelegates(requestStatus);
            }

            // Reset state.
            retriesCount = 0;
            retrieveState = RetrieveLiveStatusState.Idle;
        }
    }

    /// <summary>
    /// The enum is always updated. The per-area stored setting is written only when the boolean
    /// actually changes.
    /// </summary>
    void UpdateUserLiveStatusAvailability(bool newLiveStatusValue)
    {
        liveStatusAvailability = newLiveStatusValue ? LiveStatusAvailability.Available : LiveStatusAvailability.Unavailable;

        if (isLiveStatusAvailable != newLiveStatusValue)
        {
            isLiveStatusAvailable = newLiveStatusValue;

            UserSettings.SetLiveStatusAvailable(area, newLiveStatusValue);
        }
    }

    /// <summary>
    /// All three sections must be present and parse successfully, since a missing key counts as a
    /// failure and gives JsonDataError. An "errors" key yields JsonError only when all three
    /// sections parse. This method never sets Success itself; it relies on LoadStatus having set
    /// it.
    /// </summary>
    void ParseStatus(string text)
    {
        JsonData jsonData = JsonMapper.ToObject(text);
        bool isServerResponseValid = true;

        if (jsonData.Keys.Contains("errors"))
        {
            JsonData errors = jsonData["errors"];
            errorMessage = errors.ToString();
            isServerResponseValid = false;
        }

        bool isLiftsUpdated = (jsonData.Keys.Contains("lifts")) ? liftsLiveStatus.Parse(jsonData["lifts"]) : false;
        bool isPistesUpdated = (jsonData.Keys.Contains("pistes")) ? pistesLiveStatus.Parse(jsonData["pistes"]) : false;
        bool isResortLinkConnectionsUpdated = (jsonData.Keys.Contains("resort_link_connections")) ? resortLinkConnectionsLiveStatus.Parse(jsonData["resort_link_connections"]) : false;

        if (!isLiftsUpdated || !isPistesUpdated || !isResortLinkConnectionsUpdated)
        {
            requestStatus = ServerRequestStatus.JsonDataError;
        }
        else if (!isServerResponseValid)
        {
            requestStatus = ServerRequestStatus.JsonError;
        }
    }

    #endregion

    #region MonoBehaviour functions

    void Start()
    {
        // The "country-area" string fills the endpoint and also keys the stored availability.
        var country_area = FPManager.Instance.CurrentArea.CountryArea;
        area = string.Format("{0}-{1}", country_area.Country, country_area.Area);

        endpoint = string.Format(CurrentApplicationInfo.IsProduction() ? addressProduction : 
                                                                         addressDevelopment, area);

        // Live status counts as available if it was recorded for this area before, or if the
        // application configuration forces it on.
        isLiveStatusAvailable = UserSettings.IsLiveStatusAvailable(area) || 
            CurrentApplicationInfo.GetGO().liveStatusAlwaysEnabled;

        // The managers pass these callbacks on to the lines they load, which then call them with a
        // content id and, for showing, the line.
        Terrascope.Instance.LiftManager.OnHideLiveStatusDelegate = HideLift;
        Terrascope.Instance.LiftManager.OnShowLiveStatusDelegate = ShowLift;

        Terrascope.Instance.PisteManager.OnHideLiveStatusDelegate = HidePiste;
        Terrascope.Instance.PisteManager.OnShowLiveStatusDelegate = ShowPiste;

        // Polling runs only if the user enabled it and the area is available. StatusUpdate still
        // makes one request while availability is Unknown.
        RefreshStatusUpdateProcess(UserSettings.LiveStatusEnabled && isLiveStatusAvailable);
        StartCoroutine(StatusUpdate());
    }

    /// <summary>
    /// This also sets the first sleepTimeout. The first LoadStatus does not wait beforehand,
    /// because StatusUpdate loads before it waits.
    /// </summary>
    void Awake()
    {
        // We need different textures for Lifts and Pistes.
        // Because they use the same icons for different status values.
        billboardRenderer = BillboardRenderer.BuildBillboardRenderer<OccludedBillboardRenderer>("LiveStatusRenderer", billboardMaterial);

        lifts = new Dictionary<string, Guid>();
        pistes = new Dictionary<string, Guid>();

        liftsLiveStatus = new LiveStatusUtils.LiveStatusInfos();
        pistesLiveStatus = new LiveStatusUtils.LiveStatusInfos();
        resortLinkConnectionsLiveStatus = new LiveStatusUtils.LiveStatusInfos();

        isStatusUpdateRunning = false;
        liveStatusAvailability = LiveStatusAvailability.Unknown;
        retrieveState = RetrieveLiveStatusState.Idle;

        retriesCount = 0;
        sleepTimeout = GetNormalUpdateInterval();
    }

    #endregion

    /// <summary>
    /// These are the icon tints: red for closed, green for open, amber for planned, and black for
    /// any other status.
    /// </summary>
    private static UnityEngine.Color kRed = new UnityEngine.Color(219.0f / 255.0f, 33.0f / 255.0f, 0);
    private static UnityEngine.Color kGreen = new UnityEngine.Color(0, 196.0f / 255.0f, 104.0f / 255.0f);
    private static UnityEngine.Color kAlternative = new UnityEngine.Color(1.0f, 181.0f / 255.0f, 3.0f / 255.0f);
    private static UnityEngine.Color kShadow = UnityEngine.Color.black;

    /// <summary>
    /// Stopping a running poll resets the retry state and zeroes sleepTimeout. That ends any wait
    /// in progress, so the loop returns to idling at once, and a later restart polls without delay.
    /// </summary>
    private void RefreshStatusUpdateProcess(bool isRunning_)
    {
        if (isStatusUpdateRunning && !isRunning_)
        {
            retrieveState = RetrieveLiveStatusState.Idle;
            retriesCount = 0;
            sleepTimeout = 0;
        }

        isStatusUpdateRunning = isRunning_;
    }

    private static int GetNormalUpdateInterval()
    {
        return CurrentApplicationInfo.IsProduction() ? kNormalUpdateIntervalProduction : kNormalUpdateIntervalDevelopment;
    }

    private static int GetShortUpdateInterval()
    {
        return CurrentApplicationInfo.IsProduction() ? kShortUpdateIntervalProduction : kShortUpdateIntervalDevelopment;
    }

    private static void RefreshLiftsLiveStatusInfo()
    {
        foreach (LiftManagedObject lift_mo in Terrascope.Instance.LiftManager.Lifts )
        {
            lift_mo.RefreshLiveStatusInfo();
        }
    }

    private static void RefreshPistesLiveStatusInfo()
    {
        foreach (PisteManagedObject piste_mo in Terrascope.Instance.PisteManager.Pistes)
        {
            piste_mo.RefreshLiveStatusInfo();
        }
    }

    /// <summary>
    /// Only lifts have an icon for NonOperational. Its tint falls to the default black.
    /// </summary>
    private Texture GetLiftIcon(LiveStatusUtils.LiveStatus status_)
    {
        switch (status_)
        {
            case LiveStatusUtils.LiveStatus.Closed:
                return textureSquareMinus;

            case LiveStatusUtils.LiveStatus.NonOperational:
                return textureSquareCross;

            case LiveStatusUtils.LiveStatus.Open:
                return textureSquareTick;

            case LiveStatusUtils.LiveStatus.Planned:
                return textureSquareHourglass;

            default:
                return null;
        }
    }

    /// <summary>
    /// A null result, for NonOperational or unknown states, makes ProcessIcon remove any existing
    /// icon rather than draw one.
    /// </summary>
    private Texture GetPisteIcon(LiveStatusUtils.LiveStatus status_)
    {
        switch (status_)
        {
            case LiveStatusUtils.LiveStatus.Closed:
                return textureRoundMinus;

            case LiveStatusUtils.LiveStatus.Open:
                return textureRoundTick;

            case LiveStatusUtils.LiveStatus.Planned:
                return textureRoundHourglass;

            default:
                return null;
        }
    }

    private Color GetIconColor(LiveStatusUtils.LiveStatus status_)
    {
        switch (status_)
        {
            case LiveStatusUtils.LiveStatus.Closed:
                return kRed;

            case LiveStatusUtils.LiveStatus.Open:
                return kGreen;

            case LiveStatusUtils.LiveStatus.Planned:
                return kAlternative;

            default:
                return kShadow;
        }
    }

    /// <summary>
    /// An icon is shown only when the feed has an entry for this piste and the user has live status
    /// turned on.
    /// </summary>
    private void ShowPiste(string contentId_, Line line_)
    {
        LiveStatusUtils.LiveStatusInfo status = GetPisteInfo(contentId_);

        if (status != null && LiveStatusEnabled)
            ProcessIcon(contentId_, status.status, line_, GetPisteIcon(status.status), pistes);
    }

    private void HidePiste(string contentId_)
    {
        RemoveIcon(pistes, contentId_);
    }

    private void ShowLift(string contentId_, Line line_)
    {
        LiveStatusUtils.LiveStatusInfo status = GetLiftInfo(contentId_);

        if (status != null && LiveStatusEnabled)
            ProcessIcon(contentId_, status.status, line_, GetLiftIcon(status.status), lifts);
    }

    private void HideLift(string contentId_)
    {
        RemoveIcon(lifts, contentId_);
    }

    /// <summary>
    /// The icon sits at the line's midpoint (interpolation 0.5) with size 0.025. It is keyed by the
    /// line's Uid, which is the value stored in the id maps.
    /// </summary>
    private void AddIcon(Line line_, Texture texture_, Color color_)
    {
        billboardRenderer.AddIcon(line_.Uid, line_.GetInterpolatedPoint(0.5f), 0.025f, texture_, color_);
    }

    /// <summary>
    /// Ids that have no icon are ignored, so hiding twice does no harm.
    /// </summary>
    private void RemoveIcon(Dictionary<string, Guid> items_, string contentId_)
    {
        Guid uid;
        if (items_.TryGetValue(contentId_, out uid))
        {
            billboardRenderer.RemoveItem(uid, true);
            items_.Remove(contentId_);
        }
    }

    /// <summary>
    /// There are four cases. An existing icon with a texture is retinted, and an existing icon
    /// without one is removed. A new id with a texture is added, and a new id without one is left
    /// alone.
    /// </summary>
    private void ProcessIcon(string contentId_, LiveStatusUtils.LiveStatus status_, Line line_, Texture iconTexture_, Dictionary<string, Guid> items_)
    {
        Guid uid;
        if (items_.TryGetValue(contentId_, out uid))
        {
            if (iconTexture_ != null)
            {
                billboardRenderer.UpdateIcon(uid, iconTexture_, GetIconColor(status_));
            }
            else
            {
                billboardRenderer.RemoveItem(uid, true);
                items_.Remove(contentId_);
            }
        }
        else
        {
            if (iconTexture_ != null)
            {
                items_.Add(contentId_, line_.Uid);
                AddIcon(line_, iconTexture_, GetIconColor(status_));
            }
        }
    }
}
