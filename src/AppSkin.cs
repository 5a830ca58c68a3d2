/*
 * Holds the scene's shared colour palette and zone settings, which are edited in the Inspector as
 * serialized arrays, and answers colour lookups for map lines, paths and zones. Callers reach it
 * through the static Instance, which finds the component in the scene once and then caches it.
 * Each lookup is a linear search over its array that returns the first matching entry, or logs an
 * error and falls back when nothing matches. Zones are spread over three arrays that are searched
 * in a fixed order, and ValidateZones reports any ZoneType listed more than once across them.
 */
using UnityEngine;
using AssemblyCSharp;

public class AppSkin : MonoBehaviour
{
	public Color TrackColorForMenusBlue;
	public Color SymbolColorForMenus;
	public Color SymbolColorForMenusLightTone;
	public Color MapSymbolHighlightColor;

	public Color ControlLabelColorBlackPistes;
	public Color ControlLabelColorNonBlackPistes;
	/// <summary>
	/// Every line and boundary getter below returns this colour instead of the normal one whenever
	/// its highlight argument is true.
	/// </summary>
	public Color LineHighlightColour;

    [Header("*Lift")]
    public PathColorsConfig.Line Lift;
   
	[Header("*Aspect Key")]
	public Color[] AspectKeyColors_N;
	public Color[] AspectKeyColors_NE;
	public Color[] AspectKeyColors_E;
	public Color[] AspectKeyColors_SE;
	public Color[] AspectKeyColors_S;
	public Color[] AspectKeyColors_SW;
	public Color[] AspectKeyColors_W;
	public Color[] AspectKeyColors_NW;
		
	[Header("*Paths")]
	public PathColor[] pathColors;
	
	[Header("*Altitude")]
	public Color[] altitudeColors;
	
	[Header("*Zones")]
	public PolygonZone[] polygonZones;
	public ContourZone[] contourZones;
	public Zone[] shaderZones;
	public ZoneType[] otherShaderZones;
	
	[System.Serializable]
	public class PathColor 
	{
		public PathType type;
		public Color color = Color.white;
	}
	
	[System.Serializable]
	public class Zone
	{
		public ZoneType zoneType;
		/// <summary>
		/// Starts with one white level so that a newly added zone already has a valid level 0.
		/// </summary>
		public Color[] levels = new Color[] { Color.white };
	}
	
	[System.Serializable]
	public class PolygonZone : Zone
	{
		public bool IsAlwaysOn;
	}
	
	[System.Serializable]
	public class ContourZone : Zone
	{
		public Material material;
		public float lineWidth = 0.002f;
	}
	
	/// <summary>
	/// Returns the colour of the first entry whose type matches. With no match it logs an error and
	/// returns white, so a missing entry shows as white lines instead of stopping the caller.
	/// </summary>
	public Color GetPathColor(PathType type)
	{
		foreach(PathColor pathColor in pathColors)
		{
			if(pathColor.type == type)
			{
				return pathColor.color;
			}
		}
		
		Debug.LogError("Failed to find color for path: " + type);
		return Color.white;
	}
	
	/// <summary>
	/// Searches polygon zones, then shader zones, then contour zones, and returns the first match,
	/// so a type listed in two arrays resolves to the entry in the earlier array. When no array
	/// lists the type, it logs an error and returns null.
	/// </summary>
	Zone GetZone(ZoneType zone)
	{
		foreach(Zone polygonZone in polygonZones)
		{
			if(polygonZone.zoneType == zone)
			{
				return polygonZone;
			}
		}
		
		foreach(Zone shaderZone in shaderZones)
		{
			if(shaderZone.zoneType == zone)
			{
				return shaderZone;
			}
		}
		
		foreach( ContourZone contourZone in contourZones)
		{
			if(contourZone.zoneType == zone)
			{
				return contourZone;
			}
		}
		
		Debug.LogError("AppSkin doesn't have zone " + zone);
		return null;
	}
	
	public int GetZoneLevelsCount(ZoneType zoneType)
	{
		return GetZone(zoneType).levels.Length;
	}
	
	protected static AppSkin instance;
	/// <summary>
	/// FindObjectOfType runs only while the cached field is null, and a found component is reused
	/// from then on. When the scene has none, this logs a warning, returns null and searches again
	/// on the next access.
	/// </summary>
	public static AppSkin Instance 
	{
		get
		{
			if (instance == null) 
			{
				instance = FindObjectOfType(typeof(AppSkin)) as AppSkin;
				
				if (instance == null) {
					Debug.Log("Warning: there should always be an instance of AppSkin in the scene. Copy _GlobalCrossScenesContent from the scene GM Winter v10 DSM_Jordan_basedOnCasey and paste it into your scene (replace your older copy in the scene if it exists)");
				}
			}
			return instance;
		}
	}
	 
	public Color GetPisteLineColour(PisteContent content, bool highlight)
    {
        // The normal piste colour comes from the terrain manager's piste colours, not from this
        // skin's fields.
        return highlight ? LineHighlightColour : Terrascope.Instance.TerrainManager.GetPisteColors().GetLineColor(content);
    }

    public Color GetZoneBoundaryColour(ZoneType zoneType, int level, bool highlight)
    {
        if (highlight)
        {
            return LineHighlightColour;
        }
	
        Zone zone = GetZone(zoneType); 
        // An out-of-range level is logged and then clamped. For example, with three levels a
        // request for level 5 uses index 2, and a request for level -1 uses index 0.
        if (level < 0 || level >= zone.levels.Length)
        {
            Debug.LogError("Zone type " + zoneType + " doesn't have level index " + level + ", it has only " + zone.levels.Length + " levels");
            level = Mathf.Clamp(level, 0, zone.levels.Length - 1);
        }

        return zone.levels[level];
    }

    public Color GetLiftLineColour(bool highlight)
    {
        return highlight ? LineHighlightColour : Lift.lineColor;
    }

    public Color GetTrackLineColour(bool highlight)
    {
        // The normal track colour is the primary colour of the current application's colour
        // scheme.
        return highlight ? LineHighlightColour : CurrentApplicationInfo.GetColorScheme<FMColorSchemeBase>().GetPrimary();
    }

    /// <summary>
    /// Expects a level from 0 up to GetZoneLevelsCount minus one. For a level past the end, the
    /// message below is logged before the array is indexed.
    /// </summary>
    public Color GetZoneColor(ZoneType type, int level)
    {
      	Zone zone = GetZone(type);
        if(level >= zone.levels.Length)
        {
            Debug.LogError("Zone " + type + " doesn't have level " + level + ", it only has " + zone.levels.Length + " levels");
        }
		
        return zone.levels[level];
    }
	 
	public Color GetZoneKeyColor(ZoneType type)
	{		
		// Takes level 0 and moves it 20% toward white while keeping the original alpha. For
		// example, (0.5, 0, 0, 0.4) becomes (0.6, 0.2, 0.2, 0.4), whereas Lerp on its own would
		// have raised the alpha to 0.52.
		Color color = GetZoneColor(type, 0);
		Color resultColor = Color.Lerp(color, Color.white, 0.2f);
		resultColor.a = color.a;
		return resultColor;
	}
	 
	/// <summary>
	/// Collects every ZoneType from the three arrays in the same order GetZone searches them,
	/// skipping duplicates and logging each one.
	/// </summary>
	System.Collections.Generic.List<ZoneType> GetZones()
	{
		System.Collections.Generic.List<ZoneType>  combinedZones = new System.Collections.Generic.List<ZoneType>();
		AddZones(polygonZones, combinedZones);
		AddZones(shaderZones, combinedZones);
		AddZones(contourZones, combinedZones);
		return combinedZones;
	}
	
	/// <summary>
	/// Calls GetZones only for its duplicate errors and discards the list it returns.
	/// </summary>
	public void ValidateZones()
	{
		GetZones();
	}
	 
	void AddZones(Zone[] zones, System.Collections.Generic.List<ZoneType> combinedZones)
    {
        foreach (Zone zone in zones)
        {
            // The first occurrence of a type is kept. Each later occurrence is logged with this
            // component as the context object, so the Inspector can point at it.
            if (combinedZones.Contains(zone.zoneType))
            {
                Debug.LogError("Duplicated entry for ZoneType " + zone.zoneType + " in AppSkin", this);
                continue;
            }
            combinedZones.Add(zone.zoneType);
        }
    }
	
	/// <summary>
	/// Looks only in polygonZones. A type that appears only in the shader or contour arrays logs an
	/// error and counts as not always on.
	/// </summary>
	public bool IsAlwaysOnPolygonZone(ZoneType zone)
	{
		foreach(PolygonZone polygonZone in polygonZones)
		{
			if(polygonZone.zoneType == zone)
			{
				return polygonZone.IsAlwaysOn;
			}
		}
		
		Debug.LogError("AppSkin doesn't have polygon zone " + zone);
		return false;
	}
}
