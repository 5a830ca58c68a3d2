/*
 * Imports GPX files, chosen in a UI panel or taken from a whole folder, either as an off-piste
 * piste or as a persisted track. The UI callbacks store the chosen path, name and mode, and
 * OnClick hands them to ImportTrack. ImportTrack picks the GPX 1.0 or 1.1 schema from the root's
 * version attribute, converts the file to TrackData and passes it to SaveTrack. SaveTrack rejects
 * lines outside the surrounding terrain, then either loads a piste or persists and loads a track.
 * Failures surface as exceptions, which the UI callbacks log.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using AssemblyCSharp;
using SFB;
using UnityEngine;
using GPX1_0;
using GPX1_1;

public class GPXImporter : MonoBehaviourSingleton<GPXImporter> {

    public GameObject uiGO;
    public UIInput gpxPathInput;

    public string gpxFilePath = "/Users/jdoe/source/TerraScope/extras/Data/route.gpx";
    public string trackName = string.Empty;
    public bool saveAsOffPisteLine = true;

    public void Activate() {
        uiGO.SetActive(true);
    }

    public void OnFilePathInput() {
        gpxFilePath = UIInput.current.value;
    }

    public void OnTrackNameInput() {
        trackName = UIInput.current.value;
    }

    public void OnClick() {
        try {
            ImportTrack(gpxFilePath, trackName, saveAsOffPisteLine);
        }
        catch (Exception e) {
            UnityEngine.Debug.LogError(e);
        }

        // The panel closes whether or not the import succeeded.
        uiGO.SetActive(false);
    }

    public void OnBrowseClick() {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Import gpx file", UnityEngine.Application.dataPath, "gpx", false);
        // Only a single selected file is accepted; a cancelled dialog returns no path and leaves
        // the input unchanged.
        if (paths.Length == 1) {
            gpxPathInput.value = paths[0];
        }
    }

    public void OnBatchClick() {
        string[] paths = null;

        string[] dirPaths = StandaloneFileBrowser.OpenFolderPanel("Import gpx folder", UnityEngine.Application.dataPath, false);
        if (dirPaths.Length == 1) {
            string dirPath = dirPaths[0];
            dirPath = dirPath.Replace("file:///", "/");
            // Takes every file at the folder's top level, not only GPX files and not subfolders.
            // Other files fail the extension check in ImportTrack and count as failures, so a
            // folder with three GPX files and one text file reports 3 out of 4.
            paths = Directory.GetFiles(dirPath);

            int successCounter = 0;
            foreach (string filePath in paths) {
                try {
                    ImportTrack(filePath, null, false);
                    successCounter++;
                }
                catch (Exception e) {
                    UnityEngine.Debug.LogError(string.Concat("Exception while importing: ", filePath, "\n", e));
                }
            }

            ObjectDigitiser.Instance.Popup("Import complete", successCounter + " out of " + paths.Length + " files imported.");
        }
    }

    public static void ImportTrack(string filePath, string trackName, bool offPiste) {
        if (Path.GetExtension(filePath) != ".gpx") {
            throw new Exception("Wrong file extension");
        }

        //Get the gpx type
        XDocument xml;
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        using (var reader = XmlReader.Create(filePath, settings)) {
            xml = XDocument.Load(reader);
        }
        var version = xml.Root.Attribute("version").Value;

        TrackData trackData = null;

        if (version == "1.0") {
            var gpx = XmlSerialization.Deserialize<gpx>((xml).ToString());
            trackData = new TrackData(gpx);
        }
        else if (version == "1.1") {
            var gpx = XmlSerialization.Deserialize<gpxType>((xml).ToString());
            trackData = new TrackData(gpx);
        }
        else {
            throw new Exception("Unsupported gpx type");
        }

        if (string.IsNullOrEmpty(trackName)) {
            // An explicit name wins, then the name stored in the GPX data, then the file name, so
            // an unnamed route.gpx becomes route.
            trackName = string.IsNullOrEmpty(trackData.Name) ? Path.GetFileNameWithoutExtension(filePath) : trackData.Name;
        }

        SaveTrack(trackData, trackName, offPiste);
    }

    private static void SaveTrack(TrackData trackData, string trackName, bool isOffPiste) {
        if (!string.IsNullOrEmpty(trackName)) {
            trackData.Name = trackName;
        }

        // Bounds are checked on the converted line before anything is loaded or persisted, so a
        // line outside the terrain throws before any piste or track is created.
        var line = new Line(trackData.UnityPoints.ToArray());
        var modelLineData = new ModelLineData(line);

        var bounds = TerrainFacade.Instance.GetSurroundingTerrainBounds();
        if (!Atlas.IsInBounds("Piste", trackName, modelLineData, bounds)) {
            throw new Exception("Line out of bounds");
        }

        if (isOffPiste) {
            // For example, the name Blue Run becomes the filename GPX_blue-run.
            string pisteFilename = trackName.Replace(" ", "-").ToLower();
            pisteFilename = string.Format("GPX_{0}", pisteFilename);

            PisteContent pisteContent = new PisteContent();
            pisteContent.Filename = pisteFilename;
            pisteContent.Name.SetTranslation("EN", trackName);
            pisteContent.PisteType = PisteType.OffPiste;

            Terrascope.Instance.PisteManager.LoadPiste(modelLineData, pisteContent, true);
        }
        else {
            trackData.AreaId = FPManager.Instance.CurrentArea.Id;

            long trackId = Terrascope.Instance.TrackManager.PersistTrack(trackData);
            Terrascope.Instance.TrackManager.LoadTrack(trackId, true);
        }
    }
}
