/*
 * Picks which terrain material and lighting setup are active for each map layer. Awake clones
 * every inspector-assigned terrain material into per-instance copies and registers them, so shader
 * properties for satellite lighting and borders can be written to all of them in one loop. Start
 * passes the outer-terrain material to TerrainFacade, switches the lights to earth mode and starts
 * a coroutine that waits for the heightmap before applying border settings. SetCurrentLayer is the
 * main entry point: it hides keys, sets lights and ambient, then maps the layer to a material and
 * to DSM or DTM geometry for TerrainFacade. Update tracks the screen size and, while the altitude
 * material is shown, publishes the camera distance as a shader global.
 */
#define DALVOLIX_DEV

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using static BigMap;
using AssemblyCSharp;

public class BaseLayerManager : MonoBehaviour
{
	// holds a reference to the current layer being displayed
	public LayerType currentLayer;
	// holds a reference to the current material being used
	private Material currentMaterial;
	/// <summary>
	/// Compared in SetMaterial so geometry is switched only on change; it starts at the enum's
	/// default value, so a first material of that type switches nothing.
	/// </summary>
	private TerrainType currentTerrainType;
	// store them so that the user can set them from the editor
	public Material TexturedTerrainMaterial;
	public Material TexturedRiskZonesMaterial;
	public Material TexturedAspectMaterial;
	public Material TexturedFlatsMaterial;	
	public Material TopographyMaterial;
	/// <summary>
	/// Replaced in Awake by a clone, or by null when the application doesn't use the altitude
	/// material.
	/// </summary>
	public Material AltitudeMaterial;
	public Material GradientMaterial;
	// keep track of all our inner terratin material instances. Needed to set global shader properties
	// usable for all materials
	private List<Material> innerTerrainMaterials = new List<Material>();
	// the two Game Objects for our two separate lights	
	public GameObject ViewLight; // use on elevation view page
	public GameObject DefaultLight; // use on massif map as default/earth mode
	/// <summary>
	/// If left unset, LoadLights finds it by name and enables it; SetLights never touches it.
	/// </summary>
	public GameObject outerTerrainLight;
	public GameObject FillLight;
	
	// keep track of the state so that we can switch lighting
	private float lightIntensityTopography = 0.2f;
	/// <summary>
	/// Passed for Aspect and Altitude too, but those run in earth mode, where SetLights ignores the
	/// view light intensity; for Gradient the view light gets 2 × 0.65 = 1.3.
	/// </summary>
	private float lightIntensityLayers = 0.65f;
	
	/// <summary>
	/// A 0..1 position between the min and max fields; 0.25 with 0..0.4 gives 0.1, which
	/// SetLightLevel doubles to an intensity of 0.2.
	/// </summary>
	public float FillLightFactor = 0.25f;
	private float fillLightMinValue = 0;
	private float fillLightMaxValue = 0.4f;

	/// <summary>
	/// With the defaults 0..0.5, a factor of 0.3 gives 0.15 and a light intensity of 0.3.
	/// </summary>
	public float DefaultLightFactor = 0.3f;
	private float defaultLightMinValue = 0;
	private float defaultLightMaxValue = 0.5f;

	// Keys and labels
	public GameObject KeysFolder;
	public GameObject GradientKeyGraphics;
	public GameObject GradientKeyLabels;
	public GameObject AltitudeKeyGraphics;
	public GameObject AltitudeKeyLabels;

	/// <summary>
	/// Cached only so Update can notice a resize; SetScreen just records the new size.
	/// </summary>
	private int screenHeight;
	private int screenWidth;
	
	// borders primitive
	public GameObject gradObj;

	/// <summary>
	/// Is heightmap/surface model enabled
	/// </summary>
	private bool surfaceLayerAvailable;

	// terrain layer masks
	private const int dtmLayerMask = 10;
	private const int dsmLayerMask = 11;	

	/// <summary>
	/// Range on a 0-255 scale for ambient light when not in surface mode; a factor of 0.5 gives
	/// 115, so ambient is 115/255 ≈ 0.45.
	/// </summary>
	private const int layerModeMinBrightness = 50; // these are pretty specific for this layer but shoulwe keep all
	private const int layerModeMaxBrightness = 180; // relevant values in one spot for now

	public Light borderLight;
	public Material outerTerrainMaterial;
	private Vector3 lastCameraPosition;

	/// <summary>
	/// Shader property names written onto every inner terrain material by
	/// SetupSatelliteTextureLighting; the outer material is not included.
	/// </summary>
	public const string kProperty_SatelliteTextureAmbient = "_SatelliteTextureAmbient";
	public const string kProperty_SatelliteTextureColor = "_SatelliteTextureColor";
	public bool SurfaceLayerAvailable {
		get { return surfaceLayerAvailable; }
	}
	
	/// <summary>
	/// Stored in UserSettings, so SetLights and SetupSatelliteTextureLighting reapply the saved
	/// value instead of keeping their own.
	/// </summary>
	public float AmbientLightFactor {
		get { return UserSettings.Brightness; }
		set { UserSettings.Brightness = value; }
	}
	
	/// <summary>
	/// Cloning keeps property changes on this manager's copies instead of the shared assets;
	/// registering the clone lets shared properties reach every inner material.
	/// </summary>
	private Material InstantiateInnerTerrainMaterial(Material material) {
		Material instance = Instantiate(material) as Material;
		innerTerrainMaterials.Add(instance);
		return instance;
	}
	
	void Awake() {
		// The clones replace the public references, so GetLayerMaterial, GetTerrainType and
		// UseTextures all compare against the clones.
		TexturedTerrainMaterial = InstantiateInnerTerrainMaterial(TexturedTerrainMaterial);
		TexturedRiskZonesMaterial = InstantiateInnerTerrainMaterial(TexturedRiskZonesMaterial);
		TexturedAspectMaterial = InstantiateInnerTerrainMaterial(TexturedAspectMaterial);
		TexturedFlatsMaterial = InstantiateInnerTerrainMaterial(TexturedFlatsMaterial);
		TopographyMaterial = InstantiateInnerTerrainMaterial(TopographyMaterial);
		GradientMaterial = InstantiateInnerTerrainMaterial(GradientMaterial);
		
		// With the altitude material off, AltitudeMaterial is null and the Altitude layer maps to
		// a null material, so the current material is kept.
		if (CurrentApplicationInfo.GetGO().usesAltitudeMaterial) {
			AltitudeMaterial = InstantiateInnerTerrainMaterial(AltitudeMaterial);
			PrepareAltitudeMaterial();
		} else {
			AltitudeMaterial = null;
		}

		TexturedFlatsMaterial.SetColor("_Colour1", CurrentApplicationInfo.GetAppSkin().GetZoneColor(ZoneType.Flats, 0));
		
		// SetBorders reapplies currentMaterial, so it must be set before the border coroutine can
		// finish.
		currentMaterial = TexturedTerrainMaterial;
		// Cloned but kept out of innerTerrainMaterials, so SetBorders handles it separately and
		// satellite lighting never reaches it.
		outerTerrainMaterial = Instantiate(outerTerrainMaterial) as Material;
	}
	
	// Use this for initialization
	void Start() {
		TerrainFacade.Instance.SetOuterTerrainMaterial(outerTerrainMaterial);
		
		SetSurfaceModelActive(true);
		// SetLights dereferences all three lights, so LoadLights must first fill any unset ones by
		// name.
		LoadLights();
		SetLights(true, 0);
		SetScreen();
		// Borders can only be read once the heightmap exists, so this waits instead of calling
		// SetBorders directly.
		StartCoroutine(LoadBorderSettings());
	}
	
	/// <summary>
	/// Without a current area it returns before setting any shader property, leaving the altitude
	/// material unconfigured.
	/// </summary>
	void PrepareAltitudeMaterial() {
		
		if (FPManager.Instance == null || FPManager.Instance.CurrentArea == null) {
			Debug.LogError("CurrentArea is not initialized");
			return;
		}
		
		// Used as-is when the area has no configuration.
		AltitudeSegmentation altitudeSegmentation = new AltitudeSegmentation();
		
		if (FPManager.Instance.CurrentArea.AreaConfig == null) {
			Debug.LogError("Current area does not have AreaConfiguration");
		} else {
			altitudeSegmentation = FPManager.Instance.CurrentArea.AreaConfig.GetAltitudeSegmentation();
		}
		
		Color[] colors = CurrentApplicationInfo.GetAppSkin().altitudeColors;
		altitudeSegmentation.Validate(colors);
		
		// Rounds the colour count up to a power of two: 5 colours give ceil(log2 5) = 3, so 8
		// levels; rows past the last colour repeat it, so rows 5-7 get colors[4]. The texture is
		// at least 4 rows tall.
		int levelCount = 1 << Mathf.CeilToInt(Mathf.Log(colors.Length, 2));
		Texture2D texture = new Texture2D(4, Mathf.Max(4, levelCount), TextureFormat.ARGB32, false);
		// Point filtering and clamping make each altitude band sample exactly one colour, with no
		// blending between bands or wrapping at the ends.
		texture.filterMode = FilterMode.Point;
		texture.wrapMode = TextureWrapMode.Clamp;
		
		for (int x = 0; x < texture.width; x++) {
			for (int y = 0; y < texture.height; y++) {
				// Texture color coordinates are inverted on the Y axis
				texture.SetPixel(x, y, colors[Mathf.Min(y, colors.Length - 1)]);
			}
		}
		texture.Apply();
		
		AltitudeMaterial .SetTexture("_AltidudeTex", texture);
		AltitudeMaterial .SetFloat("_AltidudeLevelCount", levelCount);
		
		float limit0 = altitudeSegmentation.GetScaled_LimitValue(0);
		float limit1 = altitudeSegmentation.GetScaled_LimitValue(1);
		// Example: limits 1000 and 1500 give span 500, so _AltidudeMin is 500, _Line1MaxDistance
		// 4000 and _Line2MaxDistance 800.
		float span = limit1 - limit0; // We evaluate the span based on the 1st two limits only
		
		AltitudeMaterial.SetFloat("_AltidudeMin", limit0 - span);
		AltitudeMaterial.SetFloat("_AltidudeBand", span);
		AltitudeMaterial.SetFloat("_Line1Repeat", 10f);  // in meter
		AltitudeMaterial.SetFloat("_Line2Repeat", 50);
		AltitudeMaterial.SetFloat("_AltidudeAlpha", 0.5f);
		AltitudeMaterial.SetFloat("_Line1MaxDistance", span * 8f);
		AltitudeMaterial.SetFloat("_Line2MaxDistance", span * 8f * 2f / 10f);
	}

	// Update is called once per frame
	void Update() {
		// Only the stored size is refreshed; nothing else here responds to a resize.
		if(Screen.height!= this.screenHeight || Screen.width!= this.screenWidth ) {
			SetScreen();
		}

		// When the altitude material is off, AltitudeMaterial is null while currentMaterial is
		// not, so this never runs.
		if (currentMaterial == AltitudeMaterial) {
			float distance = MonoBehaviourSingleton<CameraDistanceEstimator>.Instance.Estimate(Camera.main.transform, true);
			
			Shader.SetGlobalFloat("_CameraAltitude", distance);
		}
	}
	
	/// <summary>
	/// sets the material of the current layer
	/// </summary>
	public void RefreshCurrentMaterial() {
		// Null for Altitude when that material is off; the current material is then kept.
		Material currentMat = GetLayerMaterial(currentLayer);
		if (currentMat == null) {
			return;
		}
		SetMaterial(currentMat, GetTerrainType(currentMat));
	}
	
	private bool IsDSMLayer() {
		return(currentLayer == LayerType.Topography || currentLayer == LayerType.Flats);
	}
	
	/// <summary>
	/// sets different layer to be shown
	/// turns lights on/off
	/// </summary>
	/// <param name="layer">
	/// A <see cref="LayerType"/>
	/// </param>
	public void SetCurrentLayer(LayerType layer) {
		// Must be set before RefreshCurrentMaterial, which reads it; keys are hidden first, so
		// only the Altitude and Gradient cases redraw one.
		currentLayer = layer;
		HideAllKeys();
		switch(currentLayer) {
			case LayerType.None:
				// The first argument selects earth mode and surface model; the intensity only
				// matters when it is false.
				SetupLayer(true, 0);
				break;
			case LayerType.Flats:
				SetupLayer(true, 0);
				break;
			case LayerType.Aspect:
				SetupLayer(true, lightIntensityLayers);
				break;
			case LayerType.AvalancheRisk:
				SetupLayer(true, 0);
				break;
			case LayerType.Altitude:
				SetupLayer(true, lightIntensityLayers);
				DrawAltitudeKey();
				break;
			case LayerType.Gradient:
				SetupLayer(false, lightIntensityLayers);
				DrawGradientKey();
				break;
			case LayerType.Topography:
				// Topography uses the view light at 2 × 0.2 = 0.4.
				SetupLayer(false, lightIntensityTopography);
				break;
			default:
				// By this point currentLayer is already changed and the keys are hidden, but the
				// material is not.
				throw new System.NotImplementedException(string.Format("{0} layer not yet implemented", currentLayer.ToString()));
		}
		
		RefreshCurrentMaterial();
	}

	/// <summary>
	/// Sets up both kinds of ambient light
	/// </summary>
	public void SetBrightness(bool surface, float factor) {
		// Writes the factor to UserSettings, so it persists.
		AmbientLightFactor = factor;
		
		// Surface mode interpolates between the stored ambient defaults; otherwise between 50 and
		// 180. Both are divided by 255 to give a grey level.
		float brightness = surface ?
				Mathf.Lerp(MapMetaData.kDefaultOldAmbientSettings.x, MapMetaData.kDefaultOldAmbientSettings.y, factor) / 255f :
				Mathf.Lerp(layerModeMinBrightness, layerModeMaxBrightness, factor) / 255f;
		
		// set Unity legacy RenderSetting ambient light
		RenderSettings.ambientLight = new Color(brightness, brightness, brightness);
		// Shaders receive the raw factor, not the scaled grey level.
		Shader.SetGlobalFloat("_Brightness", factor);
	}
	
	public void SetUpDefaultLight(Vector3 lightSettings, Vector3 rotation) {
		// A zero vector means "unset": it becomes min 0, max 1 and factor 0.23, giving an
		// intensity of 0.46.
		if (lightSettings == Vector3.zero) {
			lightSettings = new Vector3(0.0f, 1.0f, 0.23f);
		}
		if (rotation == Vector3.zero) {
			rotation = new Vector3(48.0f, -56.0f, 0.0f);
		}
		defaultLightMinValue = lightSettings.x; // x = min
		defaultLightMaxValue = lightSettings.y; // y = max
		DefaultLightFactor = lightSettings.z;
		// Has no effect while the default light is disabled, and SetLights reapplies only the fill
		// level.
		SetDefaultLightLevel(DefaultLightFactor); // z = factor
		DefaultLight.gameObject.transform.eulerAngles = rotation;
	}
	
	public void SetUpFillLight(Vector3 lightSettings, float azimuth) {
		// An azimuth of 0 is treated as unset and becomes 180; only the Y rotation is changed.
		if (azimuth == 0.0f) {
			azimuth = 180.0f;
		}
		if (lightSettings == Vector3.zero) {
			// These defaults give 0.25 × 0.5 = 0.125, so an intensity of 0.25.
			lightSettings = new Vector3(0.0f, 0.5f, 0.25f);
		} 
		fillLightMinValue = lightSettings.x; // x = min
		fillLightMaxValue = lightSettings.y; // y = max
		FillLightFactor = lightSettings.z;
		SetFillLightLevel(FillLightFactor); // z = factor
		FillLight.gameObject.transform.eulerAngles = new Vector3(FillLight.gameObject.transform.eulerAngles.x, azimuth, FillLight.gameObject.transform.eulerAngles.z);
	}
	
	public void SetupSatelliteTextureLighting(float satelliteTextureAmbient, Color satelliteTextureColor) {
		// Reapplies the stored ambient level in surface mode before pushing the satellite values.
		SetBrightness(true, AmbientLightFactor);
		foreach (Material terrain in innerTerrainMaterials) {
			terrain.SetFloat(kProperty_SatelliteTextureAmbient, satelliteTextureAmbient);
			terrain.SetColor(kProperty_SatelliteTextureColor, satelliteTextureColor);
		}
	}
	
	public void SetFillLightLevel(float factor)
	{
		SetLightLevel(FillLight, factor, fillLightMinValue, fillLightMaxValue);
	}
	
	public void SetDefaultLightLevel(float factor)
	{
		SetLightLevel(DefaultLight, factor, defaultLightMinValue, defaultLightMaxValue);
	}

	private void SetLightLevel(GameObject light, float factor, float min, float max)
	{
		// Skips missing or disabled lights. The factor is not clamped, so a value above 1 gives an
		// intensity beyond 2 × max.
		if(light && light.GetComponent<Light>().enabled)
		{
			float lightIntensity = (min + factor*(max-min));
			light.GetComponent<Light>().intensity = 2.0f*lightIntensity;
		}
	}
	
	/// <summary>
	/// One flag drives both the surface-model state and earth-mode lighting.
	/// </summary>
	private void SetupLayer(bool showTexture, float lightIntensity) {
		SetSurfaceModelActive(showTexture);
		SetLights(showTexture, lightIntensity);
	}
		
	/// <summary>
	/// Sets the status of the lights
	/// </summary>
	/// <param name="earthMode">
	/// A <see cref="System.Boolean"/> - true means "earth mode" ie. default lighting, false means set to "massif map mode"
	/// </param>
	/// <param name="viewLightIntensity">
	/// A <see cref="System.Single"/> - how intense the light should be
	/// </param>
	void SetLights(bool earthMode, float viewLightIntensity)
	{
		// Earth mode uses the default and fill lights; the other mode uses the view light alone.
		ViewLight.GetComponent<Light>().enabled = !earthMode;
		DefaultLight.GetComponent<Light>().enabled = earthMode;
		FillLight.GetComponent<Light>().enabled = earthMode;
		if (!earthMode) {
			ViewLight.GetComponent<Light>().intensity = 2.0f*viewLightIntensity;
		}
		// Ambient follows the same mode, using the surface range only in earth mode.
		SetBrightness(earthMode, AmbientLightFactor);
		if(earthMode)
		{
			SetFillLightLevel(FillLightFactor);
	   	}
	}
	
	private void SetSurfaceModelActive(bool on) {
		// Only recorded here and exposed through SurfaceLayerAvailable.
		surfaceLayerAvailable = on;
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so an inactive light left unset stays null.
	/// </summary>
	private void LoadLights() {
		
		if (ViewLight == null) {	
			ViewLight = GameObject.Find("ViewLight");	
		}
		
		if (DefaultLight == null) {	
			DefaultLight = GameObject.Find("DefaultLight");	
		}
		
		if (outerTerrainLight == null) {
			outerTerrainLight = GameObject.Find("OuterTerrainLight");
		}
		
		if (FillLight == null) {
			FillLight = GameObject.Find("FillLight");
		}

		if (outerTerrainLight) {
			outerTerrainLight.GetComponent<Light>().enabled = true;
		}
	}

	void SetScreen() {
		screenHeight = Screen.height;
		screenWidth = Screen.width;		
	}

	/// <summary>
	/// Returns null for any layer not listed.
	/// </summary>
	Material GetLayerMaterial(LayerType layer) {
		switch (layer) {
		case LayerType.None: return TexturedTerrainMaterial;
		case LayerType.Topography: return TopographyMaterial;
		case LayerType.Altitude: return AltitudeMaterial;
		case LayerType.AvalancheRisk: return TexturedRiskZonesMaterial;
		case LayerType.Gradient: return GradientMaterial;
		case LayerType.Aspect: return TexturedAspectMaterial;
		case LayerType.Flats: return TexturedFlatsMaterial;
		}
		return null;
	}
	
	private void SetBorders(BorderSettings borderSettings) {
		var lightDirection = borderLight.transform.forward;
		// Packs the light direction with its intensity in w, so one vector property carries both.
		Vector4 light = new Vector4(lightDirection.x, lightDirection.y, lightDirection.z, borderLight.intensity);
		Color borderColor = borderSettings.color;
		
		foreach (Material terrain in innerTerrainMaterials) {
			SetBorders(terrain, light, borderColor);
		}
		SetBorders(outerTerrainMaterial, light, borderColor);
		// Reapplies the current material so TerrainFacade picks up the updated border properties.
		SetMaterial(currentMaterial);
	}
	
	private void SetBorders(Material mat, Vector4 light, Color color) {
		mat.SetVector("_BorderLight", light);
		mat.SetColor("_BorderColor", color);
	}
	
	private void SetMaterial(Material mat) {

		SetMaterial(mat, GetTerrainType(mat));
	}

	private TerrainType GetTerrainType(Material mat) {
		// Altitude, gradient, aspect and topography use the satellite surface (DSM) geometry; all
		// others use DTM.
		return mat == AltitudeMaterial || mat == GradientMaterial || mat == TexturedAspectMaterial || mat == TopographyMaterial ? TerrainType.DSM : TerrainType.DTM;
	}
	
	/// <summary>
	/// Altitude counts as textured; Topography and Gradient do not.
	/// </summary>
	private bool UseTextures(Material mat) {
		return mat == TexturedTerrainMaterial || mat == TexturedRiskZonesMaterial || mat == TexturedAspectMaterial
				|| mat == TexturedFlatsMaterial  || mat == AltitudeMaterial;
	}
	
	/// <summary>
	/// Gradient, risk, aspect and flats materials use gradients; terrain, topography and altitude
	/// do not.
	/// </summary>
	protected bool UseGradients(Material mat) {
		return mat == TexturedRiskZonesMaterial || mat == TexturedAspectMaterial
				|| mat == TexturedFlatsMaterial  || mat == GradientMaterial;
	}
	
	/// <summary>
	/// Overridable; subclasses that replace it must keep currentMaterial and currentTerrainType in
	/// step.
	/// </summary>
	protected virtual void SetMaterial(Material mat, TerrainType terrainType) {
		Debug.Log("Setting material: " + mat.name);
		currentMaterial = mat;
		
		// Geometry is switched only when the type changes; the material is always re-sent.
		if (terrainType != currentTerrainType) {
			TerrainFacade.Instance.SwitchTerrainGeometryType(terrainType);
		}
		TerrainFacade.Instance.SetTerrainMaterial(mat);
		currentTerrainType = terrainType;
		
		TerrainFacade.Instance.SetTexturesUsed(UseTextures(mat));
		TerrainFacade.Instance.SetGradientsUsed(UseGradients(mat));
	}

	/// <summary>
	/// Redraws the key only for the two layers that have one.
	/// </summary>
	void ReDrawKey() {
		switch(currentLayer) {
		case LayerType.Altitude:
			DrawAltitudeKey();
			break;
		case LayerType.Gradient:
			DrawGradientKey();
			break;
		}
	}
	
	/// <summary>
	/// Empty hooks for subclasses to draw keys.
	/// </summary>
	protected virtual void DrawGradientKey() {
	}
	
	protected virtual void DrawAltitudeKey() {
	}
	
	protected virtual void HideAllKeys() {
		// Each key object is optional, so each one is null-checked.
		if (GradientKeyGraphics != null) {
			GradientKeyGraphics.SetActive(false);
		}
		if (GradientKeyLabels != null) {
			GradientKeyLabels.SetActive(false);
		}
		if (AltitudeKeyGraphics != null) {
			AltitudeKeyGraphics.SetActive(false);
		}
		if (AltitudeKeyLabels != null) {
			AltitudeKeyLabels.SetActive(false);
		}
	}
	
	private IEnumerator LoadBorderSettings() {
		// Polls once per frame until the heightmap is ready.
		while (!TerrainFacade.Instance.IsHeightmapReady()) {
			yield return null;
		}
		SetBorders(TerrainFacade.Instance.GetBorderSettings());
	}
}
