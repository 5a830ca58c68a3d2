/*
 * A MonoBehaviour singleton that gathers the map's manager components, loads map data in stages,
 * sets up the camera and lights, and turns taps or the crosshair into object highlighting and
 * pop-ups. Awake registers a terrain facade listener and fetches the managers. Start builds the
 * list of selectable-object managers, sets up the scene and starts the loading coroutine, which
 * has each data loader read its data and then builds objects in two passes: first without height
 * data, then with it once the heightmap is ready. In Update, a press becomes a pending tap that
 * fires only after the double-tap window passes with no gesture; the tap then selects the nearest
 * object within a screen-derived distance and shows its pop-up. Selection, highlight and pop-up
 * state live in shared fields that HidePopUp clears before a new selection is made.
 */
#define DALVOLIX_DEV

using UnityEngine;
using SimpleSQL;
using Facebook.Unity;
using Facebook.MiniJSON;
using JsonFx.Json;
using Parse;
using Serialization;
using AssemblyCSharp;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake fetches most managers with GetComponent, so they must be attached to the same GameObject
/// as this component.
/// </summary>
public class Terrascope : MonoBehaviour {
	
	public SimpleSQLManager SimpleSqlManager;
    
    public string MapName;
	
	public TerrainManager TerrainManager;
	public SymbolManager SymbolManager;
	public PisteManager PisteManager;
	public TrackManager TrackManager;
	/// <summary>
	/// Awake does not assign LabelManager; Start searches the scene for one only when none was set
	/// in the Inspector.
	/// </summary>
	public LabelManager LabelManager;
	public LiftManager LiftManager;
	public ZoneManager ZoneManager;
	public HouseManager HouseManager;
	public RoadManager RoadManager;
	public RouteManager RouteManager; 
	public PeopleManager PeopleManager;
	public LayerManager LayerManager;
	public DisplayManager DisplayManager;
	public ProfileManager ProfileManager;
	public LiveStatusController LiveStatusController;
	public TouchGestureListener TouchGestureListener;
	public FlyThroughController FlyThroughController;
	/// <summary>
	/// Nothing in this class assigns this field; the code here uses the static
	/// CameraController.instance instead.
	/// </summary>
	public CameraController CameraController;

    public Light FillLight;
    public Light DefaultLight;

    public GPSDevice GpsDevice;
    
	public Terrascope() { }
	
	// Singleton instance
	static Terrascope terrascope;
	
	/// <summary>
	/// Null until this component's Awake has run, because that is where the static field is set.
	/// </summary>
	public static Terrascope Instance {
		get {
			return terrascope;
		}
	}

	public delegate void OnActivityChangeDelegate(MapActivity? currentActivity);
	public event OnActivityChangeDelegate OnActivityChange;
    /// <summary>
    /// The value is kept in UserSettings rather than in a field, so every reader of UserSettings
    /// sees the same activity.
    /// </summary>
    public MapActivity? CurrentActivity
    {
        get { return UserSettings.CurrentActivity; }
        set
        {
            MapActivity? previous = UserSettings.CurrentActivity;
            UserSettings.CurrentActivity = value;
            // The event fires only on an actual change, including changes to or from null; setting
            // the same value twice raises it once.
            if (previous != value)
            {
                if (OnActivityChange != null)
                    OnActivityChange.Invoke(value);
            }
        }
    }
	
	/// <summary>
	/// Setup managers in Awake so that they are all ready to have stuff added
	/// before the Start() functions for each of the individual managers are called.
	/// </summary>
	void Awake() {

        // attach listener and collaborators to the terrain facade
        TerrainFacade.SetListener(new TerrainFacadeListener());

		// Instantiate singleton
		terrascope = this;

        // GetComponent searches only this GameObject, so a manager attached elsewhere stays null
        // here.
        GpsDevice = terrascope.GetComponent<GPSDevice>();
		// Instantiate managers
		TerrainManager = terrascope.GetComponent<TerrainManager>();
		SymbolManager = terrascope.GetComponent<SymbolManager>();
		PisteManager = terrascope.GetComponent<PisteManager>();
		TrackManager = terrascope.GetComponent<TrackManager>();
		LiftManager = terrascope.GetComponent<LiftManager>();
		ZoneManager = terrascope.GetComponent<ZoneManager>();
		HouseManager = terrascope.GetComponent<HouseManager>();
		RoadManager = terrascope.GetComponent<RoadManager>();
		RouteManager = terrascope.GetComponent<RouteManager>(); 
		PeopleManager = terrascope.GetComponent<PeopleManager>();
		LayerManager = terrascope.GetComponent<LayerManager>();
		// DisplayManager is looked up across the whole scene rather than on this GameObject.
		DisplayManager = (DisplayManager)FindObjectOfType(typeof(DisplayManager));
		ProfileManager = terrascope.GetComponent<ProfileManager>();
		LiveStatusController = terrascope.GetComponent<LiveStatusController>();
		// An Inspector-assigned listener is kept; the scene-wide search runs only when the field
		// is empty.
		if (TouchGestureListener == null) {
			TouchGestureListener = (TouchGestureListener)FindObjectOfType(typeof(TouchGestureListener));

		}
		FlyThroughController = terrascope.GetComponent<FlyThroughController>();
	}

	void Start () {

        if (!LabelManager)
            LabelManager = (LabelManager)FindObjectOfType(typeof(LabelManager));

        // Only these five managers take part in tap and crosshair selection; symbol, house, road
        // and people managers are not included.
        objectManagers = new List<IObjectManager>();
        objectManagers.Add(PisteManager);
        objectManagers.Add(TrackManager);
        objectManagers.Add(LiftManager);
        objectManagers.Add(ZoneManager);
        objectManagers.Add(RouteManager);

        // Pop-up management - get a reference to the 'PopUps' GameObject 
        goUIPopUpsFolder = UnityEngine.GameObject.Find(uiPopUpsFolderName);
               
        // When TestMode is true, use the XML file instead of profile.xml
        TestMode = false;

        // Looks up the debug label once here; UpdateDebugInfoLabel retries the lookup later if the
        // label was not found.
        CreateDebugInfoLabeller();

		// This fall-through is also what delivers the OnPress, OnClick and OnDragEnd callbacks
		// below to this component.
		UICamera.fallThrough = gameObject; // redirect input to TouchGestureListener

        // SetupScene sets sceneSetUpComplete, so the fallback call in Update does not repeat it.
        SetupScene();
        StartCoroutine(LoadMapData());
    }

	private IEnumerator LoadMapData()
    {
        // wait until the heightmap is ready in case we are loading a cached map
        // i.e. the load is initiated before the user taps the location
        while (!TerrainFacade.Instance.IsHeightmapReady() || TerrainFacade.Instance.IsInitialLoad())
            yield return null;

		// One more frame passes after the heightmap wait before the loading screen is requested.
		yield return null;

		LoadingScreen.Instance loadingScreen = MonoBehaviourSingleton<SceneLoader>.Instance.ShowLoadingScreen( true, "", LocalizationUtils.LoadingMessageManagers );
	    // Data reading starts only after the loading screen has finished blending in.
	    while (MonoBehaviourSingleton<SceneLoader>.Instance.IsLoadingScreenBlending())
            yield return null;
        
        // aggregate the managers and cast to the map data loader interface
        List<MonoBehaviour> managers = new List<MonoBehaviour>();
        // List order is the order in which ReadData and BuildObjects run. Entries that do not
        // implement IMapDataLoader are dropped below, and a null entry fails the 'is' test and is
        // dropped as well.
        managers.Add(LabelManager);
        managers.Add(PisteManager);
        managers.Add(ZoneManager);
        managers.Add(HouseManager);
        managers.Add(RoadManager);
        managers.Add(RouteManager);
        managers.Add(SymbolManager);
        managers.Add(LiftManager);
        managers.Add(TrackManager);
        List<IMapDataLoader> loaders = new List<IMapDataLoader>();
        foreach (MonoBehaviour m in managers)
            if (m is IMapDataLoader)
                loaders.Add((IMapDataLoader) m);
            
        foreach(IMapDataLoader ld in loaders) {
			// Only one loader reads per frame, so the loading screen can redraw between loaders.
			ld.ReadData(AssetManager.Instance);

			// let the loading screen update
			yield return null;
        }

	    // First pass: loaders whose NeedsHeightmapData is false. Each loader's flag puts it in
	    // exactly one of the two passes.
	    yield return StartCoroutine(BuildObjects(loaders,false));

		//Wait till heightmap is completed before loading rest of map data
		while (!TerrainFacade.Instance.IsHeightmapReady())
		{
            // Polls once per frame, so the loading screen stays up until the heightmap is ready.
            yield return null;
		}

		//Placing objects that require TerrainManager.SampleHeight()
	    yield return StartCoroutine(BuildObjects(loaders, true));
        
        // The handle is passed by ref so the scene loader can update the caller's copy when it
        // hides the screen.
        MonoBehaviourSingleton<SceneLoader>.Instance.HideLoadingScreen(ref loadingScreen);
        MonoBehaviourSingleton<SceneLoader>.Instance.AllowUILoading();

	}
    
    /// <summary>
    /// Yields only after a loader that matches the flag, so the pass takes one frame per matching
    /// loader. For example, three loaders with one of them needing height data give two frames in
    /// the first pass and one in the second.
    /// </summary>
    private IEnumerator BuildObjects(List<IMapDataLoader> loaders, bool needsHeightmapData) {
        foreach (IMapDataLoader ld in loaders)
            if (ld.NeedsHeightmapData == needsHeightmapData) {
                ld.BuildObjects();

				// let the loading screen update
				yield return null;
			}
    }

	#region VARIABLES

	// A map of available languages
	public static readonly string[] Languages = new string[] {"EN", "FR"};

	// Disables excess UI for video recording
	public bool IsDemo = true;

	// When true, Terrascope will call ObjectHighlighting each frame
	public bool EnableCrosshairObjectHighlighting;

	// When true, clicking any object will open the info screen - DEPRECATED
	public bool EnableObjectInfoPopUp = true;
	
	// Vector position of cursor
	private Vector2 mousePressPosition = Vector2.zero; 
	
	// Click Rotation/Terrain Dragging
	public bool PointRotationMode = true;

	// Enables strict data validation
	public bool ValidateData = true;

	// When true, use XML instead of profile.xml
	public bool TestMode;

    // Manage the TerrainManagers & ObjectManagers
    List<IObjectManager> objectManagers;

    // Store selected Object
    private ISelectableObject selectedObject;
	
    // Store highlighted Object
    private ISelectableObject highlightedObject;

	/// <summary>
	/// Found by GameObject name in CreateDebugInfoLabeller and remains null if that object does not
	/// exist.
	/// </summary>
	public DebugInfoLabelUpdater DebugInfo;
	private bool debugInfoLabellerCreated;

	private const string debugInfoLocationLabelGameObjectName = "DebugInfo";

	// Flag whether to show debug info
	public bool ShowDebugInfo = false;

	// Reference to currently highlighted object for piste outside of pop up
	private IManagedObjectUIProxy managedPisteHighlightedWithoutPopUp = null;
	/// <summary>
	/// These three fields hold objects highlighted by the HighlightXWithoutPopUp methods. They are
	/// kept apart from highlightedObject so that HidePopUp can unhighlight and clear them.
	/// </summary>
	private LiftManagedObject managedLiftHighlightedWithoutPopUp = null;
	private SymbolManagedObject managedSymbolHighlightedWithoutPopUp = null;
		
	#endregion VARIABLES

	/// <summary>
	/// Supplies TerrainFacade with app services: loading screens, encryption and device flags,
	/// asset managers and an S3 signer.
	/// </summary>
	public class TerrainFacadeListener : TerrainFacade.Listener
	{
		public TerrainFacade.LoadingScreenHandle ShowLoadingScreen(string debugText) {
			return MonoBehaviourSingleton<SceneLoader>.Instance.ShowLoadingScreen(false,"",debugText);
		}

		public void HideLoadingScreen(ref TerrainFacade.LoadingScreenHandle handle) {
			// The facade's handle is treated as a LoadingScreen.Instance and written back after
			// hiding, so the caller keeps the updated value.
			LoadingScreen.Instance loadingScreen = (LoadingScreen.Instance) handle;
			MonoBehaviourSingleton<SceneLoader>.Instance.HideLoadingScreen( ref loadingScreen );
			handle = loadingScreen;
		}

		public bool UseEncryption() {
			// Reads through the singleton, so it needs Terrascope's Awake to have run and its
			// TerrainManager to be present.
			return Terrascope.Instance.TerrainManager.MapMetaData.UseFileEncryption;
		}

		public bool IsAppInForeground() {
			return ApplicationController.instance.isAppInForeground;
		}

		public bool IsLowEndDevice() {
			return ApplicationController.instance.IsUnsupportedDevice(false);
		}

		public TerrainFacade.AssetManager GetAssetManager() {
			return AssetManager.Instance;
		}

		public TerrainFacade.AssetManager GetAssetManager(CountryArea area) {
			// Builds a fresh AssetManager for the given country and area instead of returning the
			// shared instance.
			return new AssetManager() { SelectedCountry = area.Country, SelectedArea = area.Area };
		}

		public TerrainFacade.AmazonS3Signer GetAmazonS3Signer(out string amazonBucket) {
			// The bucket is returned through the out parameter, and the signer is built from the
			// same application Amazon settings.
			AmazonSettings amazonSettings = CurrentApplicationInfo.GetAmazonSettings();
			amazonBucket = amazonSettings.Bucket;
			return new AmazonS3Signer(amazonSettings.AccessKey,amazonSettings.SecretKey,amazonSettings.Region,amazonSettings.Accelerate,amazonSettings.ServiceURL);
		}
	}

	// Items/functionality to implement when browsing ski resorts
	public void ToggleHighlighting(bool on) {
		// Applies the same on or off flag to the piste, track, lift, symbol and people managers.
		PisteManager.EnableHighlighting(on);
		TrackManager.EnableHighlighting(on);
		LiftManager.EnableHighlighting(on);
		SymbolManager.EnableHighlighting(on);
		PeopleManager.EnableHighlighting(on);
        // Turning highlighting off also unhighlights the object currently held in
        // highlightedObject.
        if(!on && highlightedObject != null) {
            highlightedObject.Highlight(false);
        }
	}
	
	// Returns the Selected Info Type (for testing)
	public ISelectableObject GetSelectedObject() {
		return selectedObject;
	}
	
	// Returns true if popup is currently expanded
	public bool isPopupOpen() {
		// True only when a pop-up reference exists and that pop-up reports IsActive.
		bool state = false;
		if(popUp != null) 
			if(popUp.IsActive) 
				state = true;
		return state;
	}
	
	// Scroll away the balloon
	public bool HidePopUp() {
        // Returns true only when an active pop-up was scrolled out. Clearing piste, lift or symbol
        // highlights alone returns false, and so does hiding the profile summary. Callers stop on
        // true, so a tap that closes a pop-up does nothing else.
        bool popUpActive = false;
        if(FMMapUIController.instance && FMMapUIController.instance.mapSummary_Profile.IsShowing()) {
            FMMapUIController.instance.mapSummary_Profile.Hide();
        }
        if (popUp != null || managedPisteHighlightedWithoutPopUp != null || managedLiftHighlightedWithoutPopUp != null || managedSymbolHighlightedWithoutPopUp != null) {
            if (popUp != null) {
                if (popUp.IsActive) {
					popUp.ScrollOutToTop(true);
					popUpActive = true;
                }    
                // The reference is cleared even when the pop-up was already inactive.
                popUp = null;
            }
            if (managedPisteHighlightedWithoutPopUp != null) {
                managedPisteHighlightedWithoutPopUp.Highlight(false);
                managedPisteHighlightedWithoutPopUp = null;
            }
            if (managedLiftHighlightedWithoutPopUp != null) {
                managedLiftHighlightedWithoutPopUp.Highlight(false);
                managedLiftHighlightedWithoutPopUp = null;
            }
            if (managedSymbolHighlightedWithoutPopUp != null) {
                managedSymbolHighlightedWithoutPopUp.Highlight(false);
                managedSymbolHighlightedWithoutPopUp = null;
            }
        }
        return popUpActive;
	}
	
	// Toggle Point mode (done this way for outside the scope of RotationController.cs)
	public void TogglePointRotation() {
		PointRotationMode = !PointRotationMode;
	}

	// Toggle crosshair highlighting mode (done this way for outside the scope of this class)
	public void ToggleCrosshairHighlight() {
		EnableCrosshairObjectHighlighting = !EnableCrosshairObjectHighlighting;
	}

	public void ToggleDebugInfo() {
		ShowDebugInfo = !ShowDebugInfo;
		// Needs DebugInfo to have been found; the flag and the label's active state are kept in
		// step.
		DebugInfo.gameObject.SetActive(ShowDebugInfo);
	}

	public string GetSettings() {
		Dictionary<string, bool> settings = new Dictionary<string, bool>();
		settings.Add("Show Debug Info", ShowDebugInfo);
		settings.Add("Use Point Rotation Mode", PointRotationMode);
		settings.Add("Enable Crosshair Object Highlighting", EnableCrosshairObjectHighlighting);
		// Serializes the three flags into a JSON object keyed by their display names.
		return UnitySerializer.JSONSerialize(settings);
	}

	bool DigitiserHandledClick() {
		bool click = false;
		// While the digitiser is editing, the click goes to it, and OnPress does not queue a map
		// tap.
		if (ObjectDigitiser.IsEditing) {
			ObjectDigitiser.Instance.OnClick();
			click = true;
		}
		return click;
	}
	
	// Modified to be only dependent on parameters supplied so that bounding box can also use it
	private ISelectableObject SelectClosestObject(IEnumerable<IObjectManager> managers, Vector3 target, float thresholdDistance) {
		ISelectableObject closestObject = null;
		// Nothing is selected while the camera moves, so a tap during a camera move finds no
		// object.
		if (!CameraController.instance.IsMoving) {
			// Starts at the threshold, and each candidate must be strictly closer than the best so
			// far. With a threshold of 10, a piste at 6 and then a lift at 4 give the lift; on a
			// tie the earlier manager's object is kept.
			float closestDistance = thresholdDistance;
			foreach (IObjectManager manager in managers) {
				if (manager != null) {
					ISelectableObject obj;
					// A manager that returns false contributes nothing, even if it wrote a value
					// to obj.
					if (manager.SelectClosestObject(target, thresholdDistance, out obj))
						if (obj != null && obj.Distance < closestDistance) {
							closestObject = obj;
							closestDistance = closestObject.Distance;
						}
				}
			}
		}
		return closestObject;
	}

	private void HighlightObjectUnderCrosshair() {
		Vector3 target = Vector3.zero;
		if (GetCrossHairTarget(out target)) {
			HighlightClosestObject(target);
		}
	}

	// Object access through crosshair (for use with point aiming mechanism)
	private void HighlightClosestObject(Vector3 target) {
		ISelectableObject newObject = null;
		// While an object is selected, no search is done, so newObject stays null and the
		// crosshair highlight is cleared.
		if (selectedObject == null) {
			// The threshold grows with camera distance: a target 2000 units from the camera gives
			// 40.
			float thresholdDistance = Vector3.Distance(target, Camera.main.transform.position) / 50.0f;
			Debug.Log("Threshold dist: " + thresholdDistance);
			newObject = SelectClosestObject(objectManagers, target, thresholdDistance);
		}
		
		// object.Equals handles nulls, so highlighting changes only when the target object
		// actually changes.
		if (!object.Equals(newObject, highlightedObject)) {
			// An offline webcam symbol aborts the update and leaves the previous highlight in
			// place.
			if (!CheckForWebcam(newObject as SymbolManagedObject))
				return;

			UpdateHighlighting(newObject);
		}
	}

    public void OnSymbolColliderPressed() {
        // Marks the current press as used by a symbol collider, so the next OnPress does not start
        // a map tap.
        inputAlreadyUsedBySymbolColliderClick = true;
    }

    [HideInInspector]
    public bool inputAlreadyUsedBySymbolColliderClick = false;

	/// <summary>
	/// Highlights and shows pop up for this object, which in turn shows the info panel.
	/// </summary>
	/// <param name="toBeHighlightedSymbol">To be highlighted symbol.</param>
	/// <param name="showPopup">If set to <c>true</c> show popup.</param>
    public void HighlightObject(ISelectableObject toBeHighlightedSymbol, bool showPopup = true) {
	    // hide the profile (if one is showing)
	    if (ProfileManager.HideProfile())
	    {
			// no more action
		    return;
	    }
	    
		// hide pop up if showing 
		if(HidePopUp()) return;
		
		var newObject = toBeHighlightedSymbol;
		selectedObject = newObject;
		
        if (showPopup)
            ShowPopUp();
        else
            UpdateHighlighting(newObject);
	}
	
	// =================================================================================================================
	// UPDATE
	// =================================================================================================================   
	void Update () {
		if (EnableCrosshairObjectHighlighting) {
            HighlightObjectUnderCrosshair();
        }
        
        // The debug label raycasts the terrain, so it is refreshed only once the heightmap is
        // ready.
        if(TerrainFacade.Instance.IsHeightmapReady()) {
            UpdateDebugInfoLabel();
        }

		// Finger-lift checking
		if( Input.GetMouseButtonDown( 0 ) )
			mousePressPosition = Input.mousePosition;

		if( clickPending )
		{
            // Any drag, two-finger move, pinch or rotate cancels the pending tap.
            if(TouchGestureListener.isMoving || TouchGestureListener.isMoving2Fingers || TouchGestureListener.isPinching || TouchGestureListener.isRotating) {
                clickPending = false;
            }
            else {
                clickTimer += Time.deltaTime;		
    			// The tap fires on the first frame past the double-tap window plus 0.05 s; with a
    			// doubleTapTime of 0.3 that is after 0.35 s.
    			if ( clickTimer > TouchscreenTapHandler.instance.doubleTapTime + 0.05f )
    			{
    				clickPending = false;
    				
    				// If a fly-through was running, the tap only stops it.
    				bool FlyThroughStopped = FlyThroughController.StopFlyThrough();
    				
    				if( !FlyThroughStopped )
    				{				
    					Vector3 vMousePos3D = Input.mousePosition;
    		        	Vector2 vMousePos = new Vector2( vMousePos3D.x, vMousePos3D.y );
    		
    					// Distance culled highlighting
    					if (Mathf.Abs(vMousePos.x - mousePressPosition.x) < 100.0f && Mathf.Abs(vMousePos.y - mousePressPosition.y) < 100.0f)
    						DoPopUpInfo(vMousePos);
    				}
                }
			}
		}

        if (!sceneSetUpComplete)
            SetupScene();

        // Runs on every frame after the tap handling.
        MiscTools.Update(this);
	}

    private bool sceneSetUpComplete = false;

    private void SetupScene()
    {
        // The flag is set first, so Update will not call this method again.
        sceneSetUpComplete = true;

        MapMetaData md =  TerrainManager.MapMetaData;

        // A zero vector in the metadata means no default is set, and these fixed position and
        // rotation values are used instead.
        Vector3 metaCameraPosition = md.DefaultCameraPosition == Vector3.zero ? new Vector3(-3494.665f, 5436.111f, 4586.591f) : md.DefaultCameraPosition;
        Vector3 metaCameraRotation = md.DefaultCameraRotation == Vector3.zero ? new Vector3(30.0f, 138.0f, 0f) : md.DefaultCameraRotation;

        global::CameraController.instance.SetupCamera(metaCameraPosition, metaCameraRotation);
		
		// Lighting setup comes from the same map metadata as the camera defaults.
		LayerManager.SetUpDefaultLight(md.DefaultLightSettings, md.DefaultLightRotation);
		LayerManager.SetUpFillLight(md.FillLightSettings, md.SunAzimuth);
        LayerManager.SetupSatelliteTextureLighting(md.GetSatelliteTextureAmbient(), md.SatelliteTextureColor);
    }
    
	private bool clickPending = false;
	private float clickTimer = 0.0f;

	void OnPress( bool down )
	{
        // When a symbol collider used this input, the flag is consumed here and no tap is queued.
        // Releases (down false) never queue a tap.
        if (!inputAlreadyUsedBySymbolColliderClick)
        {
            if (down && !DigitiserHandledClick())
            {
                clickPending = true;
                clickTimer = 0.0f;
            }
        }
        else
            inputAlreadyUsedBySymbolColliderClick = false;            
    }

    void OnClick()
    {
        // OnClick and OnDragEnd also reset the flag, so a flag left over from one gesture cannot
        // block a later press.
        inputAlreadyUsedBySymbolColliderClick = false;
    }

    void OnDragEnd()
    {
        inputAlreadyUsedBySymbolColliderClick = false;
    }
		
	// =================================================================================================================
	// ObjectManager
	// =================================================================================================================   
	
	// Raycasts to the object and creates the info balloon
	private void DoPopUpInfo(Vector2 screenPoint) {
	    // hide the profile (if one is showing)
	    if (ProfileManager.HideProfile())
	    {
            // no more action
            return;
	    }
		// A tap that closes a pop-up stops here and selects nothing.
		if(HidePopUp()) return;

		// To allow canceling out of popup while other actions are in progress
        if (EnableObjectInfoPopUp) {
			Vector3 target = Vector3.zero;
			// When the screen point does not map onto the model, the tap does nothing further.
			if(CoordinateGeometry.ScreenToModel(screenPoint, false, out target)) {
				float thresholdDistance = CalculateThresholdDistance(screenPoint, target);

				List<IObjectManager> managers = new List<IObjectManager>();
                foreach(IObjectManager manager in objectManagers) {
                    // Only managers with PopUpInfoEnabled are searched, which can be a subset of
                    // the crosshair list.
                    if(manager != null && manager.PopUpInfoEnabled) {
                        managers.Add(manager);
                    }
                }
                // This may be null; ShowPopUp then shows nothing.
                selectedObject = SelectClosestObject(managers, target, thresholdDistance);
				ShowPopUp();
            }
				
        }
	}
	
	private bool CheckForWebcam(SymbolManagedObject smo) {
		bool allow = true;
		// Blocks webcam symbols only when there is no internet connection, and shows the
		// no-connection message instead.
		if (smo != null && smo.Content.SymbolType == SymbolType.WebCam && !ApplicationController.instance.HasInternetConnection()) {
			UIMainController.instance.ShowNoInternetConnectionMessage(string.Empty);
			allow = false;
		}
		return allow;
	}

    private bool ShowPopUp()
    {
        bool popUpShown = false;
        if (selectedObject != null) {
            if (!CheckForWebcam(selectedObject as SymbolManagedObject))
                return popUpShown;

			// The object is highlighted before its pop-up is requested, so it stays highlighted
			// even when GetPopUp returns null.
			UpdateHighlighting(selectedObject);
            popUp = selectedObject.GetPopUp();
            if (popUp != null) {
                popUp.ScrollInAndShow();
                // Returns true only when a pop-up was actually obtained and scrolled in.
                popUpShown = true;
            }
        }
		return popUpShown;
    }

	private void UpdateHighlighting(ISelectableObject closestObject) {
		// At most one object is highlighted through this field; passing null just clears the
		// current one.
		if(highlightedObject != null) {
			highlightedObject.Highlight(false);
			highlightedObject = null;
		}
			
		if (closestObject != null) {
			closestObject.Highlight(true);
			highlightedObject = closestObject;
		}
	}
	
	// creates a ray from the camera through the center of the screen, and performs a raycast to get the intersection in world space
	private bool GetCrossHairTarget(out Vector3 target) {
		bool state = false;
		target = Vector3.zero;
		// Casts from the screen centre along the camera's forward direction.
		Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2,Screen.height/2,0));
		Vector3 f = Camera.main.transform.TransformDirection(Vector3.forward);
		Vector3 targetPoint;
		Ray ray = new Ray(p,f);
	    
        // When the raycast misses, the method returns false and target stays at Vector3.zero.
        if (TerrainFacade.Instance.Raycast(ray, out targetPoint))
        {
            target = targetPoint;
            state = true;
        }
        
        return state;
    }
	
	private float CalculateThresholdDistance(Vector2 currentScreenPoint, Vector3 newTarget) {
		// DPI
		float CurrentPixelDPI 	= DisplayManager.ScreenPixels;
		float CurrentPhysicalDPI= DisplayManager.ScreenPhysicalSize;
		// Size of field of view window border in inches
		float FOVWindowBorder	=  0.125f;
		// Grab the pixel value of the thumbstrap border
		float PixelValue = (CurrentPixelDPI / CurrentPhysicalDPI) * FOVWindowBorder;
		// Sample Y
		Vector2 vVector1 = new Vector2(currentScreenPoint.x, (currentScreenPoint.y + PixelValue));
		Vector3 target1 = Vector3.zero;
		CoordinateGeometry.ScreenToModel(vVector1, false, out target1);
		// A zero sample counts as a miss, and 0 is returned. Selection requires distances strictly
		// below the threshold, so a threshold of 0 finds nothing.
		if(target1 == Vector3.zero)
			return 0.0f;
		Vector2 vVector2 = new Vector2(currentScreenPoint.x, (currentScreenPoint.y - PixelValue));
		Vector3 target2 = Vector3.zero;
		CoordinateGeometry.ScreenToModel(vVector2, false, out target2);
		if(target2 == Vector3.zero)
			return 0.0f;
		float Distance = Vector3.Distance(target1, target2);
		// Half the world distance between points sampled above and below the tap, which is about
		// the world size of 1/8 inch of screen.
		return Distance * 0.5f;
	}

	private void UpdateDebugInfoLabel() {
		if (ShowDebugInfo) {
			// The lookup is retried lazily, every frame that debug info is shown, until the label
			// is found.
			if (!debugInfoLabellerCreated) {
				CreateDebugInfoLabeller();
			}
			if (DebugInfo != null) {
				WorldLocation dbLocation = null;
				Vector3 target = Vector3.zero;
				if (GetCrossHairTarget(out target)) {
					// A crosshair miss passes a null location to the label.
					dbLocation = new WorldLocation(target);
				}
				DebugInfo.SetLocation(dbLocation);
			}
		}
	}

	private void CreateDebugInfoLabeller() {
		GameObject debugInfoLocationLabel = GameObject.Find(debugInfoLocationLabelGameObjectName);
		// The flag stays false when the object is absent, which lets UpdateDebugInfoLabel retry.
		if (debugInfoLocationLabel != null) {
			DebugInfo = debugInfoLocationLabel.GetComponent<DebugInfoLabelUpdater>();
			debugInfoLabellerCreated = true;
		}
	}
	
	#region Object Highlighting
	
	public void HighlightPisteWithoutPopUp(IManagedObjectUIProxy closestObject) {
        // Null is ignored. HidePopUp runs first, so any earlier piste, lift or symbol highlight
        // made this way is cleared before the new one is stored.
        if(closestObject != null) {
            // hide pop up if showing 
            HidePopUp();
            if (highlightedObject != null) {
                highlightedObject.Highlight(false);
                highlightedObject = null;
            }
            // Stored in its own field rather than highlightedObject, so a later HidePopUp
            // unhighlights it.
            managedPisteHighlightedWithoutPopUp = closestObject;
            closestObject.Highlight(true);
        }
    }
	
	/// <summary>
	/// Same pattern as the piste version, but for lifts.
	/// </summary>
	public void HighlightLiftWithoutPopUp(LiftManagedObject targetObject) {
        if(targetObject != null) {
            // hide pop up if showing 
            HidePopUp();
            if (highlightedObject != null) {
                highlightedObject.Highlight(false);
                highlightedObject = null;
            }
            managedLiftHighlightedWithoutPopUp = targetObject;
            targetObject.Highlight(true);
        }
    }
	
	/// <summary>
	/// Same pattern as the piste version, but for symbols.
	/// </summary>
	public void HighlightSymbolWithoutPopUp(SymbolManagedObject targetObject) {
        if(targetObject != null) {
            // hide pop up if showing 
            HidePopUp();
            if (highlightedObject != null) {
                highlightedObject.Highlight(false);
                highlightedObject = null;
            }
            managedSymbolHighlightedWithoutPopUp = targetObject;
            targetObject.Highlight(true);
        }
    }
	
	#endregion
	
	#region UIPopUps   
    /// <summary>
    /// Start uses this name to find the pop-ups GameObject.
    /// </summary>
    private const string uiPopUpsFolderName = "PopUps"; 
    // Reference to PopUps GameObject
    public GameObject goUIPopUpsFolder; 
	   
	// Reference to currently active pop up
	private IPopUp popUp;
    #endregion
    
}
