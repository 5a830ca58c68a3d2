/*
 * Loads a map's objects from a REST server into the Terrascope managers, saves edits back, and
 * does both as Unity coroutines. LoadAll runs one loader per object kind in a fixed order. Each
 * loader fetches JSON and checks the "STATUS" response header, then empties its manager and
 * rebuilds it. Where geometry is missing or out of bounds it substitutes temporary lines or
 * points. OnObjectEdit and OnObjectDelete record changes, and SaveAll runs one saver per kind,
 * sending POST, PUT, PATCH or DELETE requests and writing server-assigned ids back into new
 * objects. Every step reports through a shared CoroutineResult, and the sequence stops at the
 * first result that is not AtlasResult.Ok.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AssemblyCSharp;
using AssemblyCSharp.Topology2;

using UnityEngine;

using ObjectEditors;


public class Atlas {
    /// <summary>
    /// Compared against WWW's "STATUS" response header; any other status line, including other 2xx
    /// codes, counts as a failed load.
    /// </summary>
    const string kWwwOkStatus = "HTTP/1.1 200 OK";
    /// <summary>
    /// Base API address produced by AtlasLoginDialog.ApiAddress in SetServer; every load and save
    /// URL is built by appending a path to it, so SetServer must run first.
    /// </summary>
    string address;
    /// <summary>
    /// Second server, used only for path segments by LoadRoads and SaveRoads; paths are appended
    /// directly, so the value must already end with a separator.
    /// </summary>
    string binnacleAddress;

    /// <summary>
    /// Typed as object because it holds both IEditableObject instances and PathSegment instances;
    /// read by FilterEdited and by the edited-only filter in SaveRoads, and cleared after a fully
    /// successful LoadAll or SaveAll.
    /// </summary>
    List<object> editedObjects = new List<object>();
    /// <summary>
    /// SaveRoutes is its only reader, and it sends deletions only for the RouteManagedObject
    /// entries.
    /// </summary>
    List<object> deletedObjects = new List<object>();

    /// <summary>
    /// Ids of the path segments that LoadRoads read from the main server; SaveRoads compares them
    /// with the current "Digitiser" segments to decide which ones to delete.
    /// </summary>
    List<string> loadedPathSegmentIds = new List<string>();

    /// <summary>
    /// Static and written only by CreateHeaders, so LoadRoads depends on CreateHeaders having run
    /// earlier in the same LoadAll call.
    /// </summary>
    private static Dictionary<string, string> binnacleHeaders;

    public Atlas() {
    }

    public void SetServer(string atlasServer, string binnacleServer) {
        // The main server string is converted by ApiAddress, while the second server string is
        // stored exactly as given.
        this.address = AtlasLoginDialog.ApiAddress(atlasServer);
        this.binnacleAddress = binnacleServer;
    }

    /// <summary>
    /// Builds the bearer header used by every WWW request and, as a side effect, resets the shared
    /// headers for the second server on each call.
    /// </summary>
    static Dictionary<string, string> CreateHeaders(string token) {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", "Bearer " + token);
        binnacleHeaders = new Dictionary<string, string>() { {"Authorization", "Basic"} };
        return headers;
    }

    public void OnObjectEdit(IEditableObject obj) {
        // The Contains check keeps each object listed once, so repeated edits of the same object
        // do not produce duplicate saves.
        if(!editedObjects.Contains(obj))
            editedObjects.Add(obj);
    }

    public void OnObjectEdit(PathSegment obj) {
        // Path segments go into the same list, which SaveRoads checks when saving edited segments
        // only.
        if(!editedObjects.Contains(obj))
            editedObjects.Add(obj);
    }

    public IEnumerable<T> FilterEdited<T>(IEnumerable<T> objects) {
        // Where is deferred, so membership is tested when the sequence is enumerated, not when
        // this method is called.
        return objects.Where(o => editedObjects.Contains(o));
    }

    public void OnObjectDelete(IEditableObject obj) {
        // Duplicates are skipped as in OnObjectEdit.
        if(!deletedObjects.Contains(obj))
            deletedObjects.Add(obj);
    }

    /// <summary>
    /// Shared signature that lets LoadAll chain loaders; each loader reports success or failure
    /// only through result.val.
    /// </summary>
    delegate IEnumerator LoadDelegate(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result);

    bool LoadRoadsAndRoutes() {
        // Roads and routes take part only when the chosen area's season is not Winter; LoadAll and
        // SaveAll both use this test, so the same kinds are loaded and saved.
        return UIMainController.instance.chosenArea.Season != MapSeason.Winter;
    }

    public IEnumerator LoadAll(string token, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        // Order of loading: zones, labels, symbols, houses, lifts, pistes, then roads and routes
        // when the season allows.
        List<LoadDelegate> loaders = new LoadDelegate[]{LoadZones, LoadLabels, LoadSymbols, LoadHouses, LoadLifts, LoadPistes}.ToList();

        if(LoadRoadsAndRoutes()) {
            loaders.Add(LoadRoads);
            loaders.Add(LoadRoutes);
        }

        // Must run before the loaders start, because this call also sets the shared headers that
        // LoadRoads reads.
        Dictionary<string, string> headers = CreateHeaders(token);

        foreach(LoadDelegate loader in loaders) {
            // Yielding the started coroutine waits for the loader to finish before its result is
            // checked; a failure stops the sequence, so earlier managers stay reloaded while later
            // ones keep their old contents.
            yield return zalvelio.StartCoroutine(loader(headers, zalvelio, mapBounds, map, result));
            if(result.val != AtlasResult.Ok)
                yield break;
        }

        result.val = AtlasResult.Ok;

        // Reached only after every loader succeeded; change tracking from before the reload is
        // dropped.
        editedObjects.Clear();
        deletedObjects.Clear();
    }

    /// <summary>
    /// Downloads the weather and info pages for the map and writes them as HTML files; the files
    /// are written only after both requests returned the OK status.
    /// </summary>
    public IEnumerator LoadInfo(string token, AtlasMap map, AssetManager assetManager, CoroutineResult<AtlasResult> result) {
        Dictionary<string, string> headers = CreateHeaders(token);

        WWW wwwWeather = new WWW(address + "maps/" + map.MapId + "/weather", null, headers);
        yield return wwwWeather;
        string status = wwwWeather.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load weather from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        WWW wwwInfo = new WWW(address + "maps/" + map.MapId + "/info", null, headers);
        yield return wwwInfo;
        status = wwwInfo.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load weather from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        result.val = AtlasResult.Ok;

        // The target folder joins the asset source path, the Content zip type name and "Info"; it
        // is created recursively so the writes below find it.
        string infoFolder = PathTools.Combine(new string[]{assetManager.GetSourcePath(), BigMapResources.ZipType.Content.ToString(), "Info"});
        PathTools.CreateDirectoryRecursive(infoFolder);
        File.WriteAllText(infoFolder + "/weather.html", wwwWeather.text);
        File.WriteAllText(infoFolder + "/info.html", wwwInfo.text);
    }

    IEnumerator LoadRoads(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        // A WWW request starts when it is constructed, so this request and the one below run at
        // the same time.
        WWW www = new WWW(address + "maps/" + map.MapId + "/path_segments", null, headers);

        string query = map.GetPolygonQuery();
        // A map without a polygon query stops here, before the second request is created; the
        // first request has already started but its response is not used.
        if(query == null) {
            result.val = new AtlasResult("Invalid map data", "Map " + map.MapId + " has no polygon (area_of_interest) defined");
            yield break;
        }

        // The second server is queried by the map polygon rather than by map id.
        WWW www2 = new WWW(binnacleAddress + "path_segments?" + query, null, binnacleHeaders);
        yield return www;

        string status = www.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load path segments from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        // This request has been running alongside the first, so this wait may finish at once.
        yield return www2;
        // Trailing spaces are trimmed from this server's status line before the comparison, unlike
        // the main server's responses.
        status = www2.responseHeaders["STATUS"].TrimEnd(new char[]{' '});
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load path segments from Binnacle", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        // Existing roads are unloaded only after both responses succeeded, so a failed fetch
        // leaves the current roads in place.
        zalvelio.RoadManager.UnloadAll();

        // Rebuilt below from main-server segments only, so SaveRoads can only delete segments that
        // came from the main server.
        loadedPathSegmentIds.Clear();

        RoadContent roadContent = new RoadContent();
        roadContent.Name = "Default";

        {
            string jsonText = www.text;
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonText);
            for(int i = 0; i < data.Count; ++i) {
                LitJson.JsonData jsonData = data[i];
                PathSegment pathSegment = jsonData.PathSegment(fromBinnacle:false);
                // A segment with no geometry gets a temporary zone line, so each segment added to
                // the content has a Line.
                if(pathSegment.Line == null)
                    pathSegment.Line = ObjectEditors.AnyObjectEditor.CreateTemporaryZoneLine();

                roadContent.AddPathSegment(pathSegment);
                loadedPathSegmentIds.Add(pathSegment.Id);
            }
        }

        {
            string jsonText = www2.text;
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonText);
            for(int i = 0; i < data.Count; ++i) {
                LitJson.JsonData jsonData = data[i];
                PathSegment pathSegment = jsonData.PathSegment(fromBinnacle:true);
                // Segments from the second server with an Unknown path type are skipped and never
                // added.
                if(pathSegment.PathType == PathType.Unknown) {
                    continue;
                }
                if(pathSegment.Line == null)
                    pathSegment.Line = ObjectEditors.AnyObjectEditor.CreateTemporaryZoneLine();
                
                roadContent.AddPathSegment(pathSegment);
            }
        }

        // All segments from both sources go in as one content named "Default"; SaveRoads reads the
        // first RoadManager item to get them back.
        zalvelio.RoadManager.Load(roadContent);

        result.val = AtlasResult.Ok;
    }

    IEnumerator LoadRoutes(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        // Both route requests start at once; both must succeed before existing routes are
        // unloaded.
        WWW wwwBikes = new WWW(address + "maps/" + map.MapId + "/bikes", null, headers);
        WWW wwwHikes = new WWW(address + "maps/" + map.MapId + "/hikes", null, headers);

        yield return wwwBikes;

        string status = wwwBikes.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load bikes from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        yield return wwwHikes;
        status = wwwHikes.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load hikes from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        zalvelio.RouteManager.UnloadAll();

        {
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(wwwBikes.text);
            // Bikes are loaded before hikes, each list built with its own content class.
            LoadRouteData<BikeRoute>(data, zalvelio, mapBounds, map);

            data = LitJson.JsonMapper.ToObject(wwwHikes.text);
            LoadRouteData<HikeRoute>(data, zalvelio, mapBounds, map);
        }

        result.val = AtlasResult.Ok;
    }

    /// <summary>
    /// Any exception during route parsing is rethrown with the whole JSON array in its message and
    /// the original exception as the inner one.
    /// </summary>
    void LoadRouteData<T>(LitJson.JsonData data, Terrascope zalvelio, Bounds mapBounds, AtlasMap map) where T : RouteContent, new() {
        try {
            LoadRouteData2<T>(data, zalvelio, mapBounds, map);
        } catch(Exception e) {
            throw new Exception("Failed to load route data from: " + data.ToJson(), e);
        }
    }

    /// <summary>
    /// For each route entry: parse content and geometry, replace absent or out-of-bounds geometry
    /// with a temporary line, load the route, then attach topology when the data has it.
    /// </summary>
    void LoadRouteData2<T>(LitJson.JsonData data, Terrascope zalvelio, Bounds mapBounds, AtlasMap map) where T : RouteContent, new() {
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            ModelLineData modelLineData;
            AtlasJsonExt.NetworkLineFixer lineFixer;
            RouteContent content = jsonData.Route<T>(out modelLineData, out lineFixer, map);

            // True only when geometry existed but failed the bounds check; a route with no
            // geometry at all gets false here, still receives a temporary line below, and can
            // still get topology.
            bool onTemporaryLine = modelLineData != null && !IsInBounds("Piste", (string)content.Name, modelLineData, mapBounds);
            if(onTemporaryLine) {
                modelLineData = null;
            }

            if(modelLineData == null) {
                Line line = ObjectEditors.AnyObjectEditor.CreateTemporaryLine();
                modelLineData = new ModelLineData(line);
                // A fresh line fixer holding only the temporary line, so any topology set up later
                // refers to that line.
                lineFixer = new AtlasJsonExt.NetworkLineFixer();
                lineFixer.AddLine(line);
            } else {
                // Filename is set from the name only when the route keeps its own geometry.
                content.Filename = (string)content.Name;
            }

            RouteManagedObject route = zalvelio.RouteManager.LoadRoute(modelLineData, content);
            LitJson.JsonData topologyData = jsonData["topology_data"];
            if(topologyData != null && !onTemporaryLine) {
                // Topology is built on the line data held by the loaded route, not on the local
                // variable.
                Topology2 topology = topologyData.SetupTopology((string)content.Name, route.GetModelLineData(false), lineFixer);
                if(topology != null)
                    route.topology = topology;
            }
        }
    }

    /// <summary>
    /// Zones are requested by map id; a duplicate name stops loading partway, and zones added
    /// before the duplicate stay loaded.
    /// </summary>
    IEnumerator LoadZones(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        WWW www = new WWW(address + "maps/" + map.MapId + "/zones", null, headers);
        yield return www;

        string status = www.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load zones from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        zalvelio.ZoneManager.UnloadAll();

        string jsonText = www.text;
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonText);
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            Line line;
            ZonePolygonDef zonePolygon = jsonData.Zone(out line);

            // After UnloadAll the manager holds only zones from this response, so this catches
            // duplicates within it; two entries named "A" load the first and fail on the second.
            if(zalvelio.ZoneManager.ManagedZones.ContainsKey(zonePolygon.Name)) {
                result.val = new AtlasResult("Unable to load zones from Atlas", "Duplicate zone names are not supported: " + zonePolygon.Name);
                yield break;
            }

            if(line == null) {
                line = ObjectEditors.AnyObjectEditor.CreateTemporaryZoneLine();
            }

            // The same Line serves as the model polygon and is wrapped as the world polygon.
            zonePolygon.ModelPolygon = line;
            zonePolygon.WorldPolygon = new WorldLine(line);
            zalvelio.ZoneManager.LoadZonePolygon(zonePolygon);
        }

        result.val = AtlasResult.Ok;
    }

    /// <summary>
    /// Symbols come from the points_of_interest endpoint; a symbol without a position is placed on
    /// a temporary point.
    /// </summary>
    IEnumerator LoadSymbols(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        WWW www = new WWW(address + "maps/" + map.MapId + "/points_of_interest", null, headers);
        yield return www;

        string status = www.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load symbols from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        zalvelio.SymbolManager.UnloadAll();

        string jsonText = www.text;
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonText);
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            Vector3? position;
            SymbolContent symbolContent = jsonData.Symbol(out position);

            if(position == null) {
                position = ObjectEditors.AnyObjectEditor.CreateTemporaryPoint();
            } else {
                // Filename is set from the name only when the symbol has a real position.
                symbolContent.Filename = (string)symbolContent.Name;
            }

            SymbolData symbolData = new SymbolData();
            symbolData.Content = symbolContent;
            // position is not null here, because a missing position was replaced above.
            symbolData.ModelPointData = new ModelPointData(position.Value);
            zalvelio.SymbolManager.Load(symbolData);
        }

        result.val = AtlasResult.Ok;
    }

    /// <summary>
    /// Labels follow the same duplicate-name rule as zones, stopping at the first repeated name.
    /// </summary>
    IEnumerator LoadLabels(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        WWW www = new WWW(address + "maps/" + map.MapId + "/labels", null, headers);
        yield return www;

        string status = www.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load labels from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        zalvelio.LabelManager.UnloadAll();

        string jsonText = www.text;
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonText);
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            MapLabel label = jsonData.Label();

            if(zalvelio.LabelManager.ManagedLabels.ContainsKey(label.Name)) {
                result.val = new AtlasResult("Unable to load labels from Atlas", "Duplicate label names are not supported: " + label.Name);
                yield break;
            }

            if(label.WorldLocation == null) {
                // A label without a world location gets a temporary world point.
                label.WorldLocation = ObjectEditors.AnyObjectEditor.CreateTemporaryWorldPoint();
            }

            zalvelio.LabelManager.LoadLabel(label);
        }

        result.val = AtlasResult.Ok;
    }

    IEnumerator LoadHouses(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        zalvelio.HouseManager.UnloadAll();
        result.val = AtlasResult.Ok;
        yield break;
    }

    /// <summary>
    /// Lifts whose geometry is missing or fails the bounds check are loaded on a temporary line
    /// instead.
    /// </summary>
    IEnumerator LoadLifts(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        WWW www = new WWW(address + "maps/" + map.MapId + "/lifts", null, headers);
        yield return www;

        string status = www.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load lifts from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        zalvelio.LiftManager.UnloadAll();

        string jsonText = www.text;
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonText);
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            ModelLineData modelLineData;
            LiftContent liftContent = jsonData.Lift(out modelLineData);

            if(modelLineData != null && !IsInBounds("Lift", (string)liftContent.Name, modelLineData, mapBounds)) {
                modelLineData = null;
            }

            bool realLift = false;
            if(modelLineData == null) {
                Line line = ObjectEditors.AnyObjectEditor.CreateTemporaryLine();
                modelLineData = new ModelLineData(line);
            } else {
                liftContent.Filename = (string)liftContent.Name;
                realLift = true;
            }

            LiftManagedObject lift = zalvelio.LiftManager.LoadLift(modelLineData, liftContent);
            // UpdateLine runs only for lifts that kept their own geometry, not for temporary
            // lines.
            if(realLift)
                lift.UpdateLine();
        }

        result.val = AtlasResult.Ok;
    }

    // Lines can only contain points which are within the bounds of the map geometry.
    // Returns a bool indicating whether the modelLineData is valid.
    public static bool IsInBounds(string objectType, string objectName, ModelLineData modelLineData, Bounds mapBounds) {
        // Bounds is a struct passed by value, so the caller's bounds do not change; growing the
        // vertical extent by 100000 above and below makes height practically irrelevant, e.g. a
        // centre height of 0 with extent 50 now covers -100050 to 100050.
        mapBounds.extents += Vector3.up * 100000.0f;
        // Every point of every line is counted, for the warning text such as "3 (out of 40)".
        int totalPoints = 0;
        int outOfBoundsPoints = 0;
        foreach(var line in modelLineData.Lines) {
            foreach(var p in line.Points) {
                totalPoints++;
                if(!mapBounds.Contains(p))
                    outOfBoundsPoints++;
            }
        }

        if(outOfBoundsPoints > 0)
            Debug.LogWarning(objectType + " " + objectName + " has " + outOfBoundsPoints + " (out of " + totalPoints + ") points which are out of bounds. It will be discarded.");

        // A single point outside rejects the whole object, while an object with no points passes.
        return outOfBoundsPoints == 0;
    }

    IEnumerator LoadPistes(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result) {
        // Both piste sets are emptied before either request, then freerides load first and pistes
        // load only if freerides succeeded.
        zalvelio.PisteManager.UnloadAll(true);
        zalvelio.PisteManager.UnloadAll(false);

        yield return zalvelio.StartCoroutine(LoadPistes(headers, zalvelio, mapBounds, map, result, true));
        if(result.val != AtlasResult.Ok)
            yield break;
        yield return zalvelio.StartCoroutine(LoadPistes(headers, zalvelio, mapBounds, map, result, false));
    }

    IEnumerator LoadPistes(Dictionary<string, string> headers, Terrascope zalvelio, Bounds mapBounds, AtlasMap map, CoroutineResult<AtlasResult> result, bool offPistes) {
        // The Europe region flag is passed to piste parsing and again to piste JSON when saving.
        bool euroMap = zalvelio.TerrainManager.MapMetaData.Region == Region.Europe;

        // The flag selects the endpoint: "/freerides" for off-pistes, "/pistes" otherwise.
        WWW www = new WWW(address + "maps/" + map.MapId + (offPistes ? "/freerides" : "/pistes"), null, headers);
        yield return www;

        string status = www.responseHeaders["STATUS"];
        if(status != kWwwOkStatus) {
            result.val = new AtlasResult("Unable to load pistes from Atlas", "Status: " + status);
            result.val.SetHttpStatus(status);
            yield break;
        }

        string json = www.text;
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(json);
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            ModelLineData modelLineData;
            AtlasJsonExt.NetworkLineFixer lineFixer;
            PisteContent pisteContent = jsonData.Piste(euroMap, offPistes, out modelLineData, out lineFixer);

            // Same meaning as in LoadRouteData2: true only when existing geometry failed the
            // bounds check, which also blocks topology setup below.
            bool onTemporaryLine = modelLineData != null && !IsInBounds("Piste", (string)pisteContent.Name, modelLineData, mapBounds);
            if(onTemporaryLine) {
                modelLineData = null;
            }

            if(modelLineData == null) {
                Line line = ObjectEditors.AnyObjectEditor.CreateTemporaryLine();
                modelLineData = new ModelLineData(line);
                lineFixer = new AtlasJsonExt.NetworkLineFixer();
                lineFixer.AddLine(line);
            } else {
                pisteContent.Filename = (string)pisteContent.Name;
            }

            // The type must match the list being loaded: freeride entries must be OffPiste and
            // piste entries must not be; for example, a Red entry in the freeride response becomes
            // Unknown, and an OffPiste entry in the piste response becomes Blue.
            if((pisteContent.PisteType == PisteType.OffPiste) != offPistes) {
                PisteType correctedType = offPistes ? PisteType.Unknown : PisteType.Blue;
                Debug.LogError("Found unexpected type (" + pisteContent.PisteType + ") while loading " + (offPistes ? "offPistes" : "pistes") + ". It will be reset to: " + correctedType);
                pisteContent.PisteType = correctedType;
            }

            // The offPistes flag tells the manager which of its two lists receives the piste.
            PisteManagedObject piste = zalvelio.PisteManager.LoadPiste(modelLineData, pisteContent, offPistes);
            LitJson.JsonData topologyData = jsonData["topology_data"];
            if(topologyData != null && !onTemporaryLine) {
                Topology2 topology = topologyData.SetupTopology((string)pisteContent.Name, piste.GetModelLineData(false), lineFixer);
                if(topology != null)
                    piste.topology = topology;
            }
        }

        result.val = AtlasResult.Ok;
    }

    delegate IEnumerator SaveDelegate(AtlasSaveArgs args);

    public IEnumerator SaveAll(string token, Terrascope zalvelio, AtlasMap map, bool saveEditedOnly, CoroutineResult<AtlasResult> result) {
        // Lifts are saved before pistes, so new lifts already have server ids when SavePistes
        // turns lift names into lift ids.
        List<SaveDelegate> savers = new SaveDelegate[]{SaveLifts, SavePistes, SaveZones, SaveLabels, SaveSymbols}.ToList();

        if(LoadRoadsAndRoutes()) {
            savers.Add(SaveRoads);
            savers.Add(SaveRoutes);
        }

        // The arguments carry the caller's result object, so each saver's outcome is visible to
        // the check below.
        AtlasSaveArgs args = new AtlasSaveArgs(token, zalvelio, map, saveEditedOnly, result);
        foreach(SaveDelegate saver in savers) {
            yield return zalvelio.StartCoroutine(saver(args));
            // The first failure is logged and stops the sequence; edit and delete tracking is kept
            // for a retry.
            if(result.val != AtlasResult.Ok) {
                string e = result.val.ToString();
                Debug.LogError(e);
                yield break;
            }
        }

        result.val = AtlasResult.Ok;

        // Tracking is cleared only after every saver succeeded.
        editedObjects.Clear();
        deletedObjects.Clear();
    }
    /// <summary>
    /// Sends an authenticated DELETE to the object address plus id; success means no exception and,
    /// when a response arrived, status 204.
    /// </summary>
    static IEnumerator DeleteObject(string token, string objectAddress, string objectType, string id, CoroutineResult<AtlasResult> result) {
        HTTP.Request request = new HTTP.Request("DELETE", objectAddress + "/" + id);
        request.headers.Add("Authorization", "Bearer " + token);
        yield return request.Send();

        result.val = AtlasResult.Ok;
        if(request.exception != null || (request.response != null && request.response.status != 204)) {
            result.val = new AtlasResult("Unable to delete " + objectType + " with id " + id + " from Altas",
                request.exception != null ? "Status: " + request.exception.Message : ("HTTP status: " + (request.response != null ? request.response.status.ToString() : "Unknown")));
        }
    }

    /// <summary>
    /// New objects are POSTed to the collection address, existing ones PUT to address plus id;
    /// anything other than status 200 fails, and the error carries the response text and the
    /// request body.
    /// </summary>
    static IEnumerator SaveObject(string token, string objectAddress, string objectType, string id, LitJson.JsonData json, bool isNew, CoroutineResult<AtlasResult> result) {
        HTTP.Request request;

        if(isNew) {
            request = new HTTP.Request("POST", objectAddress + "", json.Bytes());
        } else {
            request = new HTTP.Request("PUT", objectAddress + "/" + id, json.Bytes());
        }

        request.headers.Add("Authorization", "Bearer " + token);
        request.headers.Add("Content-Type", "application/json");
        yield return request.Send();

        result.val = AtlasResult.Ok;
        if(request.exception != null || request.response.status != 200) {
            result.val = new AtlasResult("Unable to save " + objectType + " to Altas", 
                request.exception != null ? "Status: " + request.exception.Message : ("HTTP status: " + request.response.status + "\nText: \n" + request.response.Text));
            result.val.SetData(request, json.ToJson());
        } else if(isNew) {
            // For a new object the server's reply must hold an integer "id", which is stored as
            // text, e.g. {"id": 57} gives Id "57".
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(request.response.Text);
            result.val.Id = data.Int("id").ToString();
        }
    }

    /// <summary>
    /// Picks the JSON builder from the object's runtime type, with each type taking its own flags;
    /// pistes also need the Europe region flag, and an unmatched type is logged and gives null.
    /// </summary>
    static LitJson.JsonData GenerateJson(Terrascope zalvelio, IEditableObject o, bool isNew, int areaId, bool saveEditableFieldsOnly) {
    
        if(o is ZoneManagedObject) {
            return((ZoneManagedObject)o).Json(isNew, areaId);
        }
        if(o is SymbolManagedObject) {
            return((SymbolManagedObject)o).Json(isNew, areaId, saveEditableFieldsOnly, false);
        }
        if(o is LabelManagedObject) {
            return((LabelManagedObject)o).Json(isNew, areaId);
        }
        if(o is LiftManagedObject) {
            return((LiftManagedObject)o).Json(isNew, areaId, saveEditableFieldsOnly);
        }
        if(o is PisteManagedObject) {
            PisteManagedObject piste = (PisteManagedObject)o;
            bool euroMap = zalvelio.TerrainManager.MapMetaData.Region == Region.Europe;
            return piste.Json(euroMap, isNew, areaId, saveEditableFieldsOnly, true);
        }
        if(o is RouteManagedObject) {
            return ((RouteManagedObject)o).Json(isNew, areaId, saveEditableFieldsOnly, false, true);
        }

        Debug.LogError("Unexpected type: " + o.GetType().Name);
        return null;
    }

    /// <summary>
    /// An object counts as new when its id is null or empty; symbols, pistes and lifts also count
    /// as new when the id is not an integer, so "temp-3" is new for a lift but existing for a zone.
    /// </summary>
    static bool IsNew<T, C>(T managedObject) where T : IHasContent<C> where C : IContent {
        string id = managedObject.Content.Id;
        bool isNew = string.IsNullOrEmpty(id);
        if(!isNew) {
            if(managedObject is SymbolManagedObject || managedObject is PisteManagedObject || managedObject is LiftManagedObject) {
                int id2;
                isNew = !int.TryParse(id, out id2);
            }
        }
        return isNew;
    }

    /// <summary>
    /// Saves each object one at a time, stopping at the first failure and writing back
    /// server-assigned ids for new objects.
    /// </summary>
    IEnumerator SaveObjects<T, C>(AtlasSaveArgs args, IEnumerable<T> objects, string atlasAddress, bool saveNewObjects) where T : IHasContent<C>, IEditableObject where C : IContent {
        if(args.saveEditedOnly)
            objects = FilterEdited<T>(objects);

        // Set before the loop so any exit before the end leaves a failure; it is replaced with Ok
        // only after every object is saved.
        args.result.val = new AtlasResult("Unable to save", typeof(T).ToString());
        foreach(T o in objects) {
            bool isNew = IsNew<T, C>(o);
            if(isNew && !saveNewObjects) {
                continue;
            }

            int areaId = args.map.GetDefaultAreaId();
            // The edited-only flag is also passed as the editable-fields-only flag, so edited-only
            // saves send only editable fields.
            LitJson.JsonData json = GenerateJson(args.terrascope, o, isNew, areaId, args.saveEditedOnly);
            string id = o.Content.Id;
            CoroutineResult<AtlasResult> result = new CoroutineResult<AtlasResult>();
            // The address suffix doubles as the object type shown in error messages.
            yield return args.terrascope.StartCoroutine(SaveObject(args.token, address + atlasAddress, atlasAddress, id, json, isNew, result));
            if(result.val != AtlasResult.Ok) {
                args.result.val = result.val;
                yield break;
            }

            if(isNew) {
                C content = o.Content;
                // The server-assigned id is stored on the content, so a later save of the same
                // object sends a PUT instead of another POST.
                content.Id = result.val.Id;
            }
        }
                    
        args.result.val = AtlasResult.Ok;   
    }

    public static bool IsBinnacle(PathSegment ps) {
        // Segments whose Source is "osm" are saved to the second server; all others go to the main
        // server.
        return ps.Source == "osm";
    }

    IEnumerator SaveRoads(AtlasSaveArgs args) {
        // Takes the first road content, which LoadRoads loads as the single "Default" content
        // holding every segment.
        IEnumerable<PathSegment> pathSegments = args.terrascope.RoadManager.Items.First().Content.PathSegments;
        List<string> atlasPathSegmentIds = pathSegments.Where(p => p.Source == "Digitiser").Select(p => p.Id).ToList();
        // Loaded main-server ids that no longer appear among "Digitiser" segments are deleted;
        // loaded [a, b, c] with current [a, c] deletes b.
        string[] deletedPathSegmentIds = loadedPathSegmentIds.Where(p => !atlasPathSegmentIds.Contains(p)).ToArray();

        CoroutineResult<AtlasResult> result = new CoroutineResult<AtlasResult>();
        foreach(string deletedId in deletedPathSegmentIds) {
            yield return args.terrascope.StartCoroutine(DeleteObject(args.token, address + "path_segments", "Path segment", deletedId, result));
            if(result.val != AtlasResult.Ok) {
                args.result.val = result.val;
                yield break;
            }
        }
        loadedPathSegmentIds.Clear(); // Clear the list here. The items might be saved twice(because they are edited), but their Ids are the new Ids after the first save. Thus, no need to delete them twice.

        if(args.saveEditedOnly)
            pathSegments = pathSegments.Where(o => string.IsNullOrEmpty(o.Id) || editedObjects.Contains(o));

        foreach(PathSegment o in pathSegments) {
            bool isNew = string.IsNullOrEmpty(o.Id);
            bool binnacle = IsBinnacle(o);

            // The flag selects the JSON layout for the target server.
            LitJson.JsonData json = o.Json(isNew, binnacle);
            if(binnacle) {
                HTTP.Request request;
                if(isNew) {
                    request = new HTTP.Request("POST", binnacleAddress + "path_segments", json.Bytes());
                } else {
                    request = new HTTP.Request("PATCH", binnacleAddress + "path_segments/" + o.Id, json.Bytes());
                }
                request.headers.Add("Authorization", "Basic");
                request.headers.Add("Content-Type", "application/json");
                yield return request.Send();

                // The second server must answer with status 303 exactly; any other status or an
                // exception stops the save with the request and body attached.
                if(request.exception != null || request.response.status != 303) {
                    args.result.val = new AtlasResult("Unable to save path_segment to Binnacle",
                        request.exception != null ? "Status: " + request.exception.Message : ("HTTP status: " + request.response.status + "\nText: \n" + request.response.Text));
                    args.result.val.SetData(request, json.ToJson());
                    yield break;
                }

                // Parse the path_segment id out of the text, which is an URL ending in:
                // path_segments/the-id.json
                if(isNew) {
                    string text = request.response.Text;
                    // For a reply ending in "path_segments/42.json", start points just past the
                    // last '/' and end at the last '.', giving the id "42".
                    int start = text.LastIndexOf('/') + 1;
                    int end = text.LastIndexOf('.');
                    o.Id = text.Substring(start, end - start);
                }
            } else {
                // Main-server segments use the shared SaveObject path, reusing the result object
                // from the deletions.
                yield return args.terrascope.StartCoroutine(SaveObject(args.token, address + "path_segments", "path segment", o.Id, json, isNew, result));
                if(result.val != AtlasResult.Ok) {
                    args.result.val = result.val;
                    yield break;
                }

                if(isNew) {
                    o.Id = result.val.Id;
                }
            }
        }

        args.result.val = AtlasResult.Ok;
    }

    IEnumerator SaveRoutes(AtlasSaveArgs args) {
        // Deletions are sent only for routes; the endpoint is the content type in lower case plus
        // "s", so a type named Bike maps to "bikes".
        IEnumerable<RouteManagedObject> deletedRoutes = deletedObjects.OfType<RouteManagedObject>();
        foreach(RouteManagedObject route in deletedRoutes) {
            string routeType = route.Content.Type.ToString().ToLower() + "s";
            CoroutineResult<AtlasResult> result = new CoroutineResult<AtlasResult>();
            yield return args.terrascope.StartCoroutine(DeleteObject(args.token,
                address + routeType, routeType, route.Content.Id, result));
            if(result.val != AtlasResult.Ok) {
                args.result.val = result.val;
                yield break;
            }
        }

        // Bike routes are saved before hike routes, split by content class, and hikes are skipped
        // if bikes fail.
        yield return args.terrascope.StartCoroutine(SaveObjects<RouteManagedObject, RouteContent>(args,
            args.terrascope.RouteManager.Items.Where(i => i.Content is BikeRoute), "bikes", saveNewObjects:true));
        if(args.result.val != AtlasResult.Ok)
            yield break;
        yield return args.terrascope.StartCoroutine(SaveObjects<RouteManagedObject, RouteContent>(args,
            args.terrascope.RouteManager.Items.Where(i => i.Content is HikeRoute), "hikes", saveNewObjects:true));
    }

    IEnumerator SaveZones(AtlasSaveArgs args) {
        // Zones are saved from the manager's name-keyed dictionary values.
        yield return args.terrascope.StartCoroutine(SaveObjects<ZoneManagedObject, ZonePolygonDef>( args, args.terrascope.ZoneManager.ManagedZones.Values, "zones", saveNewObjects:true));
    }

    IEnumerator SaveSymbols(AtlasSaveArgs args) {        
        // Symbols go to the same points_of_interest endpoint they are loaded from.
        yield return args.terrascope.StartCoroutine(SaveObjects<SymbolManagedObject, SymbolContent>(args, args.terrascope.SymbolManager.Items, "points_of_interest", saveNewObjects:true));
    }

    IEnumerator SaveLabels(AtlasSaveArgs args) {   
        // Labels are saved from the manager's name-keyed dictionary values.
        yield return args.terrascope.StartCoroutine(SaveObjects<LabelManagedObject, MapLabel>(args, args.terrascope.LabelManager.ManagedLabels.Values, "labels", saveNewObjects:true));
    }

    static Dictionary<IContent, string> GatherOldIds<T, U>(List<T> managedObjects) where T : IHasContent<U> where U : IContent {
        Dictionary<IContent, string> oldIds = new Dictionary<IContent, string>();
        foreach(T managedObject in managedObjects) {
            oldIds.Add(managedObject.Content, managedObject.Content.Id);
        }

        return oldIds;
    }

    static void RemapExternalIds<T, U>(List<T> managedObjects, Dictionary<IContent, string> oldIds, string fileName) where T : IHasContent<U> where U : IContent {
        if(AssetManager.Instance.SelectedArea == "Tignes") {
            string externalIdMapPath = AssetManager.Instance.GetSelectedAreaMapObjectsPath() + "/" + fileName;
            List<KeyValuePair<string, string>> externalIdMap = AssetManager.LoadXmlSerializedAsset<List<KeyValuePair<string, string>>>(externalIdMapPath, LogLevel.Error);

            // Save lifts with old and new ids to later be manually integrated with client db
            List<KeyValuePair<string, string>> remappedExternalIds = new List<KeyValuePair<string, string>>();
            foreach(T managedObject in managedObjects) {
                string oldId = oldIds[managedObject.Content];
                string externalId = externalIdMap.Find(m => m.Key == oldId).Value;
                remappedExternalIds.Add(new KeyValuePair<string, string>(managedObject.Content.Id, externalId));
            }
            AssetManager.SaveAsXml(remappedExternalIds, PathTools.GetFilePathWithoutExtension(externalIdMapPath) + "-new.xml");
        }
    }

    IEnumerator SaveLifts(AtlasSaveArgs args) {
        // Runs first in SaveAll, so pistes saved afterwards can refer to the lifts' new ids.
        yield return args.terrascope.StartCoroutine(SaveObjects<LiftManagedObject, LiftContent>(args, args.terrascope.LiftManager.Lifts, "lifts", saveNewObjects:true));
    }

    IEnumerator SavePistes(AtlasSaveArgs args) {
        // Freerides are saved before pistes, and pistes are skipped if freerides fail.
        yield return args.terrascope.StartCoroutine(SavePistes(args, offPistes:true));
        if(args.result.val != AtlasResult.Ok)
            yield break;
        yield return args.terrascope.StartCoroutine(SavePistes(args, offPistes:false));
    }

    IEnumerator SavePistes(AtlasSaveArgs args, bool offPistes) {
        Terrascope zalvelio = args.terrascope;

        // A copy of the manager's list, so the lift-id pass and SaveObjects both work on the same
        // set of pistes.
        IEnumerable<PisteManagedObject> allPistes = new List<PisteManagedObject>(offPistes ? zalvelio.PisteManager.OffPistes : zalvelio.PisteManager.Pistes);

        foreach(PisteManagedObject piste in allPistes) {
            bool isNew = IsNew<PisteManagedObject, PisteContent>(piste);
            // Lift references are rebuilt only for new pistes during a full save; edited-only
            // saves send the LiftIds the piste already has.
            if(isNew && !args.saveEditedOnly) {
                PisteContent content = piste.Content;
                // A new piste should hold no lift ids yet; any found are logged and dropped, so
                // the list comes only from the lift names.
                if(content.LiftIds.Count != 0) {
                    Debug.LogError("Expected to find 0 LiftIds, but found " + content.LiftIds.Count + " on piste " + piste.GetName());
                    content.LiftIds.Clear();
                }
                if(!string.IsNullOrEmpty(content.Lifts)) {
                    // The names are split on commas and trimmed, so "Alpha, Beta" looks up "Alpha"
                    // and "Beta"; unknown names and lifts with no id are logged and skipped.
                    string[] lifts = content.Lifts.Split(new char[]{','});
                    foreach(string liftName in lifts) {
                        LiftManagedObject lift = zalvelio.LiftManager.GetLiftByName(liftName.Trim());
                        if(lift == null) {
                            string liftNames = string.Join(", ", zalvelio.LiftManager.Lifts.Select(x => x.GetName()).ToArray());
                            Debug.LogError("Failed to find lift by name: " + liftName + " for " + (offPistes ? "off" : string.Empty) + "piste " + piste.GetName() + ". Lift Names: " + liftNames);
                            continue;
                        }
                        if(string.IsNullOrEmpty(lift.Content.Id))
                            Debug.LogError("Lift " + lift.GetName() + " id is empty or null");
                        else
                            content.LiftIds.Add(lift.Content.Id);
                    }
                }
            }
        }

        string pisteAddress = offPistes ? "freerides" : "pistes";
        yield return zalvelio.StartCoroutine(SaveObjects<PisteManagedObject, PisteContent>(args, allPistes, pisteAddress, saveNewObjects:true));
    }



    /// <summary>
    /// Downloads the list of maps and selects the one whose "parse_id" matches the area id, passing
    /// the map and the status back through the two result objects.
    /// </summary>
    public IEnumerator LoadCurrentMapID(string token, FPArea area, CoroutineResult<AtlasMap> map, CoroutineResult<AtlasResult> result) {
        Dictionary<string, string> headers = CreateHeaders(token);
        WWW www = new WWW(address + "maps", null, headers);
        yield return www;

        // A transport error or a status other than OK fails; the status header is checked for
        // presence before it is attached, because it can be absent.
        if(www.error != null || www.responseHeaders["STATUS"] != kWwwOkStatus) {
            result.val = new AtlasResult("Failed to load list of maps", www.error);
            if(www.responseHeaders.ContainsKey("STATUS"))
                result.val.SetHttpStatus(www.responseHeaders["STATUS"]);
            Debug.LogError(result.val.ToString());
            yield break;
        }

        LitJson.JsonData data = LitJson.JsonMapper.ToObject(www.text);
        for(int i = 0; i < data.Count; ++i) {
            LitJson.JsonData jsonData = data[i];

            string parseId = jsonData.String("parse_id");
            // The first entry whose "parse_id" equals the area id exactly wins, and the search
            // ends there.
            if(parseId == area.Id) {
                map.val = new AtlasMap(jsonData);
                result.val = AtlasResult.Ok;
                yield break;
            }         
        }

        // When no entry matches, the whole response is logged and placed in the error for
        // diagnosis.
        Debug.LogError("Failed to find ID for map " + area.Name + " " + area.Id + ", JSON: \n" + www.text);
        result.val = new AtlasResult("Failed to find ID for map " + area.Name + " " + area.Id, "JSON: " + www.text);
    }
}
