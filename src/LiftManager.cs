using UnityEngine;
using System;
using System.Collections.Generic;
using AssemblyCSharp;

/** Singleton to manage the lifts loaded. */
public class LiftManager : MonoBehaviour, IObjectManager, IMapDataLoader
{
	/// <summary>
	/// Lifts loaded before Start has run would hit null fields, because the renderer, list and
	/// loader are only created in Start.
	/// </summary>
	public Material LineMaterial;

	public Material LineCapMaterial;

	private RoadLineRenderer lineRenderer;
    private LiveStatusUtils.ShowLiveStatusDelegate onShowLiveStatusDelegate;
    private LiveStatusUtils.HideLiveStatusDelegate onHideLiveStatusDelegate;

	private List<LiftData> liftData;
	private List<LiftManagedObject> lifts;

	private IDataLoader liftDataLoader;

	private bool loaded = false;

	public bool Highlighting = true;

	public bool PopUpsEnabled = true;

	private const string popUpPrefabResourcePath = "Prefabs/UI/PopUps/Lift PopUp";

	private bool highlightingEnabled = false;

	public LiveStatusUtils.ShowLiveStatusDelegate OnShowLiveStatusDelegate
	{
	    set { onShowLiveStatusDelegate = value; }
	}

	public LiveStatusUtils.HideLiveStatusDelegate OnHideLiveStatusDelegate
	{
	    set { onHideLiveStatusDelegate = value; }
	}

	public List<LiftManagedObject> Lifts
	{
		get
		{
			return lifts;
		}
	}

	public bool LiftsEnabled
	{
		get { return UserSettings.GetLiftsEnabled(); }
		set 
        { 
            UserSettings.SetLiftsEnabled(value);
            // The choice is saved to user settings and applied straight away to every loaded lift.
            ShowLifts(value);
        }
	}

    private void ShowLifts(bool show)
    {
        foreach (var lift in lifts)
        {
            lift.Enabled = show;
        }
    }

	private bool popUpInfoEnabled = true;

	private IPopUp popUp = null;

	public bool HighlightingEnabled
	{
		get{ return highlightingEnabled; }
	}

	public bool PopUpInfoEnabled
	{
		get { return popUpInfoEnabled; }
	}

	public IPopUp PopUp
	{
		get
		{
			// Created lazily. While pop-ups are disabled it stays null, and creation is tried
			// again on each access.
			if (popUp == null)
			{
				CreateReusablePopUp();
			}

			return popUp;
		}
	}

	public bool NeedsHeightmapData
	{
		get { return false; }
	}

	/** Called multiple times during startup. To load any data that we need from the AssetManager. */
	public void ReadData(AssetManager assetManager)
	{
		liftData = (List<LiftData>)liftDataLoader.LoadAll(assetManager);
	}

	/** Called after all the IMapDataLoaders have loaded. Build any objects from loaded data that needs 
	 * information from multiple loaders. */
	public void BuildObjects()
	{
		LoadLiftData(liftData, false);
	}

	/** MonoBehaviour functions. */

	//MonoBehaviour
	private void Start()
	{
		lineRenderer = RoadLineRenderer.BuildLineRenderer("Lifts", LineMaterial, LineCapMaterial);

		lifts = new List<LiftManagedObject>();

		liftDataLoader = new LiftDataLoaderBinaryMultipleFiles();

		highlightingEnabled = Highlighting;
	}

	void Update()
	{
		// The public fields are copied every frame, so changes made to them at runtime take effect
		// on the next Update.
		highlightingEnabled = Highlighting;
		popUpInfoEnabled = PopUpsEnabled;
	}

	/* IObjectManager functions. */

	public void HighlightObject(string name, bool on)
	{
		LiftManagedObject lmo = GetLiftByName(name);
		if (lmo != null)
		{
			lmo.Highlight(on);
		}
	}

	public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
	{
		selectedObject = null;

		bool foundObject = false;

		float closestSelectionDistance = thresholdDistance;

		// While lifts are hidden nothing can be selected, so the result is false with a null
		// object.
		if (LiftsEnabled)
		{
			foreach (LiftManagedObject lift in lifts)
			{
				float distance = 0f;
	
				if (lift.IsWithinDistance(target,thresholdDistance,out distance))
				{
					// The comparison is strict, so on a tie the lift earlier in the list is kept.
					// Only lifts nearer than the threshold can win.
					if (distance < closestSelectionDistance)
					{
						foundObject = true;
						selectedObject = lift;
						closestSelectionDistance = distance;
					}
				}
			}
		}

		return foundObject;
	}

	/** For IObjectManager */
	public string GetFolder(ISelectableObject iSelectableObject)
	{
		// not used. kept same as our 'folder name'
		return GetFolder();
	}

	/* End */

	/** Loads a lift, called by our data loader. */
	public LiftManagedObject LoadLift(ModelLineData modelLineData, LiftContent content)
	{
		LiftManagedObject lift = new LiftManagedObject();

		lift.LoadLift(lineRenderer, modelLineData, content);
        // The delegates are copied into each lift here. Setting them later does not reach lifts
        // that are already loaded.
        lift.OnShowLiveStatusDelegate = this.onShowLiveStatusDelegate;
        lift.OnHideLiveStatusDelegate = this.onHideLiveStatusDelegate;
		// New lifts follow the saved visibility setting.
		lift.Enabled = UserSettings.GetLiftsEnabled();

		// add lift to our list
		lifts.Add(lift);	

		return lift;
	}

	/** Save lifts to internal memory. */
	public void SaveLiftData(AssetManager assetManager, List<LiftManagedObject> lifts = null)
	{		
		// With no list given, every currently loaded lift is saved.
		if (lifts == null)
		{
			lifts = this.lifts;
		}

		liftDataLoader.SaveAll(assetManager, lifts);
	}

	/** Highlighting. */
	public void EnableHighlighting(bool on)
	{
		Highlighting = on;

		highlightingEnabled = on;
	}

	/** Get by ID/Name etc. */
	public LiftManagedObject GetLiftById(string id)
	{
		LiftManagedObject lmo = null;

		foreach (LiftManagedObject thisLmo in lifts)
		{
			// Ids match case-insensitively and the first match wins. A null or empty id on either
			// side never matches.
			if (!string.IsNullOrEmpty(thisLmo.Content.Id) && 
				!string.IsNullOrEmpty(id) && 
				thisLmo.Content.Id.ToLower() == id.ToLower())
			{
				lmo = thisLmo;
				break;
			}
		}

		return lmo;
	}

	public LiftManagedObject GetLiftByName(string name)
	{
		LiftManagedObject lmo = null;

		foreach (LiftManagedObject thisLmo in lifts)
		{
			// Names match case-insensitively and the first match wins. A null or empty name on
			// either side never matches.
			if (!string.IsNullOrEmpty(thisLmo.Content.Name) &&
				!string.IsNullOrEmpty(name) &&
				thisLmo.Content.Name.Value.ToLower() == name.ToLower())
			{
				lmo = thisLmo;
				break;
			}
		}

		return lmo;
	}

	/** Check if lift exists given name. */
	public bool LiftExists(string name)
	{
		LiftManagedObject lmo = GetLiftByName(name);

		if (lmo != null)
		{
			return true;
		}

		return false;
	}

	/** Get lifts from the specific ski area. */
    public List<LiftManagedObject> GetLiftsInSubArea(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            // A null or empty id returns the manager's own list, not a copy, so changes to the
            // result change the loaded lifts.
            return lifts;
        }

        var newLifts = new List<LiftManagedObject>();

        foreach (LiftManagedObject lmo in lifts)
        {
            if (lmo.Content.SubAreaId == id)
            {
                newLifts.Add(lmo);
            }
        }

        return newLifts;
    }

	/** Private for this class. */

	/** Loads lift data into all the lifts. */
	private void LoadLiftData(List<LiftData> data, bool reloadAll)
	{
		// Without reloadAll, existing lifts are kept and only changed or new entries are
		// processed.
		if (reloadAll)
		{
			UnloadAll();
		}

		foreach (var ld in data)
		{
			LiftManagedObject lift = GetLiftById(ld.Content.Id);

			if (lift != null)
			{	
				// The lift is rebuilt only when the stored content differs. The rebuilt lift goes
				// to the end of the list.
				if (ld.Content != lift.Content)
				{
					// Unload the lift if the content is different
					UnloadLift(lift);

					// Load the new checked version
					LoadLift(ld.ModelLineData, ld.Content);
				}
			}
			else 
			{
				// Sometimes our content doesn't have an area ID set. Need this or we could crash.
				if (string.IsNullOrEmpty(ld.Content.AreaId))
				{
					// Falls back to the area chosen in the UI. If that is also empty, the lift is
					// skipped below.
					string areaIdDefault = UIMainController.instance.chosenArea.Id;

					// so we don't break other areas this is only set for this application,
					// which has no areaId set, so we set it manually
					if (CurrentApplicationInfo.GetApplicationType() == ApplicationType.TordeLor)
					{
						areaIdDefault = "CtxAi5YFFC";	
					}

					ld.Content.AreaId = areaIdDefault;	
				}

				// Lifts that still have no area id are never built or added.
				if (!string.IsNullOrEmpty (ld.Content.AreaId)) {
					// Line data is initialised only for newly added lifts. Rebuilt lifts pass
					// their data through unchanged.
					ld.ModelLineData.Initialise ();
					LoadLift (ld.ModelLineData, ld.Content);
				}
			}
		}

		// Applies the saved visibility to all lifts once the whole batch is processed.
		ShowLifts(LiftsEnabled);
	}

	/** Unload a certain lift. */
	public void UnloadLift(LiftManagedObject lmo)
	{
		if (lmo != null)
		{
			lmo.UnloadLift();

			// Removal is by reference. A lift that is not in the list is still unloaded.
			lifts.Remove(lmo);
		}
	}

	/** Unload all lifts. */
	public void UnloadAll()
	{
		foreach (LiftManagedObject lmo in lifts)
		{
			lmo.UnloadLift();
		}

		// The list is cleared after the loop, because removing entries while enumerating it would
		// throw.
		lifts.Clear();
	}

	/** Other private functions and utilities. */

	/** Return this class's folder name. */
	private string GetFolder() { return "Lifts"; }

	private void CreateReusablePopUp()
	{
		if (popUpInfoEnabled)
        {
            popUp = CurrentApplicationInfo.DynamicInfo.LiftPopup;
        }
	}
}
