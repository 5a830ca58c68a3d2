/*
 * Loads zone polygons for the selected map area into ManagedZones, keyed by zone name, and draws
 * them with line renderers chosen per zone type. Users can then pick, highlight, show, unload and
 * save those zones. Start must run before BuildObjects, because loading picks renderers from the
 * contour table that Start builds. BuildObjects loads every contour zone type from the app skin
 * and sets hasBoundaries, which gates selection, lookup, highlighting, boundary display and
 * saving. ShowZones switches what the terrain displays: either a shader layer through the
 * LayerManager or one polygon zone type through terrainZones.
 */
#define DALVOLIX_DEV

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AssemblyCSharp;

public class ZoneManager : MonoBehaviour, IObjectManager, IMapDataLoader
{
	public TerrainZones terrainZones;
	public Dictionary<string, ZoneManagedObject> ManagedZones = new Dictionary<string, ZoneManagedObject>();
	public Material LineMaterialNormal;
	public Material LineMaterialInverted;
	
	GenericLineRenderer lineRendererPolygonsNormal;
	GenericLineRenderer lineRendererPolygonsInverted;

	/// <summary>
	/// Renderer and line width for one contour zone type from the app skin.
	/// </summary>
	private class ContourLineRenderer
	{
		public GenericLineRenderer renderer;
		public float lineWidth;
	}
	private Dictionary<ZoneType, ContourLineRenderer> lineRenderersContours;

	private ZoneType currentZone;
	bool hasBoundaries;
	bool hasUnreliableData;
	bool showBoundaries;
	public bool ZonesEnabled = true;
	public bool Highlighting = true;
	private bool popUpInfoEnabled = true;
	/// <summary>
	/// Zone type last passed to ShowZoneBoundaries; only zones of this type can be selected.
	/// </summary>
	private ZoneType showType;
	
	const string kZonesFolder = "Zones/";

	public ZoneType CurrentZone { get { return currentZone; } }
	public bool ShowBoundaries { get { return showBoundaries; } }
	public bool PopUpInfoEnabled { get { return popUpInfoEnabled; } }
	public IPopUp PopUp { get { return null; } }
	public bool NeedsHeightmapData { get { return false; } }

    public void ReadData(AssetManager assetManager)
    {
        
    }

    public void BuildObjects()
    {
        LoadZoneBoundaries();
    }
	
	void Start()
	{
		// All terrain polygon zones start disabled; ShowZones enables one later.
		terrainZones.SetZonesEnabled(false);
		lineRendererPolygonsNormal = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("Zones-Polygons", LineMaterialNormal, null);
		lineRendererPolygonsInverted = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("Zones-Polygons-Inverted", LineMaterialInverted, null);

		lineRenderersContours = new Dictionary<ZoneType, ContourLineRenderer>();
		// Builds one renderer per contour zone type; a type listed twice in the skin would make
		// Add throw.
		foreach (AppSkin.ContourZone zone in CurrentApplicationInfo.GetAppSkin().contourZones)
		{
			ContourLineRenderer lr = new ContourLineRenderer();
			lr.renderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("Zones-Contour-" + zone.zoneType, zone.material, null);
			lr.lineWidth = zone.lineWidth;
			lineRenderersContours.Add(zone.zoneType, lr);
		}
	}

	private void GetLineRenderers(ZoneType zoneType, out float lineWidth, out GenericLineRenderer rendererNormal, out GenericLineRenderer rendererInverted)
	{
		ContourLineRenderer clr;
		
		// Contour types draw normal and inverted lines with the same renderer. Any other type
		// falls back to the shared polygon renderers and the global line width.
		if (lineRenderersContours.TryGetValue(zoneType, out clr))
		{
			lineWidth = clr.lineWidth;
			rendererNormal = rendererInverted = clr.renderer;			
		}
		else
		{
			lineWidth = CurrentApplicationInfo.GetSettings().lineWidth;
			rendererNormal = lineRendererPolygonsNormal;
			rendererInverted = lineRendererPolygonsInverted;
		}
	}

	public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
	{
		selectedObject = null;
		bool selected = false;
		
		if (hasBoundaries && showBoundaries)
		{
			// Starting at the threshold means only a zone strictly closer than it can win. With a
			// threshold of 50 and zones at 30 and 20, the zone at 20 is chosen.
			float closestDistance = thresholdDistance;
			
			if (ZonesEnabled)
			{
				foreach (KeyValuePair<string, ZoneManagedObject> zone in ManagedZones)
				{
					if (zone.Value.Content.ZoneType == showType)
					{
						float thisDistance = 0;
						if (zone.Value.IsWithinDistance(target, thresholdDistance, out thisDistance) && thisDistance < closestDistance)
						{
							selected = true;
							selectedObject = zone.Value;
							closestDistance = thisDistance;
						}
					}
				}
			}	
		}
		
		return selected;
	}
	
	public void HighlightObject(string name, bool on)
	{
		if (hasBoundaries)
		{
            ZoneManagedObject zmo = GetZoneByName(name);
            if (zmo != null)
            {
                zmo.Highlight(on);
            }
		}
	}

	public string GetFolder(ISelectableObject iSelectableObject)
	{
		return string.Empty;
	}

	private static void LoadZoneData(AssetManager assetManager, ZoneType zoneType, TerrainZones terrainZones,
		float lineWidth, GenericLineRenderer lineRendererNormal, GenericLineRenderer lineRendererInverted, Dictionary<string, ZoneManagedObject> managedZones)
	{
		int levelCount = CurrentApplicationInfo.GetAppSkin().GetZoneLevelsCount(zoneType);
		LoadZoneData(assetManager, zoneType, levelCount, lineWidth, lineRendererNormal, lineRendererInverted, managedZones);
	}
	
	public static void LoadZoneData(AssetManager assetManager, ZoneType zoneType, int levelCount, float lineWidth,
		GenericLineRenderer lineRendererNormal, GenericLineRenderer lineRendererInverted, Dictionary<string, ZoneManagedObject> managedZones)
	{
		var localAssetsAvailable = false;
		// A level count of 0 or 1 gives one pass using the folder without a level. With 3 levels
		// it reads Level 1, Level 2 and Level 3.
		int levels = Mathf.Max(1, levelCount);
		for (int i = 0; i < levels; i++)
		{
			string zoneFolder = GetFolder(zoneType, levels == 1 ? 0 : i + 1);
			string zonePath = string.Format("{0}/{1}", assetManager.GetSelectedAreaMapObjectsPath(), zoneFolder);

			string[] zoneFiles = AssetManager.GetFiles(zonePath, LogLevel.Info);
			foreach (string file in zoneFiles)
			{
				var zoneName = System.IO.Path.GetFileNameWithoutExtension(file);
				ZonePolygonDef zonePolygonDef = null;
				if (assetManager.IsLocalData() && localAssetsAvailable)
				{
					zonePolygonDef = assetManager.LoadXmlMapObjectAsset<ZonePolygonDef>(zoneFolder, zoneName);
				}
				else
				{
					zonePolygonDef = AssetManager.LoadBinarySerializedAsset<ZonePolygonDef>(file, LogLevel.Warning);
				}
				
				// Files that fail to load are skipped.
				if (zonePolygonDef != null)
				{
					LoadZonePolygon(zonePolygonDef, lineWidth, lineRendererNormal, lineRendererInverted, managedZones);
				}
			}
		}
	}

	private static ZoneManagedObject LoadZonePolygon(ZonePolygonDef polygonDef, float lineWidth, 
		GenericLineRenderer lineRendererNormal, GenericLineRenderer lineRendererInverted, Dictionary<string, ZoneManagedObject> managedZones)
	{
		ZoneManagedObject zone = new ZoneManagedObject();
		zone.LoadZone(lineWidth, lineRendererNormal, lineRendererInverted, polygonDef);

		ZoneManagedObject dupe;
		// A duplicate name is logged with both zones' type and level. The Add that follows then
		// throws, because Dictionary.Add rejects an existing key.
		if (managedZones.TryGetValue(zone.Content.Name, out dupe))
		{
			Debug.LogError("Zone with name '" + zone.Content.Name + "' already exists. Existing zone: " + dupe.Content.ZoneType + 
				" level: " + dupe.Content.Level + "; Current zone: " + zone.Content.ZoneType + " level: " + zone.Content.Level + ". ");
		}
		
		managedZones.Add(zone.Content.Name, zone);
		return zone;
	}
	
	private static string GetFolder(ZoneType type, int level)
	{
		int levelCount = CurrentApplicationInfo.GetAppSkin().GetZoneLevelsCount(type);
		// For Moguls with two levels and level 1 this gives "Zones/Moguls/Level 1". With a single
		// level it gives "Zones/Moguls" whatever level is passed.
		return string.Format("{0}{1}{2}",
			kZonesFolder, 
			type, 
			levelCount > 1 ? "/Level " + level : string.Empty);
	}
	
	public bool HasUnreliableData()
	{
		return hasUnreliableData;
	}

	public ZoneManagedObject GetZoneByName(string name)
	{
		// Returns null until boundaries are loaded. It scans the values comparing Content.Name
		// rather than looking up the dictionary key.
		if (hasBoundaries)
		{
			foreach(ZoneManagedObject zoneManagedObject in ManagedZones.Values)
			{
				if (zoneManagedObject.Content.Name == name)
					return zoneManagedObject;
			}
		}
		return null;
	}
	
	public void RefreshZoneNames()
	{
		// Copied first because the dictionary is cleared and refilled. Each zone is re-keyed by
		// GetName(), and two zones with the same name would make Add throw.
		ZoneManagedObject[] zones = this.ManagedZones.Values.ToArray();
		this.ManagedZones.Clear();
		foreach(ZoneManagedObject zone in zones)
		{
			this.ManagedZones.Add(zone.GetName(), zone);
		}
	}

	public bool ZoneExists(string name)
	{
		return GetZoneByName(name) != null;
	}

	public ZoneManagedObject LoadZonePolygon(ZonePolygonDef polygonDef)
	{
		float lineWidth;
		GenericLineRenderer lineRendererNormal;
		GenericLineRenderer lineRendererInverted;
		GetLineRenderers(polygonDef.ZoneType, out lineWidth, out lineRendererNormal, out lineRendererInverted);

		return LoadZonePolygon(polygonDef, lineWidth, lineRendererNormal, lineRendererInverted, ManagedZones);
	}

	public void UnloadZone(ZoneManagedObject managedZone)
	{
		if (managedZone != null)
		{
			managedZone.Show(false);
			// Hides the zone, then removes the entry stored under its current GetName().
			ManagedZones.Remove(managedZone.GetName());
		}
	}

	public void UnloadAll()
	{
		// Copied to an array because UnloadZone removes entries, and a Dictionary cannot be
		// changed while a foreach runs over it.
		ZoneManagedObject[] zones = this.ManagedZones.Values.ToArray();
		foreach (ZoneManagedObject managedZone in zones)
		{
			UnloadZone(managedZone);
		}
	}

	public void SaveZoneData(AssetManager assetManager, IEnumerable<ZoneManagedObject> zones = null)
	{
        // Defaults to every managed zone.
        if (zones == null)
        {
            zones = ManagedZones.Values;
        }

        // Nothing is written until boundaries have been loaded.
        if (hasBoundaries)
		{
			// Clear out existing
			PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, kZonesFolder, false);

			foreach (ZoneManagedObject zone in zones)
			{
				// Binary is always written; XML is written only when working on local data.
				PersistBinaryZoneData(assetManager, zone);
				if (assetManager.IsLocalData())
				{
					PersistXmlZoneData(assetManager, zone);
				}
			}
		}
	}

	public void ShowZoneBoundaries(ZoneType zoneType, bool on)
	{
		if (hasBoundaries && ManagedZones != null)
		{
			showBoundaries = on;
			showType = zoneType;
			
			foreach (ZoneManagedObject zone in ManagedZones.Values)
			{
				bool show = false;
				if (zone.Content.ZoneType == zoneType)
				{
					show = on;
				}
				zone.Show(show);
			}
		}
	}
	
	public void ShowZones(ZoneType zoneType)
	{
		// Clears any enabled polygon zone before the chosen type is applied.
		terrainZones.SetZonesEnabled(false);
		
		currentZone = zoneType;
		
		switch (zoneType)
		{
			// None shows the unreliable-data polygons, and unlisted types clear the layer.
			case ZoneType.None:
				ShowPolygonZoneType(ZoneType.UnreliableData);
				break;
			case ZoneType.Altitude:
				ShowLayerZoneType(LayerType.Altitude);
				break;
			case ZoneType.Aspect:
				ShowLayerZoneType(LayerType.Aspect);
				break;
			case ZoneType.Gradient:
				ShowLayerZoneType(LayerType.Gradient);
				break;
			case ZoneType.AvalancheHotSpot:
				ShowLayerZoneType(LayerType.AvalancheRisk);
				break;
			case ZoneType.Flats:
				ShowLayerZoneType(LayerType.Flats);
				break;
			case ZoneType.Crevasses:
				ShowPolygonZoneType(ZoneType.Crevasses);
				break;
			case ZoneType.Moguls:
				ShowPolygonZoneType(ZoneType.Moguls);
				break;
			case ZoneType.OutOfBounds:
				ShowPolygonZoneType(ZoneType.OutOfBounds);
				break;
			case ZoneType.Beginners:
				ShowPolygonZoneType(ZoneType.Beginners);
				break;
			case ZoneType.ImpenetrableForest:
				ShowPolygonZoneType(ZoneType.ImpenetrableForest);
				break;
			case ZoneType.UnreliableData:
				ShowPolygonZoneType(ZoneType.UnreliableData);
				break;
			case ZoneType.FunPark:
				ShowPolygonZoneType(ZoneType.FunPark);
				break;
			default:
				ShowLayerZoneType(LayerType.None);
				break;
		}
		
		// Remembers the choice in user settings.
		UserSettings.SelectedZone = zoneType;
	}

	private void ShowLayerZoneType(LayerType layerType)
	{
		Terrascope.Instance.LayerManager.SetCurrentLayer(layerType);
	}
	
	private void ShowPolygonZoneType(ZoneType zoneType)
	{
		// A polygon zone replaces any shader layer.
		Terrascope.Instance.LayerManager.SetCurrentLayer(LayerType.None);
		terrainZones.SetZoneEnabled(zoneType, true);
	}
	
	void LoadZoneBoundaries()
	{
		var appSkin = CurrentApplicationInfo.GetAppSkin();
		appSkin.ValidateZones();
		
		LoadZoneBoundaries(appSkin.contourZones, true);
		// Set only after loading; until then selection, lookup, highlighting and saving do
		// nothing.
		hasBoundaries = true;

		CountUnreliableDataZones();
		
		// Resets the selection to None, which ShowZones displays as the unreliable-data polygons.
		UserSettings.SelectedZone = ZoneType.None;
		ShowZones(UserSettings.SelectedZone);
	}
	
	private void LoadZoneBoundaries(AppSkin.Zone[] zoneTypes, bool activateZones)
	{
		foreach (AppSkin.Zone type in zoneTypes)
		{
			float lineWidth;
			GenericLineRenderer lineRendererNormal;
			GenericLineRenderer lineRendererInverted;
			GetLineRenderers(type.zoneType, out lineWidth, out lineRendererNormal, out lineRendererInverted);

			LoadZoneData(AssetManager.Instance, type.zoneType, terrainZones, lineWidth, lineRendererNormal, lineRendererInverted, ManagedZones);

			if (activateZones)
			{
				// Shows every loaded zone of this type, including zones loaded earlier.
				foreach (ZoneManagedObject zone in ManagedZones.Values)
				{
					if (zone.Content.ZoneType == type.zoneType)
					{
						zone.Show(true);
					}
				}
			}
		}
	}

	void CountUnreliableDataZones()
	{
		// Only checks whether any file exists in the level 0 unreliable-data folder; nothing is
		// loaded.
		string zoneFolder = GetFolder(ZoneType.UnreliableData, 0);
		string zonePath = string.Format("{0}/{1}", AssetManager.Instance.GetSelectedAreaMapObjectsPath(), zoneFolder);
		string[] zoneFiles = AssetManager.GetFiles(zonePath, LogLevel.Info);
		hasUnreliableData = zoneFiles.Length > 0 ? true : false;
	}
	
	private void PersistBinaryZoneData(AssetManager assetManager, ZoneManagedObject zmo)
	{
		// The path is the zone's type and level folder plus its formatted name.
		var path = GetFolder(zmo.Content.ZoneType, zmo.Content.Level) + "/" + PathFormatting.FormatContentFilename(zmo.Content.Name);

		ZonePolygonDef data = zmo.Content;
		if (assetManager.IsLocalData())
		{
			// Local data is also written to the source and local map-object folders, in addition
			// to the regular folder written below.
			BinarySerialization.SerializeToFile(data, assetManager.GetSelectedAreaSourceMapObjectsPath() + "/" + path + ".bytes", true);
			BinarySerialization.SerializeToFile(data, assetManager.GetSelectedAreaLocalMapObjectsPath() + "/" + path + ".bytes", true);
		}
		BinarySerialization.SerializeToFile(data, assetManager.GetSelectedAreaMapObjectsPath(false) + "/" + path + ".bytes", true);
	}
	
	private void PersistXmlZoneData(AssetManager assetManager, ZoneManagedObject zmo)
	{
		assetManager.SaveMapObjectXml<ZonePolygonDef>(zmo.Content, GetFolder(zmo.Content.ZoneType, zmo.Content.Level), zmo.Content.Name);
	}

	public bool HasData(ZoneType zoneType)
	{
		var skin = CurrentApplicationInfo.GetAppSkin();

		// Shader zones always report data, contour types need at least one loaded zone, and
		// polygon types ask terrainZones. The checks run in this order, so a type that appears in
		// several skin lists is answered by the first match.
		if (skin.shaderZones.Any(z => z.zoneType == zoneType) || skin.otherShaderZones.Any(z => z == zoneType))
		{
			return true;
		}
		else if (skin.contourZones.Any(z => z.zoneType == zoneType))
		{
			return ManagedZones.Values.Any(z => z.Content.ZoneType == zoneType);
		}
		else if (skin.polygonZones.Any(z => z.zoneType == zoneType))
		{
			return terrainZones.HasData(zoneType);
		}
		else
		{
			// A type found in none of the skin lists logs an error and returns false.
			Debug.LogError("Unknown zone type: " + zoneType);
		}

		return false;
	}
}
