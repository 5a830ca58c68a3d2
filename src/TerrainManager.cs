/*
 * Answers terrain queries: altitude, surface normal, height range and whether a point lies in the
 * map. Latitude and longitude are converted to planar or model coordinates and then passed to
 * TerrainFacade. In Awake the component registers itself as GeometryFacade.Terrain and loads the
 * map metadata, which GetPisteColors uses to look up colours by region.
 */
using UnityEngine;
using AssemblyCSharp;

/**
 * TerrainManager handles various Terrain processes like setting up the Terrain, leveling the trails etc.
 */

public class TerrainManager : MonoBehaviour, IMapDataInterface
{
    AssemblyCSharp.MapMetaData mapMetaData;
    /// <summary>
    /// A zero vector means the bounds have not been computed yet.
    /// </summary>
    Vector2 heightBounds;

    public AssemblyCSharp.MapMetaData
        MapMetaData
    {
        get
        {
            return this.mapMetaData;
        }
    }

    void Awake()
    {
        GeometryFacade.Terrain = this;
        LoadMetaData();
    }

    public PisteColorsConfig GetPisteColors()
    {
        return CurrentApplicationInfo.GetPisteColors(this.MapMetaData.Region);
    }

    public float GetAltitudeFromLatLon(float lat, float lon, bool surface)
    {
        Vector2 plane = CoordinateGeometry.WorldToPlane(lat, lon);
        return this.GetAltitude(plane.x, plane.y, surface);
    }

    public float GetAltitude(float x, float y, bool surface)
    {
        return TerrainFacade.Instance.GetAltitude(x, y);
    }

    public Vector3 GetNormalFromLatLon(float lat, float lon, bool surface)
    {
        Vector2 plane = CoordinateGeometry.WorldToPlane(lat, lon);
        return this.GetNormal(plane.x, plane.y, surface);
    }
    
    public Vector3 GetNormal(float x, float y, bool surface)
    {
        return TerrainFacade.Instance.GetNormal(x, y);
    }

    public Vector2 GetHeightBounds()
    {
        // Reads the tile bounds on the first call and keeps them afterwards. Bounds that really
        // are (0, 0) are read again on every call.
        if (this.heightBounds == Vector2.zero)
        {
            var bounds = TerrainFacade.Instance.GetTileBounds();
            // Keeps only the vertical range: x holds the lowest height and y the highest.
            this.heightBounds = new Vector2(bounds.min.y, bounds.max.y);
        }

        return this.heightBounds;
    }

    public bool IsInMap(float x, float y)
    {
        // "In map" means inside the surrounding terrain, not only the inner terrain.
        return this.IsInOuterTerrain(x, y);
    }

    public bool IsInMapFromLatLon(float latitude, float longitude)
    {
        Vector3 point = CoordinateGeometry.WorldToModel(latitude, longitude, true);
        // Uses the model x and z coordinates, because y is the height axis.
        return this.IsInMap(point.x, point.z);
    }

    public bool IsInInnerTerrain(float x, float z)
    {
        return TerrainFacade.Instance.IsInInnerTerrain(x, z);
    }

    public bool IsInOuterTerrain(float x, float z)
    {
        return TerrainFacade.Instance.IsInSurroundingTerrain(x, z);
    }

    private void LoadMetaData()
    {
        this.mapMetaData = AssetManager.LoadXmlSerializedAsset<AssemblyCSharp.MapMetaData>(AssetManager.Instance.GetMapMetaDataPath(), AssemblyCSharp.LogLevel.Error);
        if (this.mapMetaData != null)
        {
            // Initialise runs only when loading succeeded; otherwise mapMetaData stays null and
            // the failure is logged.
            this.mapMetaData.Initialise();
        }
        else
        {
            Debug.LogError("mapMetaData is null");
        }
    }
}
