/*
 * Resolves every file and folder location for the selected country and area, and loads and saves
 * that area's assets at those locations. SetArea picks the country and area. IsLocalData (editor
 * plus the UseLocalDataInEditor flag) then decides whether area paths sit under a local data
 * folder beside the project or under the persistent data folder. Streaming paths switch between
 * that local folder and a relative server path built from the application type and build number.
 * The load helpers check that a file exists, log at a level the caller chooses, and deserialize
 * binary, native or XML data. The save helpers write binary copies into each tree that applies,
 * and Init creates the one shared instance that Instance returns.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AssemblyCSharp;

/// <summary>
/// Path provider for the terrain layer: its overrides supply heightmap, texture, grid, settings and
/// surrounding-terrain locations, all rooted in the selected area.
/// </summary>
public class AssetManager : TerrainFacade.AssetManager
{
    /// <summary>
    /// Country and area segments appended to almost every area path; they are read at each call, so
    /// SetArea redirects every later path.
    /// </summary>
    public string SelectedCountry;
    public string SelectedArea;
    /// <summary>
    /// Has an effect only inside the editor; see IsLocalData.
    /// </summary>
    public bool UseLocalDataInEditor;
    public bool LoadFromXml;
    
    /// <summary>
    /// Per-instance persistent root, set in the constructor and replaced by
    /// OverridePersistenDataPath for the shared instance.
    /// </summary>
    [NonSerialized]
    private string persistentDataPath;
    [NonSerialized]
    private static string s_persistentDataPath;
    /// <summary>
    /// Cached local data root, filled lazily by SetLocalPath; localPathSet records whether the
    /// cache holds a value, and ResetLocalPath clears it to force a rebuild.
    /// </summary>
    private string LocalPath = string.Empty;

    private bool localPathSet;

    /// <summary>
    /// File names that the getters below combine with the area's Configs, Heightmaps or Zones
    /// folder.
    /// </summary>
    private const string surroundingTerrainDataFilename = "SurroundingTerrain.bytes";
    private const string borderSettingsFilename = "BorderSettings.xml";
    private const string zonesFilename = "Zones.unity3d";
    private const string housesFilename = "Houses.unity3d";

    private const string kBigMapSettingsFileName = "BigMapSettings.xml";

    public const string kGridFileName = "Grid.txt";
    public const string kMetaDataFileName = "MapMetaData.xml";
    public const string kAreaConfigFileName = "AreaConfig.xml";

    public const string kHeightmapFolder = "Heightmaps";
    public const string kDeltaHeightmapFolder = "DeltaHeightmapsDSM";

    public const string kInfoFolder = "Info";
    public const string kInfoInfoFile = "info.html";
    public const string kInfoWeatherFile = "weather.html";

    /// <summary>
    /// Application type used in the server data path; the constructor maps the test runners to Ski.
    /// </summary>
    private AssemblyCSharp.ApplicationType currentApplication;

    /// <summary>
    /// Shared instance created by Init; HasInstance checks it without the error that Instance logs.
    /// </summary>
    protected static AssetManager instance;

    /// <summary>
    /// Folder names used by GetSourceWebContentPath and GetWebWebContentPath.
    /// </summary>
    public const string kSourceWebContentFolder = "WebContent";
    public const string kWebWebContentFolder = "Content";

    public AssetManager()
    {
        // Takes the static override when one was set before construction, so every AssetManager
        // created after OverridePersistenDataPath picks it up, copies included.
        persistentDataPath = s_persistentDataPath ?? Application.persistentDataPath;

        currentApplication = CurrentApplicationInfo.GetApplicationType();
        // Area load and run test builds reuse the Ski data, so GetFTPDataPath resolves under the
        // Ski folder for them.
        if (currentApplication == ApplicationType.AreaLoadTests || currentApplication == ApplicationType.AreaRunTests)
        {
            currentApplication = ApplicationType.Ski;
        }
    }

    /// <summary>
    /// Changes the persistent root for the shared instance and every later instance; instances
    /// created earlier, such as copies, keep their old root, and Application.persistentDataPath is
    /// left unchanged.
    /// </summary>
    public static void OverridePersistenDataPath(string value)
    {
        Debug.LogWarning("Persistent data path on AssetManager was overrided to: " + value + ". This should be used with caution, because it overrides persistenDataPath only for main AssetManager and any AssetManagers that area created afterwards, but not on Appplication.persistentDataPath");
        s_persistentDataPath = value;

        if (HasInstance())
        {
            instance.persistentDataPath = s_persistentDataPath;
        }
    }

    public static bool HasInstance()
    {
        return instance != null;
    }

    public static AssetManager Instance
    {
        get
        {
            // Logs when read before Init but still returns null, so the caller fails on first use
            // of the result rather than here.
            if (instance == null)
            {
                Debug.LogError("Instance of " + typeof(AssetManager) + " is not initialized");
            }
            return instance;
        }
    }

    /// <summary>
    /// Creates the shared instance only once; a second call logs an error and keeps the existing
    /// instance.
    /// </summary>
    public static void Init(bool tryLoadingEditorSettings)
    {
        if (instance != null)
        {
            Debug.LogError("Instance of " + typeof(AssetManager) + " is already initialized");
            return;
        }
        instance = new AssetManager();

        // No editor settings are loaded here; asking for them only logs an error, and the new
        // instance keeps its defaults.
        if (tryLoadingEditorSettings)
        {
            Debug.LogError("Can not load Editor settings not in Editor");
        }
    }

    /// <summary>
    /// Copies the selection, the flags and the cached local path, and takes the local-data flag
    /// from the argument, so a copy can read the other tree for the same area. Its persistent root
    /// comes from the constructor, not from this instance.
    /// </summary>
    public AssetManager Copy(bool useLocalDataInEditor_)
    {
        return new AssetManager()
        {
            SelectedCountry = SelectedCountry,
            SelectedArea = SelectedArea,
            LoadFromXml = LoadFromXml,
            LocalPath = LocalPath,
            localPathSet = localPathSet,
            UseLocalDataInEditor = useLocalDataInEditor_
        };
    }

    public void SetArea(string country, string area)
    {
        SelectedCountry = country;
        SelectedArea = area;
    }

    /// <summary>
    /// Package root of the selected area: the local package folder when IsLocalData is true,
    /// otherwise the one under the persistent Data folder.
    /// </summary>
    public string GetSelectedAreaRootPath()
    {
        if (IsLocalData())
        {
            return GetSelectedAreaLocalPath();
        }
        return GetSelectedAreaPersistentPath();
    }

    /// <summary>
    /// Streaming root: the local Streaming folder in local mode, otherwise the relative server path
    /// from GetSelectedAreaFTPStreamingPath.
    /// </summary>
    public string GetSelectedAreaStreamingPath()
    {
        if (IsLocalData())
        {
            return GetSelectedAreaLocalStreamingPath();
        }
        return GetSelectedAreaFTPStreamingPath();
    }

    public string GetSelectedAreaTempZipsPath()
    {
        // Steps up one level from the Data folder and ends with a slash: with persistentDataPath
        // "/p" and area C/A the result is "/p/Data/../TempZips/C/A/", a sibling of Data.
        return GetPersistentDataPath() + "/../TempZips/" + SelectedCountry + "/" + SelectedArea + "/";
    }

    /// <summary>
    /// These three follow IsLocalData; the overloads that take a bool let callers choose the tree
    /// explicitly.
    /// </summary>
    public string GetSelectedAreaMapObjectsPath()
    {
        return GetSelectedAreaMapObjectsPath(IsLocalData());
    }
    public string GetSelectedAreaContentPath()
    {
        return GetSelectedAreaContentPath(IsLocalData());
    }
    public string GetSelectedAreaConfigsPath()
    {
        return GetSelectedAreaConfigsPath(IsLocalData());
    }
    /// <summary>
    /// The Source, Temp and Temp/Flat trees are rooted at the local data path whatever IsLocalData
    /// says; the enum member name becomes the folder, so ZipType.Content gives
    /// .../Source/C/A/Content.
    /// </summary>
    public string GetSelectedAreaSourceZipPath(BigMapResources.ZipType zipType)
    {
        return Path.Combine(GetSourcePath(), zipType.ToString());
    }

    public string GetSelectedAreaTempZipPath(BigMapResources.ZipType zipType)
    {
        return Path.Combine(GetTempPath(), zipType.ToString());
    }

    public string GetSelectedAreaTempFlatZipPath(BigMapResources.ZipType zipType)
    {
        return Path.Combine(GetTempFlatPath(), zipType.ToString());
    }

    /// <summary>
    /// XML sources sit in an extra Xml folder inside the source tree, and GetBackUpDirectoryName
    /// treats that parent name as a special case.
    /// </summary>
    public string GetSelectedAreaSourceXmlZipPath(BigMapResources.ZipType zipType)
    {
        return Path.Combine(GetSourcePath(), "Xml/" + zipType);
    }

    public string GetSelectedAreaSourceContentPath()
    {
        return GetSelectedAreaSourceZipPath(BigMapResources.ZipType.Content);
    }
    public string GetSelectedAreaSourceXmlContentPath()
    {
        return GetSelectedAreaSourceXmlZipPath(BigMapResources.ZipType.Content);
    }
    public string GetSelectedAreaSourceMapObjectsPath()
    {
        return GetSelectedAreaSourceZipPath(BigMapResources.ZipType.MapObjects);
    }
    public string GetSelectedAreaSourceXmlMapObjectsPath()
    {
        return GetSelectedAreaSourceXmlZipPath(BigMapResources.ZipType.MapObjects);
    }
    /// <summary>
    /// Appends the fixed folder from GetPlatformDir to the package root; the next method does the
    /// same for the streaming root.
    /// </summary>
    public string GetSelectedAreaPlatformPath()
    {
        return GetSelectedAreaRootPath() + "/" + GetPlatformDir();
    }
    public string GetSelectedAreaPlatformStreamingPath()
    {
        return GetSelectedAreaStreamingPath() + "/" + GetPlatformDir();
    }

    /// <summary>
    /// Reads &lt;content&gt;/&lt;folder&gt;/&lt;name&gt;.bytes and returns null when the file is
    /// missing (logged at the given level) or fails to deserialize.
    /// </summary>
    public T LoadContentAsset<T>(string assetTypeFolderName, string assetName, LogLevel fileNotFoundLogLevel) where T : class
    {
        return LoadBinarySerializedAsset<T>(GetSelectedAreaContentPath() + "/" + assetTypeFolderName + "/" + assetName + ".bytes", fileNotFoundLogLevel);
    }

    /// <summary>
    /// Same path as LoadContentAsset, but decoded with NativeSerialization; a missing file is
    /// logged as a warning.
    /// </summary>
    public T LoadNativeContentAsset<T>(string assetTypeFolderName, string assetName) where T : class
    {
        return LoadNativeSerializedAsset<T>(GetSelectedAreaContentPath() + "/" + assetTypeFolderName + "/" + assetName + ".bytes", LogLevel.Warning);
    }

    /// <summary>
    /// XML assets are read from the source tree rather than the package tree, so they always come
    /// from the local data root.
    /// </summary>
    public T LoadXmlContentAsset<T>(string assetTypeFolderName, string assetName, LogLevel fileNotFoundLogLevel) where T : class
    {
        return LoadXmlSerializedAsset<T>(GetXmlContentSourcePath(assetTypeFolderName, assetName), fileNotFoundLogLevel);
    }

    public T LoadXmlMapObjectAsset<T>(string assetTypeFolderName, string assetName) where T : class
    {
        return LoadXmlSerializedAsset<T>(GetXmlMapObjectsSourcePath(assetTypeFolderName, assetName), LogLevel.Warning);
    }

    /// <summary>
    /// A missing area config is logged as an error and yields null.
    /// </summary>
    public AreaConfiguration LoadAreaConfiguration()
    {
        return LoadXmlSerializedAsset<AreaConfiguration>(GetAreaConfigPath(), LogLevel.Error);
    }

    /// <summary>
    /// The name is formatted first, so the saved file name can differ from assetName; map object
    /// XML uses .xfd while content XML uses .xfc.
    /// </summary>
    public void SaveMapObjectXml<T>(T item, string assetTypeFolderName, string assetName)
    {
        assetName = PathFormatting.FormatContentFilename(assetName);
        XmlSerialization.SerializeToFile(item, GetSelectedAreaSourceXmlMapObjectsPath() + "/" + assetTypeFolderName + "/" + assetName + ".xfd");
    }

    public void SaveMapObjectBinary<T>(T item, string assetTypeFolderName, string assetName)
    {
        Save(BigMapResources.ZipType.MapObjects, item, assetTypeFolderName, assetName, false);
    }


    public void SaveContent<T>(T item, string assetTypeFolderName, string assetName, bool saveXml = false)
    {
        Save(BigMapResources.ZipType.Content, item, assetTypeFolderName, assetName, saveXml);
    }

    /// <summary>
    /// In local mode this first writes up to three copies: optional XML into the source Xml tree,
    /// then binary into the source tree and into the local package tree. The persistent package
    /// copy is written in every mode. Example: Content, folder "Items", name "x" writes
    /// Items/x.bytes under .../Source/C/A/Content, .../Packages/C/A/Content and
    /// &lt;persistent&gt;/Data/Packages/C/A/Content.
    /// </summary>
    public void Save<T>(BigMapResources.ZipType zipType, T item, string assetTypeFolderName, string assetName, bool saveXml)
    {
        string fileName = assetTypeFolderName + "/" + assetName + ".bytes";
        if (IsLocalData())
        {
            if (saveXml)
            {
                XmlSerialization.SerializeToFile(item, GetSelectedAreaSourceXmlZipPath(zipType) + "/" + assetTypeFolderName + "/" + assetName + ".xfc");
            }
            BinarySerialization.SerializeToFile(item, GetSelectedAreaSourceZipPath(zipType) + "/" + fileName);
            BinarySerialization.SerializeToFile(item, GetSelectedAreaLocalZipPath(zipType) + "/" + fileName);
        }
        BinarySerialization.SerializeToFile(item, GetSelectedAreaPersistentZipPath(zipType) + "/" + fileName);
    }

    /// <summary>
    /// Returns false with a null texture when the jpg is missing; the 4x4 size is only a start,
    /// because Texture2D.LoadImage resizes the texture to the decoded image.
    /// </summary>
    public bool LoadMapObjectImage(string assetTypeFolderName, string assetName, out Texture2D tex)
    {

        string fullPath = GetSelectedAreaImagePath(IsLocalData()) + "/" + assetTypeFolderName + "/" + assetName + ".jpg";

        if(!File.Exists(fullPath))
        {
            tex = null;
            return false;
        }

        byte[] imageBytes = File.ReadAllBytes(fullPath);
        tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        tex.LoadImage(imageBytes);

        return true;
    }

    public Texture2D LoadAreaImage(Texture2D defaultImage)
    {
        // The file is named after the area and sits directly in the area's Images folder, while
        // map object images sit in a subfolder.
        string fullPath = GetSelectedAreaImagePath(IsLocalData()) + "/" + SelectedArea + ".jpg";

        Debug.Log("Loading area image: " + fullPath);

        if (!File.Exists(fullPath))
        {
            // A missing image falls back to the caller's texture, which may itself be null.
            return defaultImage;
        }

        var imageBytes = File.ReadAllBytes(fullPath);

        // default area metadata image size is 640x290
		var tex = new Texture2D(640, 290, TextureFormat.ARGB32, false);
        // LoadImage replaces the preset 640x290 size with the image's own dimensions.
        tex.LoadImage(imageBytes);

        return tex;
    }

    /// <summary>
    /// With a null or empty assetName only the folder path is returned; otherwise the path of the
    /// .xfc file inside that folder.
    /// </summary>
    public string GetXmlContentSourcePath(string assetTypeFolderName, string assetName)
    {
        string path = GetSelectedAreaSourceXmlContentPath() + "/" + assetTypeFolderName;
        if (!string.IsNullOrEmpty(assetName))
        {
            path = path + "/" + assetName + ".xfc";
        }
        return path;
    }

    /// <summary>
    /// Same rule as GetXmlContentSourcePath, with the .xfd extension that SaveMapObjectXml writes.
    /// </summary>
    public string GetXmlMapObjectsSourcePath(string assetTypeFolderName, string assetName)
    {
        string path = GetSelectedAreaSourceXmlMapObjectsPath() + "/" + assetTypeFolderName;
        if (!string.IsNullOrEmpty(assetName))
        {
            path = path + "/" + assetName + ".xfd";
        }
        return path;
    }

    /// <summary>
    /// Backs up all four places map objects can live: local package, persistent package, binary
    /// source and XML source; BackUpContent does the same for content. BackUpDirectory skips
    /// missing folders.
    /// </summary>
    public void BackUpMapObjects()
    {
        BackUpDirectory(GetSelectedAreaLocalMapObjectsPath());
        BackUpDirectory(GetSelectedAreaMapObjectsPath(false));
        BackUpDirectory(GetSelectedAreaSourceMapObjectsPath());
        BackUpDirectory(GetSelectedAreaSourceXmlMapObjectsPath());
    }
    public void BackUpContent()
    {
        BackUpDirectory(GetSelectedAreaLocalContentPath());
        BackUpDirectory(GetSelectedAreaContentPath(false));
        BackUpDirectory(GetSelectedAreaSourceContentPath());
        BackUpDirectory(GetSelectedAreaSourceXmlContentPath());
    }

    /// <summary>
    /// Copies the folder and its subfolders into a timestamped backup; does nothing when the source
    /// folder does not exist.
    /// </summary>
    private void BackUpDirectory(string source)
    {
        if (Directory.Exists(source))
        {
            DirectoryCopy(source, GetBackUpDirectoryName(source), true);
        }
    }

    /// <summary>
    /// Puts the backup in an OLD folder beside the source, with the source folder name and a
    /// timestamp appended below it.
    /// </summary>
    private string GetBackUpDirectoryName(string source)
    {
        DirectoryInfo parentDir = Directory.GetParent(source);
        string destDir = parentDir.FullName + "/OLD";

        //Special cases
        if (parentDir.Name == "Xml")
        {
            // For XML sources the parent is the Xml folder, so the backup goes one level higher:
            // .../Source/C/A/Xml/Content is backed up under .../Source/C/A/OLD/Xml, apart from the
            // binary backups in .../Source/C/A/OLD.
            destDir = Directory.GetParent(parentDir.FullName).FullName + "/OLD/Xml";
        }

        // Splits on the last forward slash, which matches how the getters here build paths; the
        // extracted name keeps its leading slash.
        string folderName = source.Substring(source.LastIndexOf('/'));
        // Local time to the second gives each backup run its own folder.
        return destDir + "/" + folderName + "/" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
    }


    public bool IsLocalData()
    {
        // Local mode is never on outside the editor, whatever the flag says.
        return UnityEngine.Application.isEditor && UseLocalDataInEditor;
    }

    /// <summary>
    /// The cache sits under the local data root in local mode; otherwise it sits directly under
    /// persistentDataPath, not under its Data subfolder.
    /// </summary>
    public string GetFPCachePath()
    {
        string persistentDataFolder = persistentDataPath;

        if (IsLocalData())
        {
            persistentDataFolder = GetLocalDataPath();
        }

        return persistentDataFolder + "/FPCache";
    }

    public string GetFPSettingsPath()
    {
        string persistentDataFolder = persistentDataPath;

        if (IsLocalData())
        {
            persistentDataFolder = GetLocalDataPath();
        }

        return persistentDataFolder + "Parse.settings";
    }

    /// <summary>
    /// useXml changes only the extension: FPCacheObject.xml or FPCacheObject.bytes in the FP cache
    /// folder.
    /// </summary>
    public string GetFPCacheObjectPath(bool useXml)
    {
        return string.Format("{0}/FPCacheObject.{1}", GetFPCachePath(), useXml ? "xml" : "bytes");
    }

    public string GetFPEditionsPath()
    {
        return string.Format("{0}/Editions.bytes", GetFPCachePath());
    }

    public string GetFPUserSubscriptionsPath()
    {
        return string.Format("{0}/UserPurchases.bytes", GetFPCachePath());
    }

    public string GetFPAreaListPath()
    {
        return string.Format("{0}/AreaList.bytes", GetFPCachePath());
    }

    /// <summary>
    /// The Source, Zips, Temp and Web trees are always rooted at the local data path, so they
    /// resolve the same way in and out of local mode.
    /// </summary>
    public string GetSourcePath()
    {
        return GetLocalDataPath() + "/Source/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetZipPath()
    {
        return GetLocalDataPath() + "/Zips/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetZipOSPath()
    {
        // Example: .../Zips/C/A/Android.
        return GetZipPath() + "/" + GetPlatformDir();
    }

    public string GetTempPath()
    {
        return GetLocalDataPath() + "/Temp/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetWebPath()
    {
        return GetLocalDataPath() + "/Web/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetTempFlatPath()
    {
        return GetTempPath() + "/Flat";
    }

    public string GetSourceWebContentPath()
    {
        return Path.Combine(GetSourcePath(), kSourceWebContentFolder);
    }

    public string GetWebWebContentPath()
    {
        return Path.Combine(GetWebPath(), kWebWebContentFolder);
    }

    public string GetBigMapSettingsFilePath()
    {
        // Config files sit in the Configs folder of the area root; formatting an enum writes its
        // member name, so the path ends in /Configs/BigMapSettings.xml.
        return string.Format("{0}/{1}/{2}", GetSelectedAreaRootPath(), BigMapResources.ZipType.Configs, kBigMapSettingsFileName);
    }

    public string GetGridFilePath()
    {
        return string.Format("{0}/{1}/{2}", GetSelectedAreaRootPath(), BigMapResources.ZipType.Configs, kGridFileName);
    }

    public string GetMapMetaDataPath()
    {
        return string.Format("{0}/{1}/{2}", GetSelectedAreaRootPath(), BigMapResources.ZipType.Configs, kMetaDataFileName);
    }

    public string GetBorderSettingsPath()
    {
        return string.Format("{0}/{1}/{2}", GetSelectedAreaRootPath(), BigMapResources.ZipType.Configs, borderSettingsFilename);
    }

    public string GetAreaConfigPath()
    {
        return string.Format("{0}/{1}/{2}", GetSelectedAreaRootPath(), BigMapResources.ZipType.Configs, kAreaConfigFileName);
    }

    public override string GetSurroundingTerrainDataPath()
    {
        // The surrounding terrain data lives with the heightmaps in the area root, while its game
        // object below lives in the platform folder.
        return string.Format("{0}/{1}/{2}", GetSelectedAreaRootPath(), BigMapResources.ZipType.Heightmaps, surroundingTerrainDataFilename);
    }

    public override string GetSurroundingTerrainGOPath()
    {
        // Always points at the mip level 0 variant without a skirt.
        return string.Format("{0}/{1}/{2}", GetSelectedAreaPlatformPath(), BigMapResources.ZipType.SurroundingTerrain, GetSurroundingTerrainGOFilename(0, false));
    }

    public static string GetSurroundingTerrainGOFilename(int mipmap, bool skirt)
    {
        // Static so callers can name other mip levels and skirt variants; a skirt adds -Skirt
        // before the extension.
        return string.Format("SurroundingTerrain{0}{1}.unity3d", GetMipmapName(mipmap), skirt ? "-Skirt" : string.Empty);
    }

    public string GetZonesGOPath() 
    {
        return string.Format("{0}/{1}/{2}", GetSelectedAreaPlatformPath(), BigMapResources.ZipType.Zones, zonesFilename);
    }

    public string GetHousesGOPath()
    {
        // The houses bundle shares the Zones folder with the zones bundle.
        return string.Format("{0}/{1}/{2}", GetSelectedAreaPlatformPath(), BigMapResources.ZipType.Zones, housesFilename);
    }


    public static string GetTextureLODSubPath(TexturesFolder tex, int LOD, int mipmap)
    {
        return string.Format("{0}/{1}", tex, GetLODSubPath(LOD, mipmap));
    }

    public override string GetTextureLODPath(TexturesFolder tex, int LOD, int mipmap)
    {
        // Texture tiles are platform-specific, so both the package and the streaming variant go
        // through the platform folder.
        return string.Format("{0}/{1}", GetSelectedAreaPlatformPath(), GetTextureLODSubPath(tex, LOD, mipmap));
    }

    public override string GetTextureLODStreamingPath(TexturesFolder tex, int LOD, int mipmap)
    {
        return string.Format("{0}/{1}", GetSelectedAreaPlatformStreamingPath(), GetTextureLODSubPath(tex, LOD, mipmap));
    }

    public static string GetHeightmapFolderName(bool delta)
    {
         // delta selects the DSM delta heightmaps instead of the base heightmaps.
         return delta ? kDeltaHeightmapFolder : kHeightmapFolder;
    }

    public static string GetHeightmapSubPath(bool delta)
    {
         return string.Format("{0}/{1}", BigMapResources.ZipType.Heightmaps, GetHeightmapFolderName(delta));
    }

    public static string GetHeightmapLODSubPath(bool delta, int LOD)
    {
        // Example: delta true and LOD 2 give Heightmaps/DeltaHeightmapsDSM/LOD2.
        return string.Format("{0}/{1}/{2}", BigMapResources.ZipType.Heightmaps, GetHeightmapFolderName(delta), "LOD" + LOD);
    }

    public override string GetHeightmapPath(bool delta)
    {
        // Heightmap paths end with a slash so callers can append file names directly, and they use
        // the area root rather than the platform folder.
        return string.Format("{0}/{1}/", GetSelectedAreaRootPath(), GetHeightmapSubPath(delta));
    }

    public override string GetHeightmapStreamingPath(bool delta)
    {
        return string.Format("{0}/{1}/", GetSelectedAreaStreamingPath(), GetHeightmapSubPath(delta));
    }

    public override string GetHeightmapLODPath(bool delta, int LOD)
    {
        return string.Format("{0}/{1}/", GetSelectedAreaRootPath(), GetHeightmapLODSubPath(delta, LOD));
    }

    public override string GetHeightmapLODStreamingPath(bool delta, int LOD)
    {
        return string.Format("{0}/{1}/", GetSelectedAreaStreamingPath(), GetHeightmapLODSubPath(delta, LOD));
    }

    public override BigMapGrid GetGrid()
    {
        // Builds a fresh grid from Grid.txt on every call; nothing is cached.
        BigMapGrid grid = new BigMapGrid();
        grid.Load(GetGridFilePath());
        return grid;
    }

    public override BigMapSettings GetBigMapSettings()
    {
        BigMapSettings settings = LoadXmlSerializedAsset<BigMapSettings>(GetBigMapSettingsFilePath(), LogLevel.Error);
        // Validate is called on the loaded object directly, so this expects the settings file to
        // exist and to deserialize.
        settings.Validate();
        return settings;
    }

    public override BorderSettings GetBorderSettings()
    {
        return LoadXmlSerializedAsset<BorderSettings>(GetBorderSettingsPath(), LogLevel.Error);
    }

    public string GetSelectedAreaPersistentPath()
    {
        // Package root inside the persistent Data folder: <persistent>/Data/Packages/C/A.
        return GetPersistentDataPath() + "/Packages/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetSelectedAreaImagePath(bool isLocal)
    {
        // Images come from the local data root only when true is passed; the callers here pass
        // IsLocalData().
        return string.Format("{0}/Images/{1}/{2}", isLocal ? GetLocalDataPath() : GetPersistentDataPath(), SelectedCountry, SelectedArea);
    }

    public string GetFTPDataPath()
    {
        // Relative server path versioned by application type and build number, for example
        // Data/Ski/<build> for Ski and the test runners.
        return "Data/" + currentApplication + "/" + GetBuildNumber();
    }

    public string GetSelectedAreaFTPStreamingPath()
    {
        return GetFTPDataPath() + "/Streaming/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetFTPZipsPath()
    {
        return GetFTPDataPath() + "/Zips";
    }

    public string GetSelectedAreaFTPZipsPath()
    {
        return GetFTPZipsPath() + "/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetSelectedAreaFTPSourcePath()
    {
        return GetFTPDataPath() + "/Source/" + SelectedCountry + "/" + SelectedArea;
    }


    public string GetFTPImagesPath()
    {
        return GetFTPDataPath() + "/Images";
    }

    public string GetSelectedAreaFTPImagesPath()
    {
        return GetFTPImagesPath() + "/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetBuildNumber()
    {
        // The same value versions both the server path and the local data root.
        return CoreAssembly.DataVersion2Part;
    }

    public string GetLocalDataPath()
    {
        // Computed on first use and cached until ResetLocalPath; the local root does not depend on
        // the selected area.
        if (!localPathSet)
        {
            SetLocalPath();
        }
        return LocalPath;
    }

    public static T LoadBinarySerializedAsset<T>(string path, LogLevel fileNotFoundLogLevel = LogLevel.Warning) where T : class
    {
        T value = null;
        // Returns null both for a missing file (logged at fileNotFoundLogLevel, or thrown with
        // LogLevel.Exception) and for data that fails to deserialize, which is always logged as an
        // error.
        if (ValidatePath(path, fileNotFoundLogLevel))
        {
            value = BinarySerialization.Deserialize<T>(File.ReadAllBytes(path));
            if (value == null)
            {
                Debug.LogError(string.Format("Failed to deserialize binary file: {0}", path));
            }
        }
        return value;
    }

    public static T LoadNativeSerializedAsset<T>(string path, LogLevel fileNotFoundLogLevel) where T : class
    {
        T value = null;
        if (ValidatePath(path, fileNotFoundLogLevel))
        {
            value = NativeSerialization.Deserialize<T>(File.ReadAllBytes(path));
            if (value == null)
            {
                Debug.LogError(string.Format("Failed to deserialize binary file: {0}", path));
            }
        }
        return value;
    }

    public static T LoadXmlSerializedAsset<T>(string path, LogLevel fileNotFoundLogLevel) where T : class
    {
        T value = null;
        if (ValidatePath(path, fileNotFoundLogLevel))
        {
            // Reads the whole file as text, so a failed parse logs the complete XML contents with
            // the path.
            String xml = File.ReadAllText(path);
            value = XmlSerialization.Deserialize<T>(xml);
            if (value == null)
            {
                Debug.LogError(string.Format("Failed to deserialize XML file: {0}; contents: {1}", path, xml));
            }
        }
        return value;
    }

    /// <summary>
    /// Overload for XML text already in memory: there is no file check, and it returns null on
    /// failure.
    /// </summary>
    public static T LoadXmlSerializedAsset<T>(string text) where T : class
    {
        T value = null;

        value = XmlSerialization.Deserialize<T>(text);
        if (value == null)
        {
            Debug.LogError(string.Format("Failed to deserialize XML file: contents: {0}", text));
        }

        return value;
    }

    public static void SaveAsBinary(object item, string path)
    {
        BinarySerialization.SerializeToFile(item, path);
    }

    public static void SaveAsNative(object item, string path)
    {
        // Unlike SaveAsBinary and SaveAsXml here, this creates a missing target folder before
        // writing.
        string dirPath = Path.GetDirectoryName(path);
        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }

        NativeSerialization.SerializeToFile(item, path);
    }

    public static void SaveAsXml<T>(T item, string path)
    {
        XmlSerialization.SerializeToFile(item, path);
    }

    public static bool ValidatePath(string path, LogLevel logLevel)
    {
        // With LogLevel.Exception a missing file throws from Log instead of returning false.
        bool exists = File.Exists(path);
        if (!exists)
        {
            Log(logLevel, string.Format("File {0} does not exist", path));
        }
        return exists;
    }

    public static string[] GetFiles(string path, LogLevel folderNotFoundLogLevel = LogLevel.Warning)
    {
        // A missing folder yields an empty array instead of an exception, so callers can loop over
        // the result without checking.
        if (Directory.Exists(path))
        {
            return Directory.GetFiles(path);
        }
        Log(folderNotFoundLogLevel, string.Format("Directory {0} does not exist", path));
        return new string[0];
    }

    private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        var dir = new DirectoryInfo(sourceDirName);
        var dirs = dir.GetDirectories();

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        var files = dir.GetFiles();
        foreach (var file in files)
        {
            var temppath = Path.Combine(destDirName, file.Name);
            // CopyTo is called without overwrite, so an existing file at the destination throws;
            // the timestamped destination from GetBackUpDirectoryName starts empty.
            file.CopyTo(temppath, false);
        }

        // If copying subdirectories, copy them and their contents to new location.
        if (copySubDirs)
        {
            foreach (var subdir in dirs)
            {
                var temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, copySubDirs);
            }
        }
    }

    public string GetPersistentDataPath()
    {
        // All persistent area data sits under a Data subfolder of persistentDataPath.
        return persistentDataPath + "/Data";
    }

    private static void Log(LogLevel level, string message)
    {
        // Maps the level to a Unity log call; Exception throws instead of logging, and an unknown
        // level logs an error naming the level, without the message.
        switch (level)
        {
            case LogLevel.Info:
                Debug.Log(message);
                break;
            case LogLevel.Warning:
                Debug.LogWarning(message);
                break;
            case LogLevel.Error:
                Debug.LogError(message);
                break;
            case LogLevel.Exception:
                throw new Exception(message);
            default:
                Debug.LogError("Unknown LogLevel: " + level);
                break;
        }
    }

    public void ResetLocalPath()
    {
        // Only clears the flag, so the path is rebuilt on the next GetLocalDataPath call, for
        // example after the application type or build number has changed.
        localPathSet = false;
    }

    private void SetLocalPath()
    {
        localPathSet = true;
        // The local root sits two levels above the Assets folder and is then split by application
        // type and build number.
        string shortDataPath = Application.dataPath + "/../../DALVOLIX Data";

        // Unlike GetFTPDataPath, this reads the application type directly, so the test runners get
        // their own folder instead of Ski's.
        LocalPath = shortDataPath + "/" + CurrentApplicationInfo.GetApplicationType() + "/" + GetBuildNumber();
    }

    private string GetSelectedAreaLocalPath()
    {
        return GetLocalDataPath() + "/Packages/" + SelectedCountry + "/" + SelectedArea;
    }

    private string GetSelectedAreaLocalStreamingPath()
    {
        return GetLocalDataPath() + "/Streaming/" + SelectedCountry + "/" + SelectedArea;
    }

    public string GetSelectedAreaZipPath(BigMapResources.ZipType zipType, bool useLocalPath)
    {
        // Explicit tree choice: true gives the local package folder and false the persistent one,
        // regardless of IsLocalData.
        return useLocalPath ? GetSelectedAreaLocalZipPath(zipType) : GetSelectedAreaPersistentZipPath(zipType);
    }

    public string GetSelectedAreaMapObjectsPath(bool useLocalPath)
    {
        return GetSelectedAreaZipPath(BigMapResources.ZipType.MapObjects, useLocalPath);
    }
    public string GetSelectedAreaContentPath(bool useLocalPath)
    {
        return GetSelectedAreaZipPath(BigMapResources.ZipType.Content, useLocalPath);
    }
    private string GetSelectedAreaConfigsPath(bool useLocalPath)
    {
        return GetSelectedAreaZipPath(BigMapResources.ZipType.Configs, useLocalPath);
    }


    public string GetSelectedAreaLocalGPXPath()
    {
        // GPX exports always go under the local data root.
        return GetLocalDataPath() + "/Export/" + SelectedCountry + "/" + SelectedArea + "/GPX";
    }


    public string GetSelectedAreaLocalZipPath(BigMapResources.ZipType zipType)
    {
        return GetSelectedAreaLocalPath() + "/" + zipType;
    }

    public string GetSelectedAreaLocalMapObjectsPath()
    {
        return GetSelectedAreaLocalZipPath(BigMapResources.ZipType.MapObjects);
    }
    public string GetSelectedAreaLocalContentPath()
    {
        return GetSelectedAreaLocalZipPath(BigMapResources.ZipType.Content);
    }
    private string GetSelectedAreaLocalConfigsPath()
    {
        return GetSelectedAreaLocalZipPath(BigMapResources.ZipType.Configs);
    }

    public string GetSelectedAreaPersistentZipPath(BigMapResources.ZipType zipType)
    {
        return GetSelectedAreaPersistentPath() + "/" + zipType;
    }

    private string GetSelectedAreaPersistentMapObjectsPath()
    {
        return GetSelectedAreaPersistentZipPath(BigMapResources.ZipType.MapObjects);
    }

    private string GetSelectedAreaPersistentContentPath()
    {
        return GetSelectedAreaPersistentZipPath(BigMapResources.ZipType.Content);
    }

    private string GetSelectedAreaPersistentConfigsPath()
    {
        return GetSelectedAreaPersistentZipPath(BigMapResources.ZipType.Configs);
    }

    public static string GetPlatformDir()
    {
        // Returns the same fixed folder name on every platform, so every platform-specific path
        // above uses it.
        return "Android";
    }
    
}
