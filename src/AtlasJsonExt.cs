/*
 * Converts between LitJson JsonData trees and the map's domain objects (path segments, routes,
 * zones, symbols, labels, lifts and pistes), in both directions. Small typed getters return null
 * when a key is missing or has another JSON type, and the object readers are built on them.
 * Content readers fill shared fields through DalvolixContentBase before their own fields, and
 * content writers start from the private Json(DalvolixContent) overload. Multi-line geometry is
 * read into ModelLineData together with a NetworkLineFixer that records which server lines were
 * dropped, so SetupTopology can later map server line indices onto model line indices.
 * FillModelLineData writes the coordinates and topology overrides back in one shared order. The
 * static flags UseLocalCoordinates and UseSmoothedLines are shared state that change every later
 * write.
 */
#define DALVOLIX_DEV

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AssemblyCSharp;
using Topology2 = AssemblyCSharp.Topology2;
using UnityEngine;
using JsonData = LitJson.JsonData;

/// <summary>
/// This is an "Atlas Json" class, which means a class that helps to store or resolve objects that exist within an "Atlas Document".
/// 
/// <seealso cref="AtlasJsonExt"/>
/// </summary>
public static class AtlasJsonExt
{
    #region Stuff

    /// <summary>
    /// When true, line and symbol writers emit raw model-space Vector3 values instead of converting
    /// to world points, and the label writer converts its world point into model space. Being
    /// static, it affects every write made after it is set.
    /// </summary>
    public static bool UseLocalCoordinates = false;

    /// <summary>
    /// Importance given to a symbol whose json has no integer "display_weight".
    /// </summary>
    public const int kDefaultSymbolImportance = 5;

    /// <summary>
    /// Selects managedLift.Line instead of managedLift.DigitisedLine when a lift is written.
    /// </summary>
    public static bool UseSmoothedLines;

    #endregion

    #region Apply

    #region Basic

    /// <summary>
    /// Returns null when the key is absent, its value is null, or it is not a JSON boolean. Other
    /// types are not converted, so a string "true" or the number 1 also gives null.
    /// </summary>
    public static bool? Bool(this LitJson.JsonData json, string name)
    {
        return json.Keys.Contains(name) && json[name] != null && json[name].IsBoolean ? (bool?)(bool)json[name] : null;
    }

    /// <summary>
    /// Accepts only values LitJson holds as int. A number it holds as long or double, such as 3.0,
    /// gives null, as does a missing key.
    /// </summary>
    public static int? Int(this LitJson.JsonData json, string name)
    {
        return json.Keys.Contains(name) && json[name] != null && json[name].IsInt ? (int?)(int)json[name] : null;
    }

    /// <summary>
    /// Accepts only values LitJson holds as double. An integer literal such as 5 fails IsDouble and
    /// gives null, so whole-number coordinates read as null.
    /// </summary>
    public static double? Double(this LitJson.JsonData json, string name)
    {
        return json.Keys.Contains(name) && json[name] != null && json[name].IsDouble ? (double?)(double)json[name] : null;
    }

    /// <summary>
    /// Positional variant for arrays. There is no bounds check, so callers pass indices they expect
    /// to exist.
    /// </summary>
    public static double? Double(this LitJson.JsonData json, int index)
    {
        return json[index] != null && json[index].IsDouble ? (double?)(double)json[index] : null;
    }

    /// <summary>
    /// Narrows the double to float, so precision beyond float is lost. It returns null under the
    /// same rules as Double(json, index).
    /// </summary>
    public static float? Float(this LitJson.JsonData json, int index)
    {
        double? doubleVal = Double(json, index);
        return doubleVal != null ? (float?)doubleVal.Value : null;
    }

    /// <summary>
    /// Same as the index variant, keyed by name, with the null rules of Double(json, name).
    /// </summary>
    public static float? Float(this LitJson.JsonData json, string name)
    {
        double? doubleVal = Double(json, name);
        return doubleVal != null ? (float?)doubleVal.Value : null;
    }

    /// <summary>
    /// Gives null for a missing key, a null value or a non-string value. Numbers are not turned
    /// into text.
    /// </summary>
    public static string String(this LitJson.JsonData json, string name)
    {
        return json.Keys.Contains(name) && json[name] != null && json[name].IsString ? (string)json[name] : null;
    }

    /// <summary>
    /// Always returns a new MultiLangString, even when the key is missing, and stores whatever
    /// String returned under "EN", possibly null.
    /// </summary>
    public static MultiLangString MultiString(this LitJson.JsonData json, string name)
    {
        string value = String(json, name);

        // We are working with a single, non-localized string really right now, so we set it into "English" channel
        var multiLangString = new MultiLangString();
        multiLangString.SetTranslation("EN", value);

        // Let's also plop it into French channel as well, for good manners, in case the names are "English" to signify exactly that.
        if (AssetManager.Instance.SelectedArea == "Tignes" && name == "name")
        {
            multiLangString.SetTranslation("FR", value);
        }

        return multiLangString;
    }

    /// <summary>
    /// A missing or non-int value returns default(T), the value 0 of the enum. Enum.ToObject
    /// accepts any integer, so membership is checked against Enum.GetValues. For example, 6 read as
    /// AtlasPisteType has no matching member, so IndexOf gives -1 and an ArgumentException is
    /// thrown.
    /// </summary>
    public static T IntEnum<T>(this LitJson.JsonData json, string name) where T : struct, IConvertible
    {
        int? intVal = json.Int(name);
        if (intVal == null)
        {
            return default (T);
        }

        T enumVal = (T)Enum.ToObject(typeof(T), intVal.Value);
        int index = Array.IndexOf(Enum.GetValues(typeof(T)), enumVal);
        if (index < 0)
        {
            throw new ArgumentException("Value (" + enumVal + ") for '" + name + "' does not belong to" +
                                        " a list of values of enum " + typeof(T).Name);
        }
        return enumVal;
    }

    /// <summary>
    /// Serializes the whole tree with ToJson and encodes the text as UTF-8 bytes.
    /// </summary>
    public static byte[] Bytes(this LitJson.JsonData json)
    {
        return Encoding.UTF8.GetBytes(json.ToJson());
    }

    #endregion

    #region Geometry

    /// <summary>
    /// Reads elements 0, 1 and 2 as x, y and z. Any missing or non-double element makes .Value
    /// throw InvalidOperationException.
    /// </summary>
    public static Vector3 Vector3(this LitJson.JsonData json)
    {
        return new Vector3(json.Float(0).Value, json.Float(1).Value, json.Float(2).Value);
    }

    /// <summary>
    /// Writes [x, y, z] as doubles so that Vector3() can read them back through IsDouble. The
    /// element order matches the reader.
    /// </summary>
    public static LitJson.JsonData Json(this Vector3 point)
    {
        var jsonData = new LitJson.JsonData();
        jsonData.Add((double)point.x);
        jsonData.Add((double)point.y);
        jsonData.Add((double)point.z);
        return jsonData;
    }

    /// <summary>
    /// Element order is x, y, z, w, the same order the Json(Quaternion) writer uses.
    /// </summary>
    public static Quaternion Quaternion(this LitJson.JsonData json)
    {
        return new Quaternion(json.Float(0).Value, json.Float(1).Value, json.Float(2).Value, json.Float(3).Value);
    }

    public static LitJson.JsonData Json(this Quaternion quaternion)
    {
        var jsonData = new LitJson.JsonData();
        jsonData.Add((double)quaternion.x);
        jsonData.Add((double)quaternion.y);
        jsonData.Add((double)quaternion.z);
        jsonData.Add((double)quaternion.w);
        return jsonData;
    }

    /// <summary>
    /// The first two array elements are swapped before construction: [a, b, c] becomes new
    /// WorldPoint(b, a, c). For example, [6.9, 45.4, 2100.0] is passed as (45.4, 6.9, 2100.0).
    /// </summary>
    public static WorldPoint WorldPoint(this LitJson.JsonData json)
    {
        var originalPoint = json.Vector3();
        var worldPoint = new WorldPoint(originalPoint.y, originalPoint.x, originalPoint.z);

        return worldPoint;
    }

    /// <summary>
    /// Emits Longitude, then Latitude, then Altitude, which is the element order WorldPoint()
    /// expects when it swaps the first two back. Altitude is cast to double so it reads back
    /// through IsDouble.
    /// </summary>
    public static LitJson.JsonData Json(this WorldPoint worldPoint)
    {
        var jsonData = new LitJson.JsonData();
        jsonData.Add(worldPoint.Longitude);
        jsonData.Add(worldPoint.Latitude);
        jsonData.Add((double)worldPoint.Altitude);
        return jsonData;
    }

    /// <summary>
    /// Each array element is one world-point triple, converted to model space with WorldToModel. An
    /// empty array gives a Line with zero points.
    /// </summary>
    public static Line Line(this LitJson.JsonData json)
    {
        int lineCount = json.Count;
        var points = new Vector3[lineCount];
        for (int i = 0; i < lineCount; i++)
        {
            var wp = json[i].WorldPoint();
            points[i] = CoordinateGeometry.WorldToModel(wp, true);
        }

        return new Line(points);
    }

    #endregion

    #region Contentable user & moderation

    /// <summary>
    /// Any missing field becomes null. This is the inverse of the private Json(AtlasUser) writer.
    /// </summary>
    public static DalvolixContent.AtlasUser AtlasUser(this JsonData json)
    {
        return new DalvolixContent.AtlasUser
        {
            Email = json.String("email"),
            FirstName = json.String("first_name"),
            LastName = json.String("last_name"),
        };
    }

    /// <summary>
    /// Maps the "state" text onto ModerationState. A missing state (null) or an unknown one reaches
    /// the default case and throws, so every moderation object must carry one of the seven listed
    /// strings.
    /// </summary>
    public static DalvolixContent.Moderation Moderation(this JsonData json)
    {
        var moderation = new DalvolixContent.Moderation();

        string state = json.String("state");
        switch (state)
        {
            case "not_moderated":
                moderation.State = DalvolixContent.Moderation.ModerationState.NotModerated;
                break;

            case "approved":
                moderation.State = DalvolixContent.Moderation.ModerationState.Approved;
                break;

            case "rejected":
                moderation.State = DalvolixContent.Moderation.ModerationState.Rejected;
                break;

            case "excluded":
                moderation.State = DalvolixContent.Moderation.ModerationState.Excluded;
                break;

            case "requires_improvement":
                moderation.State = DalvolixContent.Moderation.ModerationState.RequiresImprovement;
                break;

            case "incomplete":
                moderation.State = DalvolixContent.Moderation.ModerationState.Incomplete;
                break;

            case "not_edited":
                moderation.State = DalvolixContent.Moderation.ModerationState.NotEdited;
                break;

            default:
                throw new Exception("Not supported moderation state: " + state);
        }

        // A moderator is required for every state except NotModerated and Incomplete. For those
        // states json["moderator"] must hold a user object, otherwise AtlasUser is called on a
        // null value.
        if (moderation.State != DalvolixContent.Moderation.ModerationState.NotModerated &&
            moderation.State != DalvolixContent.Moderation.ModerationState.Incomplete)
        {
            moderation.Moderator = json["moderator"].AtlasUser();
        }
        else
        {
            moderation.Moderator = null;
        }

        // A reason is read only for Rejected. Every other state clears it, even if the json
        // carries one.
        if (moderation.State == DalvolixContent.Moderation.ModerationState.Rejected)
        {
            moderation.Reason = json.String("reason");
        }
        else
        {
            moderation.Reason = null;
        }

        return moderation;
    }

    #endregion

    /// <summary>
    /// When UseLocalCoordinates is false, each model point is converted with ModelToWorld and
    /// written as [lon, lat, alt], the form Line() reads back. When it is true, model coordinates
    /// are written unchanged.
    /// </summary>
    public static JsonData Json(this Line line)
    {
        var data = new LitJson.JsonData();
        foreach (var point in line.Points)
        {
            if (UseLocalCoordinates)
            {
                data.Add(point.Json());
            }
            else
            {
                WorldPoint localPoint = CoordinateGeometry.ModelToWorld(point);
                data.Add(localPoint.Json());
            }
            
        }

        return data;
    }//end method

    #endregion

    #region Path

    /// <summary>
    /// Parses a path segment in one of two layouts chosen by fromBinnacle, then reads the optional
    /// line_string geometry, which both layouts share. Id is the text of the integer "id".
    /// </summary>
    public static PathSegment PathSegment(this LitJson.JsonData json, bool fromBinnacle = false)
    {
        var pathSegment = new PathSegment();
        pathSegment.Id = json.Int("id").ToString();

        // from "binnacle" there are special attribute fields that need to be parsed
        if (fromBinnacle)
        {
            // Any exception while reading the attribute block, such as a missing
            // "segment_attributes", is logged and swallowed. The fields not yet set keep their
            // defaults, and parsing goes on to the geometry.
            try
            {
                JsonData attributes = json["segment_attributes"];
                // Uses "type" if present and otherwise "TYPE". If neither exists, attrType is
                // null, and a null string switch goes to the default case, which gives
                // PathType.Unknown and a warning.
                string attrType = attributes.String((attributes.Keys.Contains("type")) ? "type" : "TYPE");

                switch (attrType)
                {
                        //-------------------
                        // Newer options. including: residential, tertiary, road, secondary, primary
                        //-------------------

                    case "residential":
                    case "tertiary":
                    case "road":
                    case "service":
                        pathSegment.PathType = AssemblyCSharp.PathType.MinorRoad;
                        break;

                    case "primary":
                    case "trunk":
                        pathSegment.PathType = AssemblyCSharp.PathType.TrunkRoad;
                        break;

                    case "secondary":
                        pathSegment.PathType = AssemblyCSharp.PathType.SecondaryRoad;
                        break;

                        //-------------------
                        // Older options, however keeping for old version compatability
                        //-------------------

                    case "steps":
                    case "footway":
                    case "path":
                    case "unclassified":
                    case "test": //this is here because all existing walkways are set with this type.
                    case "pedestrian":
                        pathSegment.PathType = AssemblyCSharp.PathType.FootPath;
                        break;

                    case "track":
                    case "bridleway":
                        pathSegment.PathType = AssemblyCSharp.PathType.Track;
                        break;

                    default:
                        pathSegment.PathType = AssemblyCSharp.PathType.Unknown;
                        Debug.LogWarning("Unsupported Binnacle path type: " + attrType);
                        break;
                }

                // A missing or non-int oneway falls back to 1, so the segment counts as
                // directional. Only an explicit 0 makes it bidirectional; "oneway": -1 is
                // directional as well.
                pathSegment.IsDirectional = (attributes.Int((attributes.Keys.Contains("oneway")) ? "oneway" : "ONEWAY") ?? 1) != 0; //check to see if value is there, otherwise check alternate key, against default
                pathSegment.Source = "osm"; // Binnacle's paths are always from OSM source I believe.
                // ParentId stays null when the key is absent, and the writer then omits parent_id.
                pathSegment.ParentId = (attributes.Keys.Contains("parent_id")) ? attributes.String("parent_id") : null; // this isn't guaranteed, from places where data already got streategy skipped off
                // Kept so the writer can rebuild segment_attributes when sending the segment back
                // in this layout.
                pathSegment.AttributesJson = attributes; // carry this forward for debugging
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        else // from "Atlas" it's easier to check for regular fields to be present
        {
            // In this layout is_directional must be a JSON boolean, otherwise .Value throws. An
            // unknown segment_type integer throws inside IntEnum.
            pathSegment.PathType = json.IntEnum<AssemblyCSharp.PathType>("segment_type");
            pathSegment.IsDirectional = json.Bool("is_directional").Value;
            pathSegment.Source = json.String("source");
        }

        // A null line_string value leaves Line unset. The coordinates go through Line(), so they
        // end up in model space.
        JsonData lineString = json["line_string"];
        if (lineString != null)
        {
            JsonData coords = lineString["coordinates"];
            pathSegment.Line = coords.Line();
        }

        return pathSegment;
    }

    /// <summary>
    /// Builds one of two payloads. With binnacle set it writes username, parent_id when it is
    /// non-empty, and a rebuilt segment_attributes. Otherwise it writes segment_type and
    /// is_directional, and source only for new segments. In both cases geometry is added only when
    /// the line has at least two points and is not a temporary zone line.
    /// </summary>
    public static JsonData Json(this PathSegment pathSegment, bool isNew, bool binnacle = false)
    {
        var jsonData = new LitJson.JsonData();

        // The 'PathSegment' object has been setup to cater for both loading and updating on Atlas and new paths from binnacle
        // In simple cases of pushing to Atlas, only a few fields are valid and also have different names.
        // In the case of where the 'pathSegment' instance came from loading on network, we need to try to 
        // assemble the expected json object for updating it back

        if (binnacle)
        {
            jsonData["username"] = "Unity";
            if (!string.IsNullOrEmpty(pathSegment.ParentId))
            {
                jsonData["parent_id"] = pathSegment.ParentId;
            }

            JsonData attrJson = pathSegment.AttributesJson;
            if (attrJson != null)
            {
                var jsonDict = new JsonData();
                // Only the lowercase keys are read here, so values held under the uppercase
                // variants are written as null. Missing integer attributes are written as explicit
                // JSON null rather than being left out.
                jsonDict["ref"] = attrJson.String("ref");
                jsonDict["name"] = attrJson.String("name");
                jsonDict["type"] = attrJson.String("type");
                int? bridge = attrJson.Int("bridge");
                jsonDict["bridge"] = bridge.HasValue ? (JsonData)bridge.Value : null; // Up to us to be conistent, not testing for now
                int? oneway = attrJson.Int("oneway");
                jsonDict["oneway"] = oneway.HasValue ? (JsonData)oneway.Value : null;
                int? tunnel = attrJson.Int("tunnel");
                jsonDict["tunnel"] = tunnel.HasValue ? (JsonData)tunnel.Value : null;
                int? maxspeed = attrJson.Int("maxspeed");
                jsonDict["maxspeed"] = maxspeed.HasValue ? (JsonData)maxspeed.Value : null;

                jsonData["segment_attributes"] = jsonDict;
            }
        }
        else
        {
            jsonData["segment_type"] = (int)pathSegment.PathType;
            jsonData["is_directional"] = pathSegment.IsDirectional;

            // We always set "source" when inserting new paths within Atlas, because we'll need
            // to track where it came from.
            // Atlas's DB supports changing source later.
            if (isNew)
            {
                jsonData["source"] = "Digitiser";
            }
        }

        var line = pathSegment.Line;
        // A line with zero or one point produces no line_string entry at all.
        if (line.Points.Length <= 1)
        {
            line = null;
        }

         // we skip tiny lines that are only yet in the process of being digitised.
        // It will appear later, when the topology is ready
        if (line != null && !ObjectEditors.AnyObjectEditor.IsTemporaryZoneLine(line))
        {
            // Simplification is applied to the segment's own Line object before it is serialized.
            // Zone polygons pass true as the second argument, while open lines like this pass
            // false.
            line.SimplifyLine(0.5f, false);

            var lineString = new JsonData();
            lineString["type"] = "LineString";
            lineString["coordinates"] = line.Json();

            jsonData["line_string"] = lineString;
        }

        return jsonData;
    }

    #endregion

    #region Route

    /// <summary>
    /// Delegates to Route2 and rethrows any failure with the full source json in the message. The
    /// original exception is kept as the inner exception.
    /// </summary>
    public static RouteContent Route<T>(this LitJson.JsonData json, out ModelLineData modelLineData, out NetworkLineFixer lineFixer, AtlasMap map) where T : RouteContent, new()
    {
        try
        {
            return json.Route2<T>(out modelLineData, out lineFixer, map);
        }
        catch (Exception e)
        {
            throw new Exception("Failed to load route data from: " + json.ToJson(), e);
        }
    }

    /// <summary>
    /// T must be HikeRoute or BikeRoute. Any other RouteContent subtype throws only after the base
    /// fields are parsed. map is passed on to DalvolixContentBase, which needs it when the json
    /// carries an "areas" list.
    /// </summary>
    public static RouteContent Route2<T>(this LitJson.JsonData json, out ModelLineData modelLineData, out NetworkLineFixer lineFixer, AtlasMap map) where T : RouteContent, new()
    {
        T route = json.DalvolixContentBase<T>(false, map);
        route.Description = json.String("description");
        route.Directions = json.String("directions");
        route.Grade = json.IntEnum<RouteGrade>("grade");
        route.Rating = json.Int("rating");

        if (route is HikeRoute)
        {
            var hikeRoute = route as HikeRoute;
            hikeRoute.PublicTransport = json.String("public_transport");
            hikeRoute.Terrain = json.String("terrain");
            hikeRoute.NearestTown = json.String("nearest_town");
            hikeRoute.SeasonalVariations = json.String("seasonal_variations");
        }
        else if (route is BikeRoute)
        {
            var bikeRoute = route as BikeRoute;
            bikeRoute.TrackCharacter = json.String("track_character");
            bikeRoute.Terrain = json.String("terrain");
        }
        else
        {
            throw new Exception("Unsupported route content type: " + route.GetType());
        }

        // The line data and the NetworkLineFixer returned here must later be passed together to
        // SetupTopology, because the fixer maps server line indices onto this line list.
        modelLineData = json.LineData(route, out lineFixer);


        return route;
    }

    #endregion

    #region ModelLineData

    /// <summary>
    /// geo_data.coordinates is a list of line arrays. Every server line is recorded in lineFixer in
    /// order, but only lines AddLine accepts enter ModelLineData: the first builds it and the rest
    /// are appended. For example, server lines [A, B, C] with B made of two equal points give Lines
    /// [A, C] and flags [true, false, true]. The result is null when geo_data is null, when
    /// coordinates is empty, or when every line is rejected; lineFixer is non-null in that last
    /// case.
    /// </summary>
    public static ModelLineData LineData(this LitJson.JsonData json, DalvolixContent content, out NetworkLineFixer lineFixer)
    {
        ModelLineData lineData = null;
        lineFixer = null;

        JsonData geoData = json["geo_data"];
        if (geoData != null)
        {
            JsonData coordinatesJson = geoData["coordinates"];
            if (coordinatesJson.Count < 1)
            {
                Debug.LogError("Piste " + (string)content.Name + " (id: " + content.Id + ") has geo_data tag, but it doesn't have coordinates");
            }
            else
            {
                lineFixer = new NetworkLineFixer();
                for (int i = 0; i < coordinatesJson.Count; i++)
                {
                    var subline = coordinatesJson[i];
                    var line = subline.Line();
                    if (!lineFixer.AddLine(line))
                    {
                        continue;
                    }

                    if (lineData == null)
                    {
                        lineData = new ModelLineData(line);
                    }
                    else
                    {
                        lineData.Lines.Add(line);
                    }
                }

                // Raised after loading so the dropped lines are reported once, together with the
                // raw coordinates.
                if (lineFixer.HasInvalidLines())
                {
                    Debug.LogWarning("Piste " + (string)content.Name + " has lines with invalid lines.\n\n" + coordinatesJson.ToJson());
                }
            }
        }
        return lineData;
    }//end method

    #endregion

    #region Route

    /// <summary>
    /// Starts from the shared content payload, adds grade and the subtype fields, optionally the
    /// type name, and finally the geometry and topology through FillModelLineData. A route type
    /// other than hike or bike throws.
    /// </summary>
    public static JsonData Json(this RouteManagedObject managedRoute, bool isNew, int areaId, bool saveEditableFieldsOnly, bool saveType, bool topologyOverrides)
    {
        RouteContent route = managedRoute.Content;
        JsonData json = route.Json(isNew, areaId, saveEditableFieldsOnly);

        json["grade"] = (int)route.Grade;

        if (route is HikeRoute)
        {
            HikeRoute hikeRoute = route as HikeRoute;
            json["public_transport"] = hikeRoute.PublicTransport;
            json["terrain"] = hikeRoute.Terrain;
            json["nearest_town"] = hikeRoute.NearestTown;
            json["seasonal_variations"] = hikeRoute.SeasonalVariations;
        }
        else if (route is BikeRoute)
        {
            BikeRoute bikeRoute = route as BikeRoute;
            json["track_character"] = bikeRoute.TrackCharacter;
            json["terrain"] = bikeRoute.Terrain;
        }
        else
        {
            throw new Exception("Unhandled route type: " + route.GetType());
        }

        if (saveType)
        {
            json["type"] = route.Type.ToString();
        }

        ModelLineData modelData = managedRoute.GetModelLineData(false);
        FillModelLineData(json, modelData, (string)route.Name, topologyOverrides);

        return json;
    }

    #endregion

    #region Ski Area Zone

    /// <summary>
    /// inverted, clockwise and level must be present with the right JSON types, otherwise .Value
    /// throws. Of geo_data.coordinates only the first contour becomes modelPolygon; further
    /// contours are not read.
    /// </summary>
    public static ZonePolygonDef Zone(this LitJson.JsonData json, out Line modelPolygon)
    {
        var zone = new ZonePolygonDef();
        zone.Id = json.Int("id").ToString();
        zone.Name = (string)json.MultiString("name");
        zone.Inverted = json.Bool("inverted").Value;
        zone.Clockwise = json.Bool("clockwise").Value;
        zone.ZoneType = json.IntEnum<ZoneType>("zone_type");
        zone.Level = json.Int("level").Value;

        modelPolygon = null;
        JsonData geoData = json["geo_data"];
        if (geoData != null)
        {
            JsonData coordinates = geoData["coordinates"];
            // Although not having inner donut shapes, like in case for Polygons, MultiLineStrings cover this trick too.
            // Inverted paths may have an unclosed path. (why, though?)
            JsonData firstContour = coordinates[0];
            modelPolygon = firstContour.Line();
        }

        JsonData area = json["area"];
        if (area != null)
        {
            // AreaId comes from the nested area object and stays unset when that value is null.
            zone.AreaId = area.Int("id").ToString();
        }

        return zone;
    }

    /// <summary>
    /// New zones get area_id, while existing ones get id parsed from the string Id, which throws
    /// FormatException if Id is not an integer. The polygon is written as a GeoJSON Polygon whose
    /// coordinates list holds exactly one ring.
    /// </summary>
    public static JsonData Json(this ZoneManagedObject managedZone, bool isNew, int areaId)
    {
        ZonePolygonDef zone = managedZone.Content;

        var json = new LitJson.JsonData();
        if (isNew)
        {
            json["area_id"] = areaId;
        }
        else
        {
            json["id"] = int.Parse(zone.Id);
        }

        json["name"] = zone.Name;
        json["inverted"] = zone.Inverted;
        json["clockwise"] = zone.Clockwise;
        json["zone_type"] = (int)zone.ZoneType;
        json["level"] = zone.Level;

        Line polygon = zone.ModelPolygon;
        if (polygon != null && !ObjectEditors.AnyObjectEditor.IsTemporaryZoneLine(polygon)) // single point is also a valid Polygon, but it's not valid per SQL requirements
        {
            // Simplified in place with the second argument set to true, unlike open lines, which
            // pass false.
            polygon.SimplifyLine(0.5f, true);

            var geoData = new LitJson.JsonData();
            geoData["type"] = "Polygon";
            geoData["coordinates"] = new JsonData();
            geoData["coordinates"].Add(polygon.Json());

            json["geo_data"] = geoData;
        }

        return json;
    }

    #endregion

    #region Symbol

    /// <summary>
    /// Shared reader for content fields. parseSource decides whether source and source_type are
    /// read. Area id comes from "area" when that key exists, otherwise from the first entry of
    /// "areas" whose id is among map.Areas. map is used only in the "areas" branch, so readers that
    /// pass no map reach it only when their json lacks "area" but has "areas".
    /// </summary>
    private static T DalvolixContentBase<T>(this LitJson.JsonData json, bool parseSource, AtlasMap map=null) where T : DalvolixContent, new()
    {
        T content = new T();
        content.Id = json.Int("id").ToString();
        content.Name = json.MultiString("name");
        content.ShortDescription = json.MultiString("short_description");

        if (parseSource)
        {
            content.Source = json.String("source");
            content.SourceType = json.String("source_type");
        }

        if (json.Keys.Contains("area")) // pistes
        {
            JsonData area = json["area"];
            if (area != null)
            {
                content.AreaId = area.Int("id").ToString();
            }
        }
        else if (json.Keys.Contains("areas")) // routes
        {
            // NOTE: routes can have BOTH areas set, however for simplicity for now only use the first valid one
            JsonData areas = json["areas"];
            // Entries are tried in order and the first id known to the map wins. When none match,
            // AreaId is left unset.
            for (int i = 0; i < areas.Count; i++)
            {
                JsonData area = areas[i];
                int areaId = area.Int("id").Value;

                //Yet another nasty check, until the routes API can filter itself...
                if(map.Areas.Any(a => a.Id == areaId))
                {
                    content.AreaId = areaId.ToString();
                    break;
                }
            }
        }

        // Uppercased with the current culture.
        content.NameUppercase = content.Name.Value.ToUpper();

        JsonData contributors = json["contributors"];
        // Contributors is replaced only when the list is non-empty. Otherwise it keeps whatever
        // the new content object started with.
        if (contributors != null && contributors.Count > 0)
        {
            content.Contributors = new List<DalvolixContent.AtlasUser>();
            for (int i = 0; i < contributors.Count; i++)
            {
                DalvolixContent.AtlasUser user = contributors[i].AtlasUser();
                content.Contributors.Add(user);
            }
        }

        // Both moderation sub-objects must be present, and each goes through Moderation(), which
        // throws on a missing or unknown state.
        content.ContentModeration = json["moderation"]["content_moderation"].Moderation();
        content.ContentProofreading = json["moderation"]["content_proofreading"].Moderation();

        return content;
    }

    /// <summary>
    /// Maps a service to its numeric tag id. For example, HotFood gives 6. A service with no entry
    /// logs an error and returns -1, which the symbol writer sends as is. The reader matches tags
    /// by name instead, so these ids are used only when writing.
    /// </summary>
    private static int GetServiceId(ServiceType service)
    {
        var serviceIds = new Dictionary<ServiceType, int>();
        serviceIds[ServiceType.Alcohol] = 1;
        serviceIds[ServiceType.BarSnack] = 2;
        serviceIds[ServiceType.SelfService] = 3;
        serviceIds[ServiceType.TableService] = 4;
        serviceIds[ServiceType.OutdoorSeating] = 5;
        serviceIds[ServiceType.HotFood] = 6;


        int serviceId;

        if (serviceIds.TryGetValue(service, out serviceId))
        {
            return serviceId;
        }

        UnityEngine.Debug.LogError("Failed to find id for service: " + service);

        return -1;
    }

    /// <summary>
    /// Reads a symbol with source fields. The optional geo_data point is converted to model space
    /// for position, which stays null when geo_data is null.
    /// </summary>
    public static SymbolContent Symbol(this LitJson.JsonData json, out Vector3? position)
    {
        SymbolContent symbol = json.DalvolixContentBase<SymbolContent>(true);
        symbol.SymbolType = json.IntEnum<SymbolType>("symbol_type");
        symbol.Description = json.MultiString("description");
        symbol.Capacity = json.Int("capacity");
        symbol.Rating = json.Int("rating");
        symbol.Price = json.Int("price");
        symbol.Url = json.String("url");
        symbol.Importance = json.Int("display_weight") ?? kDefaultSymbolImportance;

        position = null;
        JsonData geoData = json["geo_data"];
        if (geoData != null)
        {
            JsonData coordinates = geoData["coordinates"];
            var worldPoint = coordinates.WorldPoint();
            position = CoordinateGeometry.WorldToModel(worldPoint, true);
        }

        // Tag names are matched to ServiceType by name after removing spaces, ignoring case, so a
        // name like "Hot Food" becomes HotFood. An unknown name makes Enum.Parse throw
        // ArgumentException. Services are cleared only when the tag list is non-empty.
        JsonData services = json["tags"];
        if (services != null && services.Count > 0)
        {
            symbol.Services.Clear();
            for (int i = 0; i < services.Count; i++)
            {
                JsonData service = services[i];
                string name = service.String("name");
                name = name.Replace(" ", string.Empty);
                ServiceType serviceType = (ServiceType) Enum.Parse(typeof (ServiceType), name, true);
                symbol.Services.Add(serviceType);
            }
        }

        // The connections key is checked before indexing, so it may be absent. Each entry needs an
        // integer id, and a repeated id overwrites the earlier name.
        JsonData connectionsArray = json.Keys.Contains("connections") ? json["connections"] : null;
        if (connectionsArray != null && connectionsArray.Count > 0)
        {
            symbol.Connections = new Dictionary<int, string>();
            for (int index = 0; index < connectionsArray.Count; index++)
            {
                JsonData connectionData = connectionsArray[index];
                int id = connectionData.Int("id").Value;
                string name = connectionData.String("name");
                symbol.Connections[id] = name;
            }
        }

        return symbol;
    }

    /// <summary>
    /// Inverse of AtlasUser(): writes the three user fields, nulls included.
    /// </summary>
    private static JsonData Json(DalvolixContent.AtlasUser user)
    {
        return new JsonData()
        {
            ["email"] = user.Email,
            ["first_name"] = user.FirstName,
            ["last_name"] = user.LastName
        };
    }

    /// <summary>
    /// Only NotModerated, Approved and Rejected produce a "state" entry; every other state leaves
    /// it unset. Moderator and reason follow the same state rules as the Moderation() reader.
    /// </summary>
    private static JsonData Json(DalvolixContent.Moderation mod)
    {
        var json = new JsonData();

        switch (mod.State)
        {
            case DalvolixContent.Moderation.ModerationState.NotModerated:
                json["state"] = "not_moderated";
                break;

            case DalvolixContent.Moderation.ModerationState.Approved:
                json["state"] = "approved";
                break;

            case DalvolixContent.Moderation.ModerationState.Rejected:
                json["state"] = "rejected";
                break;

            default:
                break;
        }

        if (mod.State != DalvolixContent.Moderation.ModerationState.NotModerated &&
            mod.State != DalvolixContent.Moderation.ModerationState.Incomplete)
        {
            json["moderator"] = Json(mod.Moderator);
        }

        if (mod.State == DalvolixContent.Moderation.ModerationState.Rejected)
        {
            json["reason"] = mod.Reason;
        }

        return json;
    }

    /// <summary>
    /// Shared content writer. New content, or content without an Id, gets area ids: routes get an
    /// area_ids array holding the single areaId, and other content gets area_id. Existing content
    /// gets id parsed from Id. The name is always written, and the remaining fields only when
    /// saveEditableFieldsOnly is false.
    /// </summary>
    private static JsonData Json(this DalvolixContent c, bool isNew, int areaId, bool saveEditableFieldsOnly)
    {
        var json = new LitJson.JsonData();

        if (isNew || c.Id == null)
        {
            if (c is RouteContent)
            {
                JsonData areaIds = new JsonData();
                areaIds.SetJsonType(LitJson.JsonType.Array);
                areaIds.Add(areaId);
                json["area_ids"] = areaIds;
            }
            else
            {
                json["area_id"] = areaId;
            }
        }
        else
        {
            json["id"] = int.Parse(c.Id);
        }

        json["name"] = c.Name.Value;

        if (!saveEditableFieldsOnly)
        {
            if (c.Contributors != null)
            {
                var contributors = new LitJson.JsonData();
                contributors.SetJsonType(LitJson.JsonType.Array);

                foreach (var user in c.Contributors)
                {
                    contributors.Add(Json(user));
                }

                json["contributors"] = contributors;
            }

            // The moderation object is created only when at least one of the two parts exists, so
            // the indexers below always find it.
            if (c.ContentModeration != null || c.ContentProofreading != null)
            {
                json["moderation"] = new LitJson.JsonData();
            }

            if (c.ContentModeration != null)
            {
                json["moderation"]["content_moderation"] = Json(c.ContentModeration);
            }

            if (c.ContentProofreading != null)
            {
                json["moderation"]["content_proofreading"] = Json(c.ContentProofreading);
            }

            json["source"] = c.Source;
            json["source_type"] = c.SourceType;
            json["short_description"] = c.ShortDescription.Value;
        }//end if

        return json;
    }

    /// <summary>
    /// Adds symbol fields to the shared payload. symbol_type and display_weight are always written,
    /// and the descriptive fields only when saveEditableFieldsOnly is false. Geometry is written
    /// unless the location is a temporary point, and connections only when saveConnections is set
    /// and there are any.
    /// </summary>
    public static JsonData Json(this SymbolManagedObject managedSymbol, bool isNew, int areaId,
            bool saveEditableFieldsOnly, bool saveConnections = false)
    {
        SymbolContent symbol = managedSymbol.Content;
        JsonData json = symbol.Json(isNew, areaId, saveEditableFieldsOnly);

        json["symbol_type"] = (int)symbol.SymbolType;
        json["display_weight"] = symbol.Importance;

        if (!saveEditableFieldsOnly)
        {
            json["description"] = symbol.Description.Value;
            json["capacity"] = symbol.Capacity.HasValue ? (JsonData)symbol.Capacity.Value : null;

            // Nullable comparison: a null Rating is "not 0", so it writes explicit JSON null,
            // while a Rating of 0 leaves the key out.
            if (symbol.Rating != 0)
            {
                json["rating"] = symbol.Rating.HasValue ? (JsonData)symbol.Rating.Value : null;
            }

            // A null or zero price is left out. For example, a price of 7 is logged and sent as 4.
            if (symbol.Price != null && symbol.Price.Value != 0)
            {
                #region fix for max price
                var priceInt = symbol.Price.Value;
                if (priceInt > 4)
                {
                    Debug.LogError(symbol.SymbolType + " '" + (string)symbol.Name +
                        "' has price: " + priceInt + ", it will be reset to max price value: 4");
                    priceInt = 4;
                }
                json["price"] = priceInt;
                #endregion
            }

            json["url"] = symbol.Url;
            // Duplicates are removed while keeping first-seen order. For example, [HotFood,
            // Alcohol, HotFood] is sent as [6, 1].
            if (symbol.Services.Count > 0)
            {
                var dedupServices = new List<ServiceType>();
                foreach (var service in symbol.Services)
                {
                    if (!dedupServices.Contains(service))
                    {
                        dedupServices.Add(service);
                    }
                }

                var services = new LitJson.JsonData();
                foreach (var service in dedupServices)
                {
                    services.Add(GetServiceId(service));
                }

                json["tag_ids"] = services;
            }
        }

        Vector3 position = managedSymbol.Location;
        if (!ObjectEditors.AnyObjectEditor.IsTemporaryPoint(position))
        {
            var geoData = new LitJson.JsonData();
            geoData["type"] = "Point";
            // Local mode writes the model vector as is, while world mode converts it with
            // ModelToWorld and writes it in [lon, lat, alt] order.
            if (UseLocalCoordinates)
            {
                geoData["coordinates"] = position.Json();
            }
            else
            {
                geoData["coordinates"] = CoordinateGeometry.ModelToWorld(position).Json();
            }
            json["geo_data"] = geoData;
        }

        if (saveConnections && symbol.Connections != null)
        {
            var connections = new LitJson.JsonData();
            foreach (KeyValuePair<int, string> kvp in symbol.Connections)
            {
                var connection = new LitJson.JsonData();
                connection["id"] = kvp.Key;
                connection["name"] = kvp.Value;
                connections.Add(connection);
            }
            json["connections"] = connections;
        }

        return json;
    }

    #endregion

    #region Labels

    /// <summary>
    /// Importance and both altitudes default to 0 when missing. WorldLocation is kept in world
    /// coordinates, unlike symbols, which are converted to model space.
    /// </summary>
    public static MapLabel Label(this LitJson.JsonData json)
    {
        var mapLabel = new MapLabel();
        mapLabel.Id = json.Int("id").ToString();
        mapLabel.Name = json.String("name");
        mapLabel.LabelType = json.IntEnum<MapLabelType>("label_type");
        mapLabel.Caption = json.String("caption");
        mapLabel.Caption2 = json.String("caption_2");
        mapLabel.Importance = json.Int("display_weight") ?? 0;
        mapLabel.AltitudeFeet = json.Int("display_altitude_feet") ?? 0;
        mapLabel.AltitudeMeters = json.Int("display_altitude_meters") ?? 0;

        JsonData geoData = json["geo_data"];
        if (geoData != null)
        {
            JsonData coordinates = geoData["coordinates"];
            mapLabel.WorldLocation = coordinates.WorldPoint();
        }

        return mapLabel;
    }

    /// <summary>
    /// New labels get area_id, while existing ones get id parsed from Id. Altitudes of 0 are
    /// written as null, which the reader turns back into 0, so 0 survives the round trip.
    /// </summary>
    public static LitJson.JsonData Json(this LabelManagedObject managedLabel, bool isNew, int areaId)
    {
        MapLabel label = managedLabel.Content;

        var json = new LitJson.JsonData();

        if (isNew)
        {
            json["area_id"] = areaId;
        }
        else
        {
            json["id"] = int.Parse(label.Id);
        }

        json["name"] = label.Name;
        json["label_type"] = (int)label.LabelType;
        json["caption"] = label.Caption;
        json["caption_2"] = label.Caption2;
        json["display_weight"] = label.Importance;
        json["display_altitude_feet"] = label.AltitudeFeet != 0 ? (JsonData)label.AltitudeFeet : null;
        json["display_altitude_meters"] = label.AltitudeMeters != 0 ? (JsonData)label.AltitudeMeters : null;

        WorldPoint worldPoint = label.WorldLocation;
        if (worldPoint != null && !ObjectEditors.AnyObjectEditor.IsTemporaryWorldPoint(worldPoint))
        {
            var geoData = new LitJson.JsonData();
            geoData["type"] = "Point";
            if (UseLocalCoordinates)
            {
                // This is the reverse of the symbol writer: labels hold world points, so local
                // mode converts them to model space and world mode writes them unchanged.
                geoData["coordinates"] = CoordinateGeometry.WorldToModel(worldPoint, false).Json();
            }
            else
            {
                geoData["coordinates"] = worldPoint.Json();
            }

            json["geo_data"] = geoData;
        }

        return json;
    }

    #endregion

    #region Lift

    /// <summary>
    /// Only the first subline of geo_data.coordinates is read, giving a ModelLineData with a single
    /// line. No NetworkLineFixer is built, so invalid-line filtering does not apply to lifts.
    /// </summary>
    public static LiftContent Lift(this LitJson.JsonData json, out ModelLineData modelLineData)
    {
        LiftContent lift = json.DalvolixContentBase<LiftContent>(true);
        lift.LiftType = json.IntEnum<LiftType>("lift_type");
        lift.Capacity = json.Int("capacity");
        lift.UpliftCapacity = json.Int("uplift_capacity");
        lift.DateOpened = json.String("date_opened");
        lift.Duration = json.String("duration");

        modelLineData = null;
        JsonData geoData = json["geo_data"];
        if (geoData != null)
        {
            JsonData coordinates = geoData["coordinates"];
            // Expecting only one subline
            JsonData subline = coordinates[0];
            // This subline could need normalising into a chair lift shape, but we haven't run into it yet...
            Line line = subline.Line();
            modelLineData = new ModelLineData(line);
        }

        return lift;
    }

    /// <summary>
    /// Adds lift fields to the shared payload. capacity is always written and falls back to 0 when
    /// null, while the other nullable fields become JSON null.
    /// </summary>
    public static JsonData Json(this LiftManagedObject managedLift, bool isNew, int areaId,
            bool saveEditableFieldsOnly)
    {
        LiftContent lift = managedLift.Content;

        JsonData json = lift.Json(isNew, areaId, saveEditableFieldsOnly);

        json["lift_type"] = (int)lift.LiftType;
        json["capacity"] = lift.Capacity ?? 0;
        if (!saveEditableFieldsOnly)
        {
            string dateOpened = lift.DateOpened;
            // A bare year is widened to a full date. For example, "1998" becomes "1998-01-01".
            if (dateOpened != null && dateOpened.Length == 4)
            {
                dateOpened += "-01-01";
            }

            json["uplift_capacity"] = lift.UpliftCapacity.HasValue ? (JsonData)lift.UpliftCapacity.Value : null;
            json["date_opened"] = dateOpened;
            json["duration"] = lift.Duration;
        }

        // this alias property automatically picks the right line hopefully, wish it was clearer though.
        Line line = UseSmoothedLines ? managedLift.Line : managedLift.DigitisedLine;
        // Geometry is a MultiLineString holding exactly one line.
        if (line != null && !ObjectEditors.AnyObjectEditor.IsTemporaryLine(line))
        {
            var geoCoordinates = new LitJson.JsonData();

            var geoData = new LitJson.JsonData();
            geoData["type"] = "MultiLineString";
            geoData["coordinates"] = geoCoordinates;

            geoCoordinates.Add(line.Json());

            json["geo_data"] = geoData;
        }
        else
        {
            // Note: explicitly unsetting it, because it's possible to
            // draw a new chair lift and then erase it again - this should
            // remove it on the server as well.
            json["geo_data"] = null;
        }

        return json;
    }

	#endregion

	#region Topology

	/// <summary>
	/// Catches only TopologyParseException, logs it with the piste name and returns null. Any other
	/// exception from the private overload is passed to the caller.
	/// </summary>
	public static Topology2.Topology2 SetupTopology(this LitJson.JsonData json, string pisteName, ModelLineData modelLineData, NetworkLineFixer lineFixer)
	{
		try
		{
			return SetupTopology(json, modelLineData, lineFixer);
		}
		catch (TopologyParseException e)
		{
			Debug.LogWarning("Failed to parse topology for piste: " + pisteName + ". \n" + e);
		}

		return null;
	}

	/// <summary>
	/// Marks inconsistencies in topology data, so the public SetupTopology can turn them into a
	/// warning instead of a failure.
	/// </summary>
	private class TopologyParseException : Exception
	{
		public TopologyParseException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// This class knows about invalid Network lines. It manages line index conversion between Atlas and binnacle.
	/// </summary>
	public class NetworkLineFixer
	{
		/// <summary>
		/// One flag per server line, in server order: true when the line was kept in the model line
		/// list.
		/// </summary>
		private List<bool> validLines = new List<bool>();
			
		public bool HasInvalidLines()
		{
			return validLines.Contains(false);
		}

		/// <summary>
		/// A line is rejected only when it has exactly two points that compare equal under Vector3
		/// ==. Lines with 0, 1 or 3 or more points are always accepted. For example, [(1,2,3),
		/// (1,2,3)] is rejected.
		/// </summary>
		public bool AddLine(Line line)
		{
			var valid = line.Points.Length != 2 || line.Points[0] != line.Points[1];
			validLines.Add(valid);
			return valid;
		}

		/// <summary>
		/// Indexes the flag list directly, so an index at or beyond the number of added lines
		/// throws.
		/// </summary>
		public bool IsValidLine(int index)
		{
			return validLines[index];
		}

		/// <summary>
		/// Converts a server line index into a model line index. Null and negative values are
		/// returned unchanged, an index past the last line throws TopologyParseException, and an
		/// index pointing at a dropped line gives null. Otherwise it subtracts the dropped lines
		/// before it. For example, with flags [true, false, true, true], 3 becomes 2, 1 becomes
		/// null and 0 stays 0.
		/// </summary>
		public int? FixIndex(int? val, string indexName)
		{
			if (val == null || val.Value < 0)
			{
				return val;
			}

			int v = val.Value;

			if (v >= validLines.Count)
			{
				throw new TopologyParseException("Invalid " + indexName + " index: " + v + ". Total line count: " + validLines.Count);
			}

			// when line is invalid, we shifted the index for override
			if (!validLines[v])
			{
				return null;
			}

			int invalidCount = 0;
			for (int i = 0; i < v; i++)
			{
				if (!validLines[i])
				{
					invalidCount++;
				}
			}

			return v - invalidCount;
		}

	}

	/// <summary>
	/// Applies the stored in/out overrides and the start line to the topology already held by
	/// modelLineData, and returns that same object. For every model line it reads one
	/// line_overrides entry by server index. It then sets inArcOverride on the node where this line
	/// appears with IsInArc false, and outArcOverride on the node where it appears with IsInArc
	/// true. Each chosen arc is checked against the node's arcs first.
	/// </summary>
	private static Topology2.Topology2 SetupTopology(JsonData json, ModelLineData modelLineData,
		NetworkLineFixer lineFixer)
	{
		Topology2.Topology2 topology = modelLineData.Topology;
		List<Line> lines = modelLineData.Lines;

		JsonData topologyLines = json["line_overrides"];

		int serverIdx = 0;
		for (int lineIdx = 0; lineIdx < lines.Count; lineIdx++)
		{
			// lineIdx runs over model lines; serverIdx follows the same line in the server-order
			// list, stepping past lines that were dropped on load.
			while (!lineFixer.IsValidLine(serverIdx))
			{
				serverIdx++;
			}

			Line line = lines[lineIdx];

			// line_overrides is written beside the coordinates, so it is indexed by serverIdx, as
			// are the in/out values, converted through FixIndex.
			JsonData topologyLine = topologyLines[serverIdx++];

			// The in/out values are server indices, so FixIndex turns them into positions in
			// lines. An override pointing at a dropped line becomes null and is ignored.
			int? inJson = lineFixer.FixIndex(topologyLine.Int("in"), "in line");
			int? outJson = lineFixer.FixIndex(topologyLine.Int("out"), "out line");

			// topology override for a line.. handling a lift
			Line lineIn = inJson != null ? lines[inJson.Value] : null;

			var inNode = topology.Nodes.Find(
				node => node.ArcConnections.Any(arc => !arc.IsInArc && arc.ArcId == line.Uid)
			);

			if (lineIn != null)
			{
				// The override must be one of the node's in-arcs, otherwise the whole topology is
				// rejected.
				if (!inNode.GetInArcs().Any(a => a.ArcId == lineIn.Uid))
				{
					throw new TopologyParseException("Can not find in-line: " + inJson.Value);
				}

				inNode.inArcOverride = lineIn.Uid;
			}

			// setting it back the other way 
			Line lineOut = outJson != null ? lines[outJson.Value] : null;

			var outNode = topology.Nodes.Find(
				node => node.ArcConnections.Any(arc => arc.IsInArc && arc.ArcId == line.Uid)
			);

			if (lineOut != null)
			{
				// The override must be one of the node's out-arcs, otherwise the whole topology is
				// rejected.
				if (!outNode.GetOutArcs().Any(a => a.ArcId == lineOut.Uid))
				{
					throw new TopologyParseException("Can not find out-line: " + outJson.Value);
				}

				outNode.outArcOverride = lineOut.Uid;
			}
		}

		// setting lift direction
		Topology2.Node defaultNode = topology.GetDefaultStartNode();
		// FixIndex passes negatives through, and the >= 0 test below then ignores them. This
		// covers the -1 that FillModelLineData writes when no start line is found.
		int? startLine = lineFixer.FixIndex(json.Int("start_line"), "start_line");
		if (startLine != null && startLine.Value >= 0)
		{
			Line newStartLine = lines[startLine.Value];

			// trying to find node with that line
			Topology2.Node newDefaultNode = topology.Nodes.Find(
				node => node.ArcConnections.Any(arc => !arc.IsInArc && arc.ArcId == newStartLine.Uid)
			);

			// The default moves only when the start line leads to a different node, and that node
			// must have no in-arcs. The old node loses the flag before the new one gets it, so
			// exactly one default remains.
			if (defaultNode != newDefaultNode)
			{
				if (newDefaultNode.GetInArcs().Count > 0)
				{
					throw new TopologyParseException("Start node cannot have in lines");
				}

				defaultNode.IsDefaultStartNode = false;
				newDefaultNode.IsDefaultStartNode = true;
			}
		}

		return topology;
	}

	#endregion

	#region Piste

	/// <summary>
	/// Reads a piste with base fields but no source fields. offPiste forces PisteType.OffPiste and
	/// ignores piste_type; otherwise piste_type is converted for the map family given by euroMap.
	/// The json must carry a "lifts" array. Geometry is read through LineData, so modelLineData and
	/// lineFixer come back as a pair for SetupTopology.
	/// </summary>
	public static PisteContent Piste(this LitJson.JsonData json, bool euroMap, bool offPiste, out ModelLineData modelLineData, out NetworkLineFixer lineFixer)
    {
        PisteContent piste = json.DalvolixContentBase<PisteContent>(false);
        piste.Description = json.MultiString("description");
        piste.Number = json.Int("number");

        if (offPiste)
        {
            piste.PisteType = PisteType.OffPiste;
        }
        else
        {
            AtlasPisteType type = json.IntEnum<AtlasPisteType>("piste_type");
            piste.PisteType = ConvertPisteType(type, euroMap, (string)piste.Name);
        }

        piste.GroomingStatus = json.IntEnum<GroomingStatus>("groomed");
        piste.Rating = json.Int("rating");
        piste.Access = json.String("access");
        piste.Aspect = json.String("aspect");
        piste.SnowCannon = json.Bool("snow_cannon");
        piste.Glacier = json.Bool("glacier");
        piste.Sun = json.String("sun");
        piste.MaxGradient = json.Int("max_gradient");
        piste.DalvolixUrl = json.String("dalvolix_url");
        piste.Difficulty = json.IntEnum<SkiDifficulty>("ski_difficulty");
        piste.Seriousness = json.IntEnum<SkiSeriousness>("ski_seriousness");
        piste.RouteFinding = json.IntEnum<RouteFinding>("route_finding");
        piste.Grade = json.String("grade");
        piste.Exposure = json.IntEnum<Exposure>("exposure");
        piste.Terrain = json.String("terrain");
        piste.WalkRequired = json.Bool("walk_required");
        piste.TimeRequired = json.String("time_required");
        piste.Equipment = json.String("equipment");
        piste.Risks = json.String("risks");
        piste.Moguls = json.Bool("moguls");
        piste.Trees = json.Bool("trees");
        piste.Cliffs = json.Bool("cliffs");

        JsonData lifts = json["lifts"];
        int liftCount = lifts.Count;
        var liftNames = new List<string>();
        for (int i = 0; i < liftCount; i++)
        {
            JsonData lift = lifts[i];
            piste.LiftIds.Add(lift.Int("id").ToString());
            string liftName = lift.String("name");
            // A comma is logged but the name is still added. After joining, that name splits into
            // several parts, which makes the writer's lift name and lift id counts differ.
            if (liftName.Contains(','))
            {
                Debug.LogError("Lift name '" + liftName +
                    "' contains comma character. Lifts names can not contain comma character, because it's used as a special character when combining lifts into one string");
            }
            liftNames.Add(liftName);
        }
        // Lift names are joined with "," in the same order as LiftIds. For example, ids [4, 9]
        // give Lifts "Alpha,Beta".
        piste.Lifts = string.Join(",", liftNames.ToArray());

        modelLineData = json.LineData(piste, out lineFixer);

        return piste;
    }

    /// <summary>
    /// Writes value, or "N/A" with a logged error when value is null or empty.
    /// </summary>
    private static void SetMandatoryProperty(string pisteName, JsonData json, string propertyName, string value)
    {
        bool isEmpty = string.IsNullOrEmpty(value);
        if (isEmpty)
        {
            Debug.LogError(propertyName + " is not set, it will be saved as 'N/A' on piste " + pisteName);
        }
        json[propertyName] = isEmpty ? "N/A" : value;
    }

    private static void SetMandatoryProperty(string pisteName, JsonData json, string propertyName, int? value)
    {
        // A null int becomes "N/A", while any number, 0 included, is stored as its decimal text.
        SetMandatoryProperty(pisteName, json, propertyName, value != null ? value.ToString() : null);
    }

    /// <summary>
    /// Adds piste fields to the shared payload. piste_type is written only for pistes that are not
    /// off-piste, converted for the euroMap family. The detailed fields are written only when
    /// saveEditableFieldsOnly is false. Geometry and topology are always handled by
    /// FillModelLineData, and topologyOverrides selects between the override arcs and the node
    /// defaults.
    /// </summary>
    public static JsonData Json(this PisteManagedObject managedPiste, bool euroMap, bool isNew, int areaId, bool saveEditableFieldsOnly, bool topologyOverrides = true)
    {
        PisteContent piste = managedPiste.Content;

        JsonData json = piste.Json(isNew, areaId, saveEditableFieldsOnly);

        if (!piste.IsOffPiste)
        {
            json["piste_type"] = (int)ConvertPisteType(piste.PisteType, euroMap, (string)piste.Name);
        }

        string pisteName = (string)piste.Name;

        if (!saveEditableFieldsOnly)
        {
            json["number"] = piste.Number.HasValue ? (JsonData)piste.Number.Value : null;
            // A set (obsolete) Groomed overrides GroomingStatus before saving; unset, the loaded value stays.
            piste.GroomingStatus = piste.Groomed == null ? piste.GroomingStatus : piste.Groomed.Value ? GroomingStatus.Usually : GroomingStatus.Never;
            // Written after the Groomed override above, so that override also changes the piste
            // object in memory, not just the payload.
            json["groomed"] = (int)piste.GroomingStatus;
            json["access"] = piste.Access;
            json["snow_cannon"] = piste.SnowCannon.HasValue ? (JsonData)piste.SnowCannon.Value : null;
            json["glacier"] = piste.Glacier.HasValue ? (JsonData)piste.Glacier.Value : null;
            json["sun"] = piste.Sun;
            json["max_gradient"] = piste.MaxGradient.HasValue ? (JsonData)piste.MaxGradient.Value : null;
            json["dalvolix_url"] = piste.DalvolixUrl;
            json["ski_difficulty"] = (int)piste.Difficulty;
            json["ski_seriousness"] = (int)piste.Seriousness;
            json["route_finding"] = (int)piste.RouteFinding;
            json["grade"] = piste.Grade;
            json["exposure"] = (int)piste.Exposure;
            json["terrain"] = piste.Terrain;
            json["walk_required"] = piste.WalkRequired.HasValue ? (JsonData)piste.WalkRequired.Value : null;
            json["time_required"] = piste.TimeRequired;
            json["equipment"] = piste.Equipment;
            json["risks"] = piste.Risks;
            json["aspect"] = piste.Aspect;
            json["moguls"] = piste.Moguls.HasValue ? (JsonData)piste.Moguls.Value : null;
            json["trees"] = piste.Trees.HasValue ? (JsonData)piste.Trees.Value : null;
            json["cliffs"] = piste.Cliffs.HasValue ? (JsonData)piste.Cliffs.Value : null;

            json["description"] = (string)piste.Description;
            // ShortDescription is written again here as "summary", in addition to the
            // "short_description" the shared writer sets.
            json["summary"] = (string)piste.ShortDescription;
            json["rating"] = piste.Rating.HasValue ? (JsonData)piste.Rating.Value : null;

            // Counts the comma-separated names in Lifts. For example, "Alpha,Beta" with three
            // LiftIds logs an error, but the ids are still written unchanged, as strings.
            int liftNamesCount = string.IsNullOrEmpty(piste.Lifts) ? 0 : piste.Lifts.Split(',').Length;
            if (liftNamesCount != piste.LiftIds.Count)
            {
                Debug.LogError("LiftId count (" + piste.LiftIds.Count + ") doesn't match lift name count (" + liftNamesCount + ") on piste " + pisteName + ". Lift names: " + piste.Lifts);
            }

            var liftIds = new JsonData();
            liftIds.SetJsonType(LitJson.JsonType.Array);
            foreach (var liftId in piste.LiftIds)
            {
                liftIds.Add(liftId);
            }
            json["lift_ids"] = liftIds;
        }

        ModelLineData modelData = managedPiste.GetModelLineData(false);
        FillModelLineData(json, modelData, pisteName, topologyOverrides);

        return json;
    }

    /// <summary>
    /// Temporary lines are removed first, and every index written refers to a position in this
    /// filtered list. Coordinates and line_overrides are added in the same loop, so override entry
    /// i always describes coordinate line i, which is the pairing LineData and SetupTopology expect
    /// when reading back. With no lines left, geo_data is sent as null.
    /// </summary>
    public static void FillModelLineData(JsonData json, ModelLineData modelData, string name, bool topologyOverrides)
    {
        List<Line> lines = modelData.Lines.Where(l => !ObjectEditors.AnyObjectEditor.IsTemporaryLine(l)).ToList();
        if (lines.Any())
        {
            JsonData jsonTopology = null;
            JsonData jsonTopologyLines = null;

            Topology2.Topology2 topology = modelData.Topology;
            if (topology != null)
            {
                jsonTopologyLines = new JsonData();
                jsonTopology = new JsonData();
                // lines.Find returns null when no line matches the start id, and IndexOf(null) is
                // then -1. SetupTopology ignores that value.
                var startLineId = topology.GetDefaultStartLineSectionId();

                Line startLine = lines.Find(l => startLineId != null && l.Uid == startLineId);
                jsonTopology["start_line"] = lines.IndexOf(startLine);
                jsonTopology["line_overrides"] = jsonTopologyLines;
                json["topology_data"] = jsonTopology;
            }

            // piste lines
            var lineCoordinates = new LitJson.JsonData();
            var geoData = new LitJson.JsonData();
            geoData["type"] = "MultiLineString";
            geoData["coordinates"] = lineCoordinates;
            foreach (Line line in lines)
            {
                lineCoordinates.Add(line.Json());

                // Topology entries are produced only when the model has a topology. Missing
                // overrides are written as JSON null.
                if (jsonTopologyLines != null)
                {
                    var jsonTopologyLine = new JsonData();
                    int? inIndex = GetConnectedLineOverrideIndex(name, lines, topology, line.Uid, true, topologyOverrides);
                    jsonTopologyLine["in"] = inIndex.HasValue ? (JsonData)inIndex.Value : null;
                    int? outIndex = GetConnectedLineOverrideIndex(name, lines, topology, line.Uid, false, topologyOverrides);
                    jsonTopologyLine["out"] = outIndex.HasValue ? (JsonData)outIndex.Value : null;
                    jsonTopologyLines.Add(jsonTopologyLine);
                }
            }

            // the piste line data
            json["geo_data"] = geoData;
        }
        else
        {
            // Note: O_O explicitly unsetting can be an issue, because clients might not have the latest data...
            json["geo_data"] = null;
        }
    }


    /// <summary>
    /// With lineStart set it finds the node where this line appears with IsInArc false, the same
    /// node SetupTopology uses for "in"; otherwise the node where it appears with IsInArc true. It
    /// picks the override or default arc id according to topologyOverrides and returns that arc's
    /// position in lines. It returns null when the node is missing, no arc id is set, or the arc is
    /// not in the filtered list.
    /// </summary>
    private static int? GetConnectedLineOverrideIndex(string pisteName, List<Line> lines, Topology2.Topology2 topology,
        Guid lineUid, bool lineStart, bool topologyOverrides)
    {
        Topology2.Node node = topology.Nodes.Find(
            n => n.ArcConnections.Any(
                arc => arc.IsInArc == !lineStart && arc.ArcId == lineUid
            ));

        if (node == null)
        {
            Debug.LogError("Line (" + lineUid + " on piste " + pisteName + ") is not connected to any Node (lineStart=" + lineStart + ")");
        }
        else
        {
            Guid? defaultLineId = topologyOverrides ? (lineStart ? node.inArcOverride : node.outArcOverride) : (lineStart ? node.DefaultInArcId : node.DefaultOutArcId);
            Line overrideLine = lines.Find(l => defaultLineId != null && l.Uid == defaultLineId);
            if (overrideLine != null)
            {
                return lines.IndexOf(overrideLine);
            }
        }

        return null;
    }

    /// <summary>
    /// euroMap selects which family of AtlasPisteType values is accepted. Values from the other
    /// family, and Unknown, fall to the default case and become Green with an error. For example,
    /// USA_Blue on a euro map gives Green.
    /// </summary>
    private static PisteType ConvertPisteType(AtlasPisteType type, bool euroMap, string pisteName)
    {
        if (euroMap)
        {
            switch (type)
            {
                case AtlasPisteType.EURO_Green:
                    return PisteType.Green;

                case AtlasPisteType.EURO_Blue:
                    return PisteType.Blue;

                case AtlasPisteType.EURO_Red:
                    return PisteType.Red;

                case AtlasPisteType.EURO_Black:
                    return PisteType.Black;
                case AtlasPisteType.EURO_Itinerary:
                    return PisteType.Itinerary;
                default:
                    Debug.LogError("Failed to parse piste type for EURO map: " + type + ". It will be set to Green. Piste: " + pisteName);
                    return PisteType.Green;
            }
        }
        else
        {
            switch (type)
            {
                case AtlasPisteType.USA_Green:
                    return PisteType.Green;

                case AtlasPisteType.USA_Blue:
                    return PisteType.Blue;

                case AtlasPisteType.USA_BlackDiamond:
                    return PisteType.Black;

                case AtlasPisteType.USA_DoubleBlackDiamond:
                    return PisteType.DoubleBlack;

                case AtlasPisteType.USA_Extreme:
                    return PisteType.Extreme;

                default:
                    Debug.LogError("Failed to parse piste type for USA map: " + type + ". It will be set to Green. Piste: " + pisteName);
                    return PisteType.Green;
            }
        }
    }

    /// <summary>
    /// Inverse of the reader's mapping. Types the chosen family lacks fall back to that family's
    /// green with an error, so Red on a USA map gives USA_Green and DoubleBlack on a euro map gives
    /// EURO_Green. OffPiste never reaches this because the writer checks IsOffPiste first.
    /// </summary>
    private static AtlasPisteType ConvertPisteType(PisteType type, bool euroMap, string pisteName)
    {
        if (euroMap)
        {
            switch (type)
            {
                case PisteType.Green:
                    return AtlasPisteType.EURO_Green;

                case PisteType.Blue:
                    return AtlasPisteType.EURO_Blue;

                case PisteType.Red:
                    return AtlasPisteType.EURO_Red;

                case PisteType.Black:
                    return AtlasPisteType.EURO_Black;

                case PisteType.Itinerary:
                    return AtlasPisteType.EURO_Itinerary;

                default:
                    Debug.LogError("Failed to parse piste type for EURO map: " + type + ". It will be set to Green. Piste: " + pisteName);
                    return AtlasPisteType.EURO_Green;
            }
        }
        else
        {
            switch (type)
            {
                case PisteType.Green:
                    return AtlasPisteType.USA_Green;

                case PisteType.Blue:
                    return AtlasPisteType.USA_Blue;

                case PisteType.Black:
                    return AtlasPisteType.USA_BlackDiamond;

                case PisteType.DoubleBlack:
                    return AtlasPisteType.USA_DoubleBlackDiamond;

                case PisteType.Extreme:
                    return AtlasPisteType.USA_Extreme;

                default:
                    Debug.LogError("Failed to parse piste type for USA map: " + type + ". It will be set to Green. Piste: " + pisteName);
                    return AtlasPisteType.USA_Green;
            }
        }
    }

    /// <summary>
    /// The integer values are what "piste_type" holds on the server. There is no member 6, so
    /// IntEnum throws when it reads 6.
    /// </summary>
    public enum AtlasPisteType
    {
        Unknown = 0,
        EURO_Green = 1,
        EURO_Blue = 2,
        EURO_Red = 3,
        EURO_Black = 4,
        EURO_Itinerary = 5,
        USA_Green = 7,
        USA_Blue = 8,
        USA_BlackDiamond = 9,
        USA_DoubleBlackDiamond = 10,
        USA_Extreme = 11,
    }

    #endregion
}
