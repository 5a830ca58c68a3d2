/*
 * Holds a bike, hike or climb route on the map, built from a RouteContent and the line data it is
 * loaded with. LoadRoute must run before any drawing or unloading, because it sets the renderer,
 * content and lines and then builds or clones the topology. Enabled, done and loved states are
 * kept in UserSettings rather than on the object. Setting Enabled redraws the lines, but they are
 * shown only when the app's current activity matches the route's activity. Line colour, border and
 * width come from the route-colour config entry for the route's grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using AssemblyCSharp;

public class RouteManagedObject : NetworkManagedObject, IHasContent<RouteContent>, IShow
{
    /// <summary>
    /// This is static and shared by all routes.
    /// </summary>
    private static RouteColorsConfig routeColors = CurrentApplicationInfo.GetRouteColors();
    
    private List<GameObject> startSpheres = new List<GameObject>();
    /// <summary>
    /// When set, AddLine draws new lines in yellow.
    /// </summary>
    private bool isHighlighted = false;
    /// <summary>
    /// When set, LoadTopology builds a new topology instead of cloning the one supplied.
    /// </summary>
    private bool rebuildTopology = false;

    public RouteContent Content { get; set; }

    public override DalvolixContent DalvolixContent
    {
        get { return Content; }
    }

    /// <summary>
    /// Routes are ordered by grade, then by uppercased name. For example, grades 2 and 1 give 1, so
    /// a sorts after b; equal grades with names "alpha" and "Beta" compare "ALPHA" with "BETA",
    /// which is negative.
    /// </summary>
    public static int SortByTypeAndName(RouteManagedObject a, RouteManagedObject b)
    {
        int gradeSort = (int) a.Content.Grade - (int) b.Content.Grade;
        return gradeSort == 0
            ? string.Compare(a.Content.Name.ToUpper(), b.Content.Name.ToUpper())
            : gradeSort;
    }

    public RouteManagedObject() { }
    
    public override string GetName()
    {
        return Content.Name;
    }

    public MapActivity Activity
    {
        get
        {
            switch (Content.Type)
            {
                case RouteType.Bike:
                    return MapActivity.Bike;
                case RouteType.Hike:
                    return MapActivity.Hike;
                case RouteType.Climb:
                    return MapActivity.Climb;
            }

            // An unrecognised route type is logged and treated as Bike.
            Debug.LogError("Unknown type: " + Content.Type);
            return MapActivity.Bike;
        }
    }

    public bool Enabled
    {
        // The setting is keyed by route name, so routes with the same name share one enabled
        // state.
        get { return UserSettings.GetRouteEnabled(GetName()); }
        set
        {
            UserSettings.SetRouteEnabled(GetName(), value);
            // Storing the setting also redraws the lines, which ShowLines may still hide.
            ShowLines(value);
        }
    }

    public bool DoneIt
    {
        // This is keyed by activity name and content id, so each route has separate done and loved
        // flags per activity.
        get { return UserSettings.GetSkiedIt(Activity.ToString(), Content.Id); }
        set { UserSettings.SetSkiedIt(Activity.ToString(), Content.Id, value); }
    }
    
    public bool LovedIt
    {
        get { return UserSettings.GetLovedIt(Activity.ToString(), Content.Id); }
        set { UserSettings.SetLovedIt(Activity.ToString(), Content.Id, value); }
    }

    public void Show(bool on = true)
    {
        Enabled = on;
    }

    /// <summary>
    ///   Converts a String to a Guid format that is the same forever, and doesn't need roaming in User Settings because it's deterministic
    /// </summary>
    public static Guid StringToGuid(string src)
    {
        // The same string always hashes to the same SHA-1 digest. Its 20 bytes are cut to the
        // first 16 to fill a Guid, and a null string makes GetBytes throw.
        var srcAsBytes = Encoding.UTF8.GetBytes(src);

        var hash = new System.Security.Cryptography.SHA1CryptoServiceProvider().ComputeHash(srcAsBytes);
        Array.Resize(ref hash, 16);	// A Guid takes 16 bytes, discarding the rest

        return new Guid(hash);
    }

    private void ShowLines(bool on)
    {
        var activity = Terrascope.Instance.CurrentActivity;
        // The requested state is overridden to hidden when there is no current activity or it
        // differs from the route's. For example, enabling a Hike route while Bike is current keeps
        // the setting true but leaves the lines hidden.
        if (activity != Activity || activity == null)
        {
            on = false;
        }
        ShowAllLines(on);
    }

    public override bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance)
    {
        return SelectableObjectHelper.IsWithinDistance(Content.Name, Enabled, smoothLines.Select(kv => kv.Value), ref distance, ref selectedLineSectionGuid, target, thresholdDistance, out minimumDistance);
    }

    public void UnloadRoute()
    {
        // This assumes a loaded topology: calling it before LoadRoute, or twice, dereferences a
        // null topology.
        topology.Unload();
        topology = null;
        foreach (var line in lines)
        {
            line.ClearPointMarkers();
        }
        ShowAllLines(false);
    }

    public void LoadRoute(RoadLineRenderer renderer, ModelLineData modelLineData, RouteContent content)
    {
        lineRenderer = renderer;
        Content = content;
        lines = modelLineData.Lines;

        // The topology is built last because it is constructed from this object and Content, which
        // must already be set.
        LoadTopology(modelLineData.Topology);
    }

    private void LoadTopology(AssemblyCSharp.Topology2.Topology2 topo)
    {
        if (topo == null || rebuildTopology)
        {
            topology = new AssemblyCSharp.Topology2.Topology2(this, Content);
        }
        else
        {
            topology = topo.Clone();
            // The clone is initialised with this route and its content, and both branches are
            // validated.
            topology.Initialize(this, Content);
        }
        topology.Validate();
    }

    public override string Dump()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(LocalizationUtils.PropName(Content.Name));

        return sb.ToString();
    }

    public override IPopUp GetPopUp()
    {
        IPopUp pu = Terrascope.Instance.RouteManager.PopUp;
        pu.Init(this);
        return pu;
    }

    public override Color GetColour(bool highlight)
    {
        RouteColorsConfig.RouteColor setting = routeColors.GetByGrade(Content.Grade);
        // A highlighted route is yellow; otherwise it uses the line colour configured for its
        // grade.
        return highlight ? Color.yellow : setting.lineColor;
    }

    protected override void AddLine(Line smoothLine)
    {
        RouteColorsConfig.RouteColor setting = routeColors.GetByGrade(Content.Grade);

        // The cast throws if LineRenderer is not a RoadLineRenderer, as LoadRoute normally
        // provides.
        RoadLineRenderer rlr = (RoadLineRenderer)LineRenderer;

        rlr.AddLine(
            smoothLine.Uid,
            smoothLine.Points,
            isHighlighted ? Color.yellow : setting.lineColor,
            setting.borderColor,
            1e7f,                                   // never fade; fade settings are irrelevant
            2e7f,
            setting.lineWidth * RoadManagedObject.kLineWidthScale,
            setting.lineTexture);
    }
}
