/*
 * Keeps the ski map's pistes and off-piste lines in two parallel lists, and serves selection,
 * highlighting, filtering, search and sorting over them. Start must run before ReadData and
 * BuildObjects, because it creates the two line renderers, the two empty lists and the two binary
 * loaders that those calls depend on. ReadData fills the raw PisteData lists, and BuildObjects
 * turns them into PisteManagedObjects through LoadPisteData and LoadPiste. Each frame, Update
 * copies the public Highlighting and PopUpsEnabled flags into their private mirrors, which the
 * rest of the class and its callers read.
 */
using AssemblyCSharp;

using Vectrosity;

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class PisteManager : MonoBehaviour, IObjectManager, IMapDataLoader
{
	public delegate void DataLoadedDelegate();

	public Material pisteLineMaterial;
	public Material offPisteLineMaterial;

	public DataLoadedDelegate DataLoaded;

	private GenericLineRenderer pisteLineRenderer;
	private GenericLineRenderer offPisteLineRenderer;
	
	private LiveStatusUtils.ShowLiveStatusDelegate onShowLiveStatusDelegate;
	private LiveStatusUtils.HideLiveStatusDelegate onHideLiveStatusDelegate;
	
	/// <summary>
	/// Write-only; LoadPiste copies the current value into each new object, so it must be set
	/// before BuildObjects to reach the loaded pistes.
	/// </summary>
	public LiveStatusUtils.ShowLiveStatusDelegate OnShowLiveStatusDelegate { set { onShowLiveStatusDelegate = value; } }
	public LiveStatusUtils.HideLiveStatusDelegate OnHideLiveStatusDelegate { set { onHideLiveStatusDelegate = value; } }

	
	[NonSerialized]
	private List<PisteData> pisteData;
	[NonSerialized]
	private List<PisteData> offPisteData;

	private List<PisteManagedObject> pistes;
	private List<PisteManagedObject> offPistes;
	

	private IDataLoader pisteDataLoader;
	private IDataLoader offPisteDataLoader;

	public List<PisteManagedObject> Pistes { get { return this.pistes; } }
	public List<PisteManagedObject> OffPistes { get { return this.offPistes; } }

	/// <summary>
	/// Each check is a linear scan that stops at the first enabled object.
	/// </summary>
	public bool IsAnyPisteEnabled { get { return IsAnyEnabled(this.pistes); } }
	public bool IsAnyOffPisteEnabled { get { return IsAnyEnabled(this.offPistes); } }
	
	private Stopwatch stopwatch = new Stopwatch();
	
	private const string pisteResourcesFolderName = "Pistes";
	private const string offPisteResourcesFolderName = "Off-Piste Lines";


	private List<string> languages;

	/// <summary>
	/// Copied into highlightingEnabled at Start and again every Update, so external readers of
	/// HighlightingEnabled see a change one frame later.
	/// </summary>
	public bool Highlighting = true;
	// if Highlighting is false, don't highlight onhover
	private bool highlightingEnabled;
	public bool HighlightingEnabled { get { return highlightingEnabled; } }
	
	public bool PopUpsEnabled = true;  //Queried on mouseover
	// if PopUpsEnabled is false, don't display popup on hover
	private bool popUpInfoEnabled = true;
	public bool PopUpInfoEnabled { get { return popUpInfoEnabled; } }
	
	// pop-up displayed on mouseover
	private IPopUp popUp;
	/// <summary>
	/// Fetched lazily on first read, and only while pop-ups are enabled; if they are disabled the
	/// getter returns null and tries again on the next read.
	/// </summary>
	public IPopUp PopUp
	{
		get
		{
			if(popUp == null) CreateReusablePopUp();
			return popUp;
		}
	}

	/// <summary>
	/// Sorted snapshots of offPistes, each built on its first use by SortOffPistesGeneric and then
	/// reused rather than re-sorted.
	/// </summary>
	private List<PisteManagedObject> cachedOffPistesByName;
	private List<PisteManagedObject> cachedOffPistesByOrientation;
	private List<PisteManagedObject> cachedOffPistesByDifficulty;
	private List<PisteManagedObject> cachedOffPistesByLift;
	
#region IController members
	private void Start()
	{
		pisteLineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer(pisteResourcesFolderName, pisteLineMaterial, null);
		// The off-piste renderer is used for dashed styles, not for the off-piste list: LoadPiste
		// picks a renderer by PisteColorsConfig.IsDashed.
		offPisteLineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("OffPistes", offPisteLineMaterial, null);
		
		pistes = new List<PisteManagedObject>();
		offPistes = new List<PisteManagedObject>();

		highlightingEnabled = Highlighting;
	
		// The flag passed to each loader chooses the piste or off-piste variant, matching the list
		// each loader later saves.
		pisteDataLoader = new PisteDataLoaderBinaryMultipleFiles(false);
		offPisteDataLoader = new PisteDataLoaderBinaryMultipleFiles(true);
	}
	
	private void Update()
	{
		highlightingEnabled = Highlighting;
		popUpInfoEnabled = PopUpsEnabled;

		// Runs every frame so a pop-up that is already showing is hidden as soon as PopUpsEnabled
		// goes false.
		HidePopUp();
	}
#endregion

#region IHighlightable members
	/// <summary>
	/// Given a 3D vector as input, 
	/// this function is used to search for objects that are within a given
	/// 'searchDistance'.
	/// If there are chooses the closest one and returns true.  If no object is
	/// found return false.
	/// </summary>
	public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
	{
		selectedObject = null;

		// Multi-touch gestures never select anything.
		if(Input.touchCount > 1) {
			return false;
		}
			
		bool isWithinDistance = false;
					
		// Starts at the threshold, so an object exactly at thresholdDistance is never chosen; only
		// strictly closer ones replace it.
		float minDistance = thresholdDistance;

		IsWithinDistance(target, pistes, thresholdDistance, ref minDistance, ref selectedObject, ref isWithinDistance);
		// Pistes are scanned first and minDistance carries over, so an off-piste line wins only if
		// strictly closer. For example, a piste at 3 and an off-piste at 3 returns the piste.
		IsWithinDistance(target, offPistes, thresholdDistance, ref minDistance, ref selectedObject, ref isWithinDistance);

		return isWithinDistance;
	}

	public void EnableHighlighting(bool on)
	{
		Highlighting = on;
		highlightingEnabled = on;
	}

	public void HighlightObject(string name, bool on)
	{
		PisteManagedObject p = null;
		
		// Off-piste lines are searched before pistes, the reverse of HighlightById, so a name used
		// in both lists highlights the off-piste line.
		if(GetPiste(name, true, out p) == false) {
			GetPiste(name, false, out p);
		}
		
		if(p != null) p.Highlight(on);
	}
	
	public void HighlightById(string id, bool on)
	{
		PisteManagedObject mo = this.GetPisteById(id, false);
		if(mo == null) mo = this.GetPisteById(id, true);
		if(mo != null) mo.Highlight(on);
	}
#endregion
	
#region IFoldered members
	public string GetFolder(ISelectableObject iSelectableObject)
	{
		if(iSelectableObject != null)
		{
			// The direct cast throws InvalidCastException for any ISelectableObject that is not a
			// PisteManagedObject.
			PisteManagedObject pmo = (PisteManagedObject) iSelectableObject;

			if(pmo.Content.PisteType == PisteType.OffPiste)
			{
				return offPisteResourcesFolderName;
			}

			return pisteResourcesFolderName;
		}
		return string.Empty;
	}
#endregion
	
#region DataManager members
	public bool NeedsHeightmapData { get { return false; } }

	public void ReadData(AssetManager assetManager)
	{
		// The casts assume both loaders return a List<PisteData>; any other collection type throws
		// here.
		pisteData = (List<PisteData>) pisteDataLoader.LoadAll(assetManager);
		offPisteData = (List<PisteData>) offPisteDataLoader.LoadAll(assetManager);
	}
	
	//IMapDataLoader impl.
	public void BuildObjects()
	{
		// reloadAll is false, so existing objects are kept and only new or changed entries are
		// loaded.
		LoadPisteData(pisteData, false, false);
		LoadPisteData(offPisteData, true, false);
	}
#endregion

#region Piste management (do not require IStateChangeListener impl.

	public PisteManagedObject LoadPiste(ModelLineData modelLineData, PisteContent pisteContent, bool isOffPiste)
	{
		// Model data is initialised here before the line renderer receives it, so callers may pass
		// it uninitialised.
		modelLineData.Initialise();

		PisteManagedObject pmo = new PisteManagedObject();

		PisteColorsConfig pisteColors = Terrascope.Instance.TerrainManager.GetPisteColors();
		GenericLineRenderer lineRenderer = pisteColors.IsDashed(pisteContent) ? offPisteLineRenderer : pisteLineRenderer;

		pmo.LoadPiste(lineRenderer, modelLineData, pisteContent);
		pmo.OnShowLiveStatusDelegate = this.onShowLiveStatusDelegate;
		pmo.OnHideLiveStatusDelegate = this.onHideLiveStatusDelegate;

		//Set pmo enabled according to pisteColors
		pmo.Enabled = pisteColors.IsUsed(pisteContent) ? pmo.Enabled : false;

		// The isOffPiste argument, not the content's PisteType, decides which list gets the
		// object; GetList(pmo) decides by PisteType instead.
		List<PisteManagedObject> list = (isOffPiste) ? offPistes : pistes;
		list.Add(pmo);

		return pmo;
	}


	public void ReloadPiste(PisteManagedObject pmo)
	{
	}
	
	public List<PisteManagedObject> GetList(PisteManagedObject pmo)
	{
		if(pmo != null && pmo.Content != null)
		{
			return pmo.Content.PisteType == PisteType.OffPiste ? offPistes : pistes;
		}
		return null;
	}

	public PisteManagedObject GetPisteById(string id, bool isOffPiste)
	{
		// Only the empty string is rejected here; a null id falls through and is compared against
		// each Content.Id.
		if(id == string.Empty)
		{
			Debug.LogWarning("GetPisteById() id argument is empty. Returning null...");
			return null;
		}

		List<PisteManagedObject> list = (isOffPiste) ? offPistes : pistes;
		
		foreach(PisteManagedObject pmo in list) if(pmo.Content.Id == id) return pmo;

		return null;
	}
	
	public bool GetPiste(string name, bool isOffPiste, out PisteManagedObject result)
	{
		List<PisteManagedObject> list = (isOffPiste) ? offPistes : pistes;
		// The name match is case-insensitive and returns the first hit.
		return GetPiste(list, name, out result);
	}

	public bool PisteExists(string name, bool isOffPiste)
	{
		PisteManagedObject result;
		return GetPiste(name, isOffPiste, out result);
	}

	public void SavePistes(	AssetManager assetManager, List<PisteManagedObject> pistes)
	{
		pisteDataLoader.SaveAll(assetManager, pistes);
	}

	public void SaveOffPistes(AssetManager assetManager, List<PisteManagedObject> offPistes)
	{
		offPisteDataLoader.SaveAll(assetManager, offPistes);
	}

	public void SavePisteData(AssetManager assetManager)
	{
		SavePistes(assetManager, pistes);
		SaveOffPistes(assetManager, offPistes);
	}

	public void ShowAllPistes(bool on)
	{
		ShowAllInList(pistes, on);
	}
	
	public void ShowAllOffPistes(bool on)
	{
		ShowAllInList(offPistes, on);
	}

	/// <summary>
	/// A piste passes when its type is in types and, for each flag that is set, LovedIt or SkiedIt
	/// is true. For example, with onlyLovedIt true and onlyDoneIt false, a loved but unskied blue
	/// piste is kept. A type listed twice adds the same piste twice.
	/// </summary>
	public List<PisteManagedObject> FilterPistesByGrade(List<PisteType> types, bool onlyLovedIt, bool onlyDoneIt)
	{
		List<PisteManagedObject> filteredPistes = new List<PisteManagedObject>();
		for(int i = 0; i < pistes.Count; i++)
		{
			PisteManagedObject p = pistes[i];
			
			foreach(PisteType type in types)
			{
				bool isLoved = (onlyLovedIt && p.LovedIt == onlyLovedIt) || (onlyLovedIt == false);
				bool isDone = (onlyDoneIt && p.SkiedIt == onlyDoneIt) || (onlyDoneIt == false);
				
				if(p.Content.PisteType == type && isLoved && isDone)
				{
					filteredPistes.Add(p);
				}
			}
		}
		return filteredPistes;
	}

	public List<PisteManagedObject> FilterPistes(List<PisteType> types, string subAreaId, bool onlyLovedIt)
	{
		// Without a sub-area this falls back to grade filtering, and the done-it filter is then
		// always off.
		if(subAreaId == null || subAreaId == string.Empty)
		{
			return FilterPistesByGrade(types, onlyLovedIt, false);
		}

		bool ignoreLoved = (onlyLovedIt == false);

		List<PisteManagedObject> filteredPistes = new List<PisteManagedObject>();
		for(int i = 0; i < pistes.Count; i++)
		{
			PisteManagedObject p = pistes[i];
			
			foreach(PisteType type in types)
			{
				if(p.Content.PisteType == type && p.Content.SubAreaId == subAreaId)
				{
					if(ignoreLoved || p.LovedIt) {
						filteredPistes.Add(p);
					}
				}
			}
		}

		return filteredPistes;
	}
	
	public List<PisteManagedObject> FilterOffPistes(List<SkiDifficulty> filters, bool onlyLovedIt, bool onlyDoneIt)
	{
		List<PisteManagedObject> filteredOffPistes = new List<PisteManagedObject>();
		for(int i = 0; i < offPistes.Count; i++)
		{
			PisteManagedObject p = offPistes[i];
			
			foreach(SkiDifficulty filter in filters)
			{
				bool isLoved = (onlyLovedIt && p.LovedIt == onlyLovedIt) || (onlyLovedIt == false);
				bool isDone = (onlyDoneIt && p.SkiedIt == onlyDoneIt) || (onlyDoneIt == false);
				
				if(p.Content.Difficulty == filter && isLoved && isDone)
				{
					filteredOffPistes.Add(p);
				}
			}
		}
		return filteredOffPistes;
	}

	public List<PisteManagedObject> SearchPistes(string text)
	{
		return SearchList(pistes, text);
	}

	public List<PisteManagedObject> SearchOffPistes(string text)
	{
		return SearchList(offPistes, text);
	}
	
	public List<PisteManagedObject> GetClonedPistesList()
	{
		return GetClonedList(this.pistes);
	}

	public List<PisteManagedObject> GetClonedOffPistesList()
	{
		return GetClonedList(this.offPistes);
	}
		
	/// <summary>
	/// The Sort* methods return a sorted copy that is cached; the first call pays for the copy and
	/// sort, and later calls return the same list instance.
	/// </summary>
	public List<PisteManagedObject> SortOffPistesByName()
	{
		return SortOffPistesGeneric(ref cachedOffPistesByName, PisteManagedObject.SortByName);
	}
	
	public List<PisteManagedObject> SortOffPistesByOrientation()
	{
		return SortOffPistesGeneric(ref cachedOffPistesByOrientation, PisteManagedObject.SortByOrientation);
	}
	
	public List<PisteManagedObject> SortOffPistesByDifficulty()
	{
		return SortOffPistesGeneric(ref cachedOffPistesByDifficulty, PisteManagedObject.SortByDifficulty);
	}
	
	public List<PisteManagedObject> SortOffPistesByLift()
	{
		return SortOffPistesGeneric(ref cachedOffPistesByLift, PisteManagedObject.SortByLift);
	}

	public List<PisteManagedObject> SortOffPistes(Comparison<PisteManagedObject> sortBy)
	{
		// Unlike the cached sorts, this reorders the live offPistes list in place and returns it,
		// so every holder of Pistes or OffPistes sees the new order.
		offPistes.Sort(sortBy);
		return offPistes;
	}
#endregion
	
#region private members
	/// <summary>
	/// Shared accumulator for SelectClosestObject: the ref arguments carry the best match so far
	/// across both list scans. Disabled objects are skipped.
	/// </summary>
	private void IsWithinDistance(Vector3 target, List<PisteManagedObject> pmos, float thresholdDistance, ref float minDistance, ref ISelectableObject selectedObject, ref bool isWithinDistance)
	{
		foreach(PisteManagedObject pmo in pmos)
		{
			if(pmo.Enabled)
			{
				float thisDistance = 0;
				if(pmo.IsWithinDistance(target, thresholdDistance, out thisDistance))
				{
					if(thisDistance < minDistance)
					{
						isWithinDistance = true;
						selectedObject = pmo;
						minDistance = thisDistance;
					}
				}
			}
		}
	}

	private bool ValidateData()
	{
		foreach(PisteManagedObject p in pistes)
		{
			if(p.Validate() == false)
			{
				return false;
			}
		}

		foreach(PisteManagedObject p in offPistes)
		{
			if(p.Validate() == false)
			{
				return false;
			}
		}

		return true;
	}

	private void LoadPisteData(List<PisteData> data, bool isOffPiste, bool reloadAll)
	{
		// Reset before Start, so the logged time covers only this call.
		stopwatch.Reset();
		stopwatch.Start();
		
		if(reloadAll) UnloadAll(isOffPiste);

		PisteColorsConfig pisteColors = Terrascope.Instance.TerrainManager.GetPisteColors();

		foreach(PisteData pd in data)
		{
			// Entries whose type the colour config does not use are logged and skipped, so they
			// never reach the list.
			if(pisteColors.IsUsed(pd.Content) == false)
			{
				Debug.LogError("Loading piste which is not used! Skipping... To use " + pd.Content.PisteType + " type, turn it on in appropriate PisteColorsConfig prefab");
				continue;
			}

			PisteManagedObject pmo;
			if(GetPiste(pd.Content.Name, isOffPiste, out pmo))
			{
				// A piste whose content differs from the loaded one is unloaded and rebuilt;
				// content that compares equal is left as it is.
				if(pd.Content != pmo.Content)
				{
					UnloadPiste(pmo.Content.Name, isOffPiste);
					LoadPiste(pd.ModelLineData, pd.Content, isOffPiste);
				}
			}
			else if(string.IsNullOrEmpty(pd.Content.AreaId) == false)
			{
				pd.ModelLineData.Initialise();
				LoadPiste(pd.ModelLineData, pd.Content, isOffPiste);
			}
		}
		stopwatch.Stop();
		Debug.Log(string.Format("PISTE DATA LOAD: {0} milliseconds", stopwatch.ElapsedMilliseconds));
	}

	public void UnloadPiste(string name, bool isOffPiste)
	{
		List<PisteManagedObject> list = GetList(isOffPiste);
		PisteManagedObject p = null;
		if(GetPiste(list, name, out p)) {
			p.UnloadPiste();
			// Removes the object from its list after the object is unloaded, so it cannot be found
			// by later lookups.
			list.Remove(p);
		}
	}
	
	public void UnloadAll(bool isOffPiste)
	{
		List<PisteManagedObject> list = GetList(isOffPiste);
		foreach(PisteManagedObject p in list) p.UnloadPiste();
		list.Clear();
	}

	private static bool IsAnyEnabled(List<PisteManagedObject> pistes)
	{
		foreach(PisteManagedObject pmo in pistes) if(pmo.Enabled) return true;
		return false;
	}

	private void CreateReusablePopUp()
	{
		if(this.popUpInfoEnabled)
		{
			popUp = CurrentApplicationInfo.DynamicInfo.PistePopup;
		}
	}

	private void HidePopUp()
	{
		if(popUp != null && popUpInfoEnabled == false)
		{
			popUp.Hide();
		}
	}
	
	/// <summary>
	/// Compares lower-cased names, so "Blue Run" matches "blue run". A null name matches an object
	/// whose name is also null.
	/// </summary>
	private static bool GetPiste(List<PisteManagedObject> list, string name, out PisteManagedObject result)
	{
		if(name != null) name = name.ToLower();
		
		foreach(PisteManagedObject p in list)
		{
			string pmoName = p.Content.Name;
			if(pmoName != null) pmoName = pmoName.ToLower();

			if(pmoName == name) {
				result = p;
				return true;
			}
		}
		
		result = null;
		return false;
	}
	
	/// <summary>
	/// Shallow copy: the new list holds the same PisteManagedObject instances, so only reordering
	/// or adding to it leaves the source list unchanged.
	/// </summary>
	private List<PisteManagedObject> GetClonedList(List<PisteManagedObject> list)
	{
		List<PisteManagedObject> clonedList = new List<PisteManagedObject>();
		foreach(PisteManagedObject pmo in list) clonedList.Add(pmo);
		return clonedList;
	}

	public static List<PisteManagedObject> SearchList(List<PisteManagedObject> list, string text)
	{
		List<PisteManagedObject> results = new List<PisteManagedObject>();

		for(int i = 0; i < list.Count; i++)
		{
			string name = list[i].Content.Name;
			
			// Case-insensitive substring search; the length check skips names shorter than the
			// text. For example, text "run" matches "Blue Run", and an empty text matches every
			// name.
			if(text.Length <= name.Length && name.ToLower().IndexOf(text.ToLower()) != -1)
			{
				results.Add(list[i]);
			}
		}
		
		return results;
	}
	
	private static void ShowAllInList(List<PisteManagedObject> list, bool on)
	{		
		foreach(PisteManagedObject pmo in list)
		{
			pmo.Enabled = on;
		}
	}

	private List<PisteManagedObject> GetList(bool isOffPiste)
	{
		return isOffPiste ? offPistes : pistes;
	}
	
	private List<PisteManagedObject> SortOffPistesGeneric(ref List<PisteManagedObject> list, Comparison<PisteManagedObject> comparer)
	{
		// The cache is rebuilt only when it is null or empty, which means an empty offPistes list
		// is cloned and sorted again on every call.
		if(list == null || list.Count < 1) {
			list = this.GetClonedOffPistesList();
			list.Sort(comparer);
		}
		return list;
	}
#endregion
}
