/*
 * MonoBehaviour for a water-level viewer. An IMGUI vertical slider sets a target height, and
 * Update eases the water object toward it. Start reads the device orientation and loads saved
 * scene data: camera pose, pylon instances and water limits, from a binary file in the selected
 * area's folder, only in the viewer application type. GatherSceneData snapshots the same items and
 * saves them. OnGUI scales a 1024×768 or 768×1024 layout to the screen. A nested listener,
 * registered in Awake, gives the terrain facade fixed answers.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public class UIController : MonoBehaviour
{
	private float vSliderValue;

	public GameObject waterObject;
	public float lerpTime;
	public float minWaterHeight;
	public float maxWaterHeight;
	private float waterYposCache;

	[HideInInspector] public Rect SliderBoxTouchBox;

	protected static UIController _instance;

	public GameObject pylonPrefab;

	public Texture WaterMarkTexture;
	
	/// <summary>
	/// Finds the scene's instance on first access and caches it; if none exists, logs a warning and
	/// returns null.
	/// </summary>
	public static UIController Instance
	{
		get
		{
			if (_instance == null) 
			{
				_instance = FindObjectOfType(typeof(UIController)) as UIController;

				if (_instance == null)
				{
					Debug.Log ("Warning: there should always be an instance of UIController in the scene.");;
				}
			}
			return _instance;
		}
	}

	private void Awake()
	{
		// Awake runs before this object's Start, so the listener is in place before Load.
		TerrainFacade.SetListener(new TerrainFacadeListener());

	}
	
  private DeviceOrientation deviceOrientation;
  public SceneData sceneData;
	// Use this for initialization
	void Start () {

		Debug.Log("UI CONTROLLER START");
		
    // Left tenth of the screen at full height; hidden from the Inspector but readable by other
    // code.
    SliderBoxTouchBox = new Rect(0, 0, Screen.width / 10f, Screen.height);

deviceOrientation = Input.deviceOrientation;

		// Orientations other than the four upright ones, such as face up, fall back to landscape
		// right.
		if (deviceOrientation == DeviceOrientation.LandscapeLeft || deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			isLandscape = true;
		}
		else if (deviceOrientation == DeviceOrientation.Portrait || deviceOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			isLandscape = false;
		}
		else
		{
			isLandscape = true;
			deviceOrientation = DeviceOrientation.LandscapeRight;
		}
		
		// Start uses the landscape rects; OnGUI reselects rects from isLandscape on every call.
		waterMarkRect = landScapeWaterMarkRect;		
		sliderRect = landScapeSliderRect;
    Load();
	}

  private bool isLandscape;

	// Update is called once per frame
	void Update ()
	{
		// Water settles within 0.1 of the slider value rather than exactly on it.
		if (Mathf.Abs(vSliderValue - waterYposCache) > 0.1f)
		{
			MoveWater();
		}

		// Face-up, face-down and unknown readings are ignored, so the layout keeps its last
		// orientation.
		if (deviceOrientation != Input.deviceOrientation)
		{
			if (Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
			{
				isLandscape = false;
				deviceOrientation = Input.deviceOrientation;
			}
			else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
			{
				isLandscape = true;
				deviceOrientation = Input.deviceOrientation;
			}
		}
	}

	private void MoveWater()
	{
		// lerpTime is a per-frame fraction, so steps shrink as the gap closes: with 0.1 and a gap
		// of 10, the step is 1, then 0.9.
		waterYposCache = Mathf.Lerp(waterYposCache, vSliderValue, lerpTime);
		waterObject.transform.position = new Vector3(0, waterYposCache, 0);
	}

	private float nativeWidth = 1024;
	private float nativeHeight = 768;
	
	private Rect landScapeWaterMarkRect = new Rect(1024 - 284, 768 - 68, 234, 54);
	private Rect portraitWaterMarkRect = new Rect(768 - 253, 1024 - 124, 234, 54);
	
	private Rect landScapeSliderRect = new Rect(25, 125, 100, 630);
	private Rect portraitSliderRect = new Rect(25, 125, 100, 890);
	
	private Rect labelRect = new Rect(25, 25, 350, 50);

	private Rect waterMarkRect;
	private Rect sliderRect;	

  void OnGUI ()
	{
		
		if (isLandscape)
		{
			nativeWidth = 1024;
			nativeHeight = 768;
			
			waterMarkRect = landScapeWaterMarkRect;
			sliderRect = landScapeSliderRect;
		}
		else
		{
			nativeWidth = 768;
			nativeHeight = 1024;
			
			waterMarkRect = portraitWaterMarkRect;
			sliderRect = portraitSliderRect;
		}

		// Maps the native layout to the screen, so a 2048-wide landscape screen gives scaleX 2.
		float scaleX = Screen.width / nativeWidth;
		float scaleY = Screen.height / nativeHeight;

		GUI.skin.box.fontSize = 32;
		// Drawn before this call applies the scale matrix.
		GUI.Box(labelRect, "Water Level: " + (int)vSliderValue + "m");
		
		GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(scaleX, scaleY, 1));
		// Passing the maximum as the top value puts the highest level at the top of the slider.
		vSliderValue = GUI.VerticalSlider(sliderRect, vSliderValue, maxWaterHeight, minWaterHeight);

		if(IsVELLENOViewer())
		{
			GUI.DrawTexture(waterMarkRect, WaterMarkTexture, ScaleMode.ScaleToFit, true, 4.3027525f);
		}
	}
	
	/// <summary>
	/// Records the camera pose, every object tagged Pylon and the water limits into sceneData, then
	/// saves to disk immediately.
	/// </summary>
	private void GatherSceneData()
	{
		Debug.Log("GATHERING SCENE DATA: " + Camera.main.transform.rotation.eulerAngles);

    sceneData.MainCameraTransform = new TransformObject(Camera.main.transform.position, Camera.main.transform.rotation.eulerAngles);
		
    List<TransformObject> pylonTransforms = new List<TransformObject>();
    List<GameObject> pylons = new List<GameObject>(GameObject.FindGameObjectsWithTag("Pylon"));
   
    foreach(GameObject pylon in pylons)
    {
			TransformObject pylonTransform = new TransformObject(pylon.transform.position, pylon.transform.rotation.eulerAngles);
			pylonTransforms.Add(pylonTransform);
    }
		
		sceneData.PylonTransforms = pylonTransforms;

    sceneData.minWaterHeight = minWaterHeight;
    sceneData.maxWaterHeight = maxWaterHeight;
		
		Save();
	}

	private void SetSceneData()
	{
		Debug.Log("SETTING SCENE DATA");
		//Set Camera transform
		Camera.main.transform.position = sceneData.MainCameraTransform.Position;
		// The saved Euler angles are assigned as the camera's rotation.
		Camera.main.transform.rotation = Quaternion.Euler(sceneData.MainCameraTransform.Rotation);
		Debug.Log("SET CAMERA");

		//Instantiate Pylons
		foreach(TransformObject pylonTransform in sceneData.PylonTransforms)
		{
			// Pylons are created afresh from the prefab; nothing here removes pylons already in
			// the scene.
			GameObject pylon = Instantiate(pylonPrefab) as GameObject;
			pylon.transform.position = pylonTransform.Position;
			pylon.transform.rotation = Quaternion.Euler(pylonTransform.Rotation);
		}
		Debug.Log("SET PYLONS");

		//Set water height controllers
		minWaterHeight = sceneData.minWaterHeight;
		// Only the limits are restored; the slider value is left as it was.
		maxWaterHeight = sceneData.maxWaterHeight;
		Debug.Log("SET WATER HEIGHTS");

		Debug.Log("SETUP CONTROLLER");
	}
	
	private void Save()
	{
		Debug.Log("Saving To Cache");
		
    // Same path as Load: the selected area's image folder plus SceneData.bytes.
    AssetManager.SaveAsBinary(sceneData, string.Format("{0}/{1}", GetDataPath(), "SceneData.bytes"));
	}

	private void Load()
	{
    // Outside the viewer nothing is loaded, and sceneData keeps whatever was assigned.
    if(!IsVELLENOViewer()) return;

		Debug.Log("Loading Cache");
		
    sceneData = AssetManager.LoadBinarySerializedAsset<SceneData>(string.Format("{0}/{1}", GetDataPath(), "SceneData.bytes"), LogLevel.Error);
    
    // If nothing loaded, an empty SceneData is used and the scene is left untouched.
    if (sceneData == null)
    {
      // Create new data if we didn't load any
			Debug.Log("CACHE IS NULL");
			
      sceneData = new SceneData();
    }
    else
    {
			SetSceneData();
    }
	}

	private bool IsVELLENOViewer()
	{
		return CurrentApplicationInfo.GetApplicationType() == ApplicationType.VELLENOViewer;
	}

  private string GetDataPath()
  {
    return AssetManager.Instance.GetSelectedAreaImagePath(AssetManager.Instance.IsLocalData());
  }

  /// <summary>
  /// No loading screen, no encryption, satellite textures present, always in the foreground, not a
  /// low-end device, and only the default asset manager.
  /// </summary>
  public class TerrainFacadeListener : TerrainFacade.Listener
  {
    public TerrainFacade.LoadingScreenHandle ShowLoadingScreen(string debugText)
    {
      return null;
    }

    public void HideLoadingScreen(ref TerrainFacade.LoadingScreenHandle handle)
    {
    }

    public bool UseEncryption()
    {
      return false;
    }

    public bool HasSatelliteTextures()
    {
      return true;
    }

    public bool IsAppInForeground()
    {
      return true;
    }

    public bool IsLowEndDevice()
    {
      return false;
    }

    public TerrainFacade.AssetManager GetAssetManager()
    {
      return AssetManager.Instance as TerrainFacade.AssetManager;
    }

    public TerrainFacade.AssetManager GetAssetManager(CountryArea area)
    {
      return null;
    }

    /// <summary>
    /// No S3 signing: both the bucket name and the signer are null.
    /// </summary>
    public TerrainFacade.AmazonS3Signer GetAmazonS3Signer(out string amazonBucket)
    {
      amazonBucket = null;
      return null;
    }
  }


}
