/*
 * Loads route lines from data, keeps one managed object per route and answers name lookups, tap
 * selection, grade and text filtering, and saving for them. ReadData must run before BuildObjects,
 * because it fills routeData and BuildObjects then creates the objects from it. Every route is
 * drawn through one line renderer built in Start and is kept in the routes list. Start also
 * subscribes to activity changes, which cause every route's Enabled state to be re-applied to its
 * display.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

//
// RouteManager class - used to manage Routes
//
public class RouteManager : MonoBehaviour, IObjectManager, IMapDataLoader
{
    private const string kName = "Routes";

    public Material RoadLineMaterial;

    /// <summary>
    /// Created once in Start and passed to every route's LoadRoute, so all routes draw through it.
    /// </summary>
    private RoadLineRenderer lineRenderer = null;
    /// <summary>
    /// Stays null until ReadData runs; BuildObjects reads it.
    /// </summary>
    [NonSerialized] private List<RouteData> routeData = null;  // Output of data loading.
    private List<RouteManagedObject> routes = null;
    IDataLoader routeDataLoader = null;

    private bool highlightingEnabled;
    private IPopUp popUp;
    private bool popUpInfoEnabled = true;

    public delegate void DataLoadedDelegate();
    public DataLoadedDelegate DataLoaded;

    //
    // Interface properties
    //
    public List<RouteManagedObject> Items { get { return this.routes; } }
    public bool HighlightingEnabled { get { return this.highlightingEnabled; } }
    public bool PopUpInfoEnabled { get { return this.popUpInfoEnabled; } }
    /// <summary>
    /// Fetched on first access; when pop-up info is disabled it stays null and the getter returns
    /// null.
    /// </summary>
    public IPopUp PopUp { get { if (popUp == null) CreateReusablePopUp(); return popUp; } }
    public bool NeedsHeightmapData { get { return false; } }

    private void CreateReusablePopUp()
    {
        if (popUpInfoEnabled)
        {
            popUp = CurrentApplicationInfo.DynamicInfo.PistePopup;
        }
    }

    //
    // Initialisation.
    //
    void Start()
    {
        // Copies the inspector material, so changing the render queue leaves the assigned asset
        // untouched.
        Material imageMat = new Material(RoadLineMaterial);
        imageMat.renderQueue = 3002;
        lineRenderer = RoadLineRenderer.BuildLineRenderer(RouteManager.kName, imageMat, null);

        routes = new List<RouteManagedObject>();
                
        routeDataLoader = new RouteDataLoaderBinaryMultipleFiles();
        Terrascope.Instance.OnActivityChange += OnActivityChange;
    }
    void Update()
    {
        // Runs each frame, so a pop-up that is open while pop-up info is disabled gets hidden
        // straight away.
        HidePopUp();
    }
    private void HidePopUp()
    {
        if(popUp != null && !popUpInfoEnabled)
        {
            popUp.Hide();
        }
    }

    //
    // Interface methods
    //
    public void HighlightObject(string name, bool on)
    {
        RouteManagedObject routeManagedObject = null;
        // An unknown name leaves routeManagedObject null, and the call then does nothing.
        GetRoute(name, out routeManagedObject);

        if (routeManagedObject != null)
        {
            routeManagedObject.Highlight(on);
        }
    }
    /// <summary>
    /// Matches names case-insensitively and returns the first match: "Blue Run" finds a route named
    /// "blue run". A null name matches a route whose name is also null.
    /// </summary>
    public bool GetRoute(string name, out RouteManagedObject result)
    {
        if(name != null)
        {
            name = name.ToLower();
        }

        foreach (RouteManagedObject managedObject in routes)
        {
            string n = managedObject.Content.Name;
            if(n != null)
            {
                n = n.ToLower();
            }

            if (n == name)
            {
                result = managedObject;
                return true;
            }
        }

        result = null;
        return false;
    }
    public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
    {
        selectedObject = null;

        // Multi-touch input, such as a pinch, never selects a route.
        if (Input.touchCount > 1)
        {
            return false;
        }

        bool isWithinDistance = false;
        // Starts at the threshold, so a route is picked only when it is strictly closer than
        // thresholdDistance.
        float minDistance = thresholdDistance;

        MapActivity? currentActivity = Terrascope.Instance.CurrentActivity;

        // Check if the click point is within the threshold distance of any routes, in which case return the closest.
        IsWithinDistance(target, this.routes.Where(r => r.Enabled || ((currentActivity == r.Activity) && currentActivity != null)), thresholdDistance, ref minDistance, ref selectedObject, ref isWithinDistance);

        return isWithinDistance;
    }

    public String GetFolder(ISelectableObject iSelectableObject)
    {
        return kName;
    }

    /// <summary>
    /// Scans every given route and keeps the nearest one that is closer than the current
    /// minDistance, updating all three ref values. With a threshold of 5 and distances of 4 and
    /// then 3, the second route wins. Only enabled routes are measured, because of the Enabled
    /// check inside the loop.
    /// </summary>
    private void IsWithinDistance(Vector3 target, IEnumerable<RouteManagedObject> rmos, float thresholdDistance, ref float minDistance, ref ISelectableObject selectedObject, ref bool isWithinDistance)
    {
        foreach (RouteManagedObject managedObject in rmos)
        {
            if (managedObject.Enabled)
            {
                float distance = 0.0f;
                if (managedObject.IsWithinDistance(target, thresholdDistance, out distance))
                {
                    if (distance < minDistance)
                    {
                        isWithinDistance = true;
                        selectedObject = managedObject;
                        minDistance = distance;
                    }
                }
            }
        }
    }

    //
    // Load.
    //
    public void ReadData(AssetManager assetManager)
    {
        routeData = (List<RouteData>)routeDataLoader.LoadAll(assetManager);
    }
    public void BuildObjects()
    {
        LoadRouteData(routeData, false);
    }

    private void LoadRouteData(List<RouteData> data, bool reloadAll)
    {
        // With reloadAll set, every existing route is removed first, so each item in data is
        // loaded fresh.
        if (reloadAll)
        {
            // Unload fresh.
            UnloadAll();
        }

        foreach (RouteData routeData in data)
        {
            RouteManagedObject rmo;
            if(this.GetRoute(routeData.Content.Name, out rmo))
            {
                // A route that already exists is replaced only when its content compares unequal
                // to the new content; otherwise the loaded object is kept.
                if (routeData.Content != rmo.Content)
                {
                    this.UnloadRoute(rmo.Content.Name);
                    this.LoadRoute(routeData.ModelLineData, routeData.Content);
                }
            }
            else
            {
                // New routes without an area id are skipped.
                if (!string.IsNullOrEmpty(routeData.Content.AreaId))
                {
                    routeData.ModelLineData.Initialise();
                    this.LoadRoute(routeData.ModelLineData, routeData.Content);
                }
            }
        }
    }
    public void UnloadRoute(string name)
    {
        RouteManagedObject rmo = null;

        if (this.GetRoute(name, out rmo))
        {
            rmo.UnloadRoute();
            // The route is unloaded before it leaves the list, so its drawn line is released too.
            routes.Remove(rmo);
        }
    }
    public void UnloadAll()
    {
        foreach (RouteManagedObject rmo in routes)
        {
            rmo.UnloadRoute();
        }
        routes.Clear();
    }
    
    public RouteManagedObject LoadRoute(ModelLineData modelLineData, RouteContent routeContent)
    {
        modelLineData.Initialise();

        RouteManagedObject route = new RouteManagedObject();
        route.LoadRoute(lineRenderer, modelLineData, routeContent);

        // A newly loaded route always starts enabled.
        route.Enabled = true;

        routes.Add(route);

        return route;
    }
    public List<RouteManagedObject> FilterItemsByGrade(List<RouteGrade> filters, bool lovedIt, bool doneIt)
    {
        List<RouteManagedObject> newPisteList = new List<RouteManagedObject>();

        foreach (RouteManagedObject route in routes)
        {
            // Each flag acts as a filter only when it is set, so lovedIt false lets every route
            // through.
            bool lovedItMatch = (!lovedIt || (lovedIt && route.LovedIt));
            bool doneItMatch = (!doneIt || (doneIt && route.DoneIt));
            bool activityMatch = route.Activity == (Terrascope.Instance.CurrentActivity ?? Terrascope.Instance.CurrentActivity);

            // A route is added once for every filter entry that equals its grade, so a grade
            // listed twice adds the route twice.
            foreach (RouteGrade gradeFilter in filters)
            {
                if (route.Content.Grade == gradeFilter && lovedItMatch && doneItMatch && activityMatch)
                {
                    newPisteList.Add(route);
                }
            }
        }

        return newPisteList;
    }
    public static List<RouteManagedObject> SearchList(List<RouteManagedObject> list, string text)
    {
        List<RouteManagedObject> newPisteList = new List<RouteManagedObject>();
        foreach (RouteManagedObject route in list)
        {
            String name = route.Content.Name;
            // A case-insensitive substring match: "red" finds "Red Valley". A search text longer
            // than the name is skipped without searching.
            if (text.Length <= name.Length && name.ToLower().IndexOf(text.ToLower()) != -1)
            {
                newPisteList.Add(route);
            }
        }
        return newPisteList;
    }

    public bool IsAnyRouteEnabled(MapActivity? activity)
    {
        // A null activity never counts as having enabled routes.
        if(!activity.HasValue)
        {
            return false;
        }
        return this.Items.Any(mo => mo.Enabled && mo.Activity == (activity ?? mo.Activity));
    }

    public void ShowAll(bool on)
    {
        foreach (RouteManagedObject route in routes){
            route.Enabled = on;
        }
    }

    private void OnActivityChange(MapActivity? currentActivity)
    {
        foreach (RouteManagedObject route in Items)
        {
            // Re-applies each route's own Enabled flag to its display after the activity changes.
            route.Show(route.Enabled);
        }
    }

    public void SaveRouteData(AssetManager assetManager, List<RouteManagedObject> routes = null)
    {
        // Saves every managed route when no list is given.
        if(routes == null)
        {
            routes = this.routes;
        }

        this.routeDataLoader.SaveAll(assetManager, routes);
    }
}
