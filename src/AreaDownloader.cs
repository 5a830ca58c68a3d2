/*
 * After each area loads, captures a top-down terrain image to a JPEG, logs errors in production
 * builds when the map has no routes, pistes, symbols or labels, and warns when two areas share a
 * projection origin. After each area unloads, it loads every texture file whose name contains an
 * underscore, from the texture and gradient folders. At the end, OnComplete writes an HTML report
 * sorted by outcome and counts successes, failures and ignored results. Outside production, a
 * stored XML file of previous results decides which failures are ignored. The report returns true
 * only when nothing failed.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon;
using Vectrosity;
using AssemblyCSharp;
using JsonFx.Json;

public class AreaDownloader : AreaDownloaderBaseT<AreaDownloader.Result>
{
    private const string kPP_sharedPreviousResults = "AreaDownloader.sharedPreviousResults";
    /// <summary>
    /// Defaults to true, so all platforms share one previous-results file unless it is turned off.
    /// </summary>
    public static bool sharedPreviousResults
    {
        get
        {
            return UserSettings.LoadBool(kPP_sharedPreviousResults, true);
        }
        set
        {
            UserSettings.SaveBool(kPP_sharedPreviousResults, value);
        }
    }

    /// <summary>
    /// With sharing off, the platform directory is appended, giving "PreviousAreaDownloaderData-"
    /// plus that directory plus ".xml".
    /// </summary>
    static string GetAreaTestsDataFileName()
    {
        string s = "PreviousAreaDownloaderData";
        if (!sharedPreviousResults)
        {
            s += "-" + AssetManager.GetPlatformDir();
        }
        return s + ".xml";
    }

    /// <summary>
    /// Holds the map metadata of each area loaded so far by this component, so later areas can be
    /// checked against earlier projection origins.
    /// </summary>
    private Dictionary<CountryArea, MapMetaData> projectionCenters = new Dictionary<CountryArea, MapMetaData>();

    /// <summary>
    /// Keeps every area; no filtering is applied.
    /// </summary>
    protected override List<FPArea> FilterAreas(List<FPArea> areas)
    {
		return areas;
    }
    
    protected override IEnumerator OnAreaLoaded(Result res)
    {
        // The tile bounds are stretched to the surrounding terrain's lowest and highest points.
        // Encapsulating points at x = 0 and z = 0 also widens x and z to include 0 if the tile
        // does not.
        var b = TerrainFacade.Instance.GetTileBounds();
        var sb = TerrainFacade.Instance.GetSurroundingTerrainBounds();
        b.Encapsulate(new Vector3(0, sb.min.y, 0));
        b.Encapsulate(new Vector3(0, sb.max.y, 0));
        // Grows the box by 1% so the terrain edges are not clipped from the capture.
        b.extents *= 1.01f;
        var size = 2046;
        // The texture must be the same size as the render target, because ReadPixels copies the
        // texture's full rectangle from the active target.
        var rt = new RenderTexture(size, size, 32);
        var tex = new Texture2D(size, size, TextureFormat.RGB24, false);


        string folder = "AreaDownloader/" + AssetManager.Instance.SelectedCountry + "/" + AssetManager.Instance.SelectedArea + "/";
        PathTools.CreateDirectoryRecursive(Path.GetFullPath(folder));
        // The assignment inside the call stores the JPEG path on the result, where the report's
        // image cell uses it.
        CaptureTerrain(b, rt, tex, res.shotSatellite = folder + "Satellite.jpg");
        // CaptureTerrain leaves rt active, so it is cleared before rt is released and destroyed.
        RenderTexture.active = null;
        rt.Release();
        DestroyImmediate(rt);
        DestroyImmediate(tex);

        AssetManager.Instance.LoadAreaConfiguration();

        bool production = CurrentApplicationInfo.IsProduction();

        if (res.area.Season == MapSeason.Summer)
        {
            // Switches through the three summer activities in turn, ending on Climb, before the
            // route count is checked.
            Terrascope.Instance.CurrentActivity = MapActivity.Hike;
            Terrascope.Instance.CurrentActivity = MapActivity.Bike;
            Terrascope.Instance.CurrentActivity = MapActivity.Climb;
            // These content checks only log in production builds; other builds skip them.
            if (production && !Terrascope.Instance.RouteManager.Items.Any())
            {
                Debug.LogError("Summer map has no routes");
            }
        }
        else
        {
            var pm = Terrascope.Instance.PisteManager;
            if (production && pm.Pistes.Count == 0 && pm.OffPistes.Count == 0)
            {
                Debug.LogError("Winter map has no pistes");
            }
        }

        if (production && !Terrascope.Instance.SymbolManager
            .Items.Any())
        {
            Debug.LogError("Map has no symbols");
        }

        if (production && !Terrascope.Instance.LabelManager.ManagedLabels.Any())
        {
            Debug.LogError("Map has no labels");
        }

        var mapMeta = Terrascope.Instance.TerrainManager.MapMetaData;
        var area = UIMainController.instance.chosenArea.CountryArea;
        foreach (var proj in this.projectionCenters)
        {
            var s0 = area.ToString();
            var s1 = proj.Key.ToString();
            // Skips areas whose names are a prefix of one another, which includes the same area
            // loaded again.
            if (s0.StartsWith(s1) || s1.StartsWith(s0))
            {
                continue;
            }

            var projCenter = proj.Value;
            // Distance in degrees of latitude and longitude; origins closer than 0.0001 are
            // reported as duplicates.
            var dist = Math.Sqrt(MathUtils.Sqr(projCenter.ProjectionOriginLatitude - mapMeta.ProjectionOriginLatitude) + MathUtils.Sqr(projCenter.ProjectionOriginLongitude - mapMeta.ProjectionOriginLongitude));
            if (dist < 0.0001)
            {
                Debug.LogError(string.Format("{0} has same projection center ({1}, {2}) as {3} ({1}, {2}). Is it a copy paste error?", area, mapMeta.ProjectionOriginLatitude, mapMeta.ProjectionOriginLongitude, proj.Key, projCenter.ProjectionOriginLatitude, projCenter.ProjectionOriginLongitude));
            }
        }

        // Stored after the comparison, so an area is never compared with itself, and a reload
        // overwrites its earlier entry.
        this.projectionCenters[area] = mapMeta;

        yield return null;
    }

    protected override IEnumerator OnAreaUnloaded()
    {
        // Unloading waits until both texture folders have been validated.
        yield return base.StartCoroutine(ValidateTextures());
    }

    /// <summary>
    /// Needs tex to be the same size as rt. It renders with 10 extra units of height and leaves rt
    /// as the active render texture for the caller to clear.
    /// </summary>
    static void CaptureTerrain(Bounds b, RenderTexture rt, Texture2D tex, string path)
    {
        RenderTexture.active = rt;
        CaptureTexture(rt, b, 10);
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        File.WriteAllBytes(path, tex.EncodeToJPG());
    }

    protected override bool OnComplete(List<Result> results)
    {
        // The report's file name depends on the onlyDownload mode. The result is true only when no
        // area counted as a failure.
        return WriteResultsToFile(results, 
            AreaDownloader.onlyDownload ? 
            "AreaTests_DownloadResults.html" : 
            "AreaTests_LoadResults.html",
            AreaDownloader.onlyDownload);
    }

    bool WriteResultsToFile(List<Result> results, string fileName, bool onlyDownloadResults)
    {
        string previousFile = string.Format("{0}/{1}", AssetManager.Instance.GetPersistentDataPath(), AreaDownloader.GetAreaTestsDataFileName());
        // If there is no previous-results file, it starts from empty data, so the first run has
        // nothing to ignore.
        AreaDownloaderData previousResults = File.Exists(previousFile) ?
            AssetManager.LoadXmlSerializedAsset<AreaDownloaderData>(previousFile, LogLevel.Error) :
            new AreaDownloaderData();

        var strs = new List<string>();
        int successCount = 0, failureCount = 0, ignoreCount = 0;
        // Failures can only be marked ignored outside production builds.
        var allowIgnore = !CurrentApplicationInfo.IsProduction();
        // Because false sorts before true, the order is: areas that are not ignored first, then
        // status in enum order (Timeout, Unknown, Failed, Success), then areas with launch errors
        // before clean ones, then country and name.
        var finalResults = results
            .OrderBy(r => allowIgnore && previousResults.IgnoreDownload(r.area.Name, r.downloaded))
            .ThenBy(r => r.downloadStatus)
            .ThenBy(r => r.launchStatus)
            .ThenBy(r => r.lauchErrors.Count == 0)
            .ThenBy(r => r.area.Country)
            .ThenBy(r => r.area.Name)
            .ToList();

        foreach (var r in finalResults)
        {
            var downloadIgnored = allowIgnore && previousResults.IgnoreDownload(r.area.Name, r.downloaded);
            var launchIgnored = allowIgnore && previousResults.IgnoreLaunch(r.area.Name, r.launched);
            // In download-only mode, an area passes when it downloaded. Otherwise it must also
            // have launched with no launch errors.
            bool testPassed = onlyDownloadResults ? r.downloaded : r.downloaded && r.launched && r.lauchErrors.Count == 0;
            bool allowedFailed = onlyDownloadResults ? downloadIgnored : (downloadIgnored || launchIgnored);

            // A pass wins over the ignore flags. For example, a launched area with one error and
            // launchIgnored set counts as ignored, not failed.
            if (testPassed)
            {
                ++successCount;
            }
            else if (allowedFailed)
            {
                ++ignoreCount;
            }
            else
            {
                ++failureCount;
            }

            var cells = string.Format("<tr> <th valign='top'>{0} / {1}</th>", r.area.Country, r.area.Name);
            cells += FormatStatus(r.downloadStatus, downloadIgnored);
            if (!onlyDownloadResults)
            {
                // A failed download gets one cell spanning the Launched and Satellite columns,
                // holding the download result and any exception text.
                if (r.downloadStatus != Result.Status.Success)
                {
                    cells += "<td colspan='2' valign='top'>";
                    cells += string.Format("<b>{0}</b>", r.downloadResult);
                    if (r.downloadException != null)
                    {
                        cells += "<br>" + EscapeHtml(r.downloadException.ToString());
                    }
                    
                    cells += "</td>";
                }
                else
                {
                    cells += r.downloaded == false ? "<td></td>" : FormatStatus(r.launchStatus, launchIgnored, r.lauchErrors.Count);
                    
                    cells += "<td valign='top'>";
                    cells += "<table border='0'><tr>";
                    // No image is shown when the launch did not succeed.
                    cells += FormatResultsImage(r.launched == false, r.shotSatellite);
                    cells += "</tr></table>";
                    cells += "<br>";

                    if (r.lauchErrors.Any())
                    {
                        cells += string.Join("<br><br>", r.lauchErrors.Select(EscapeHtml).ToArray());
                    }

                    cells += "</td>";
                }
            }

            cells += "</tr>";
            strs.Add(cells);
        }
        
        // The header, totals, table start and column row are inserted at indexes 0 to 3 after the
        // loop, because the counts are only known then.
        strs.Insert(0, string.Format("<h2>Testing area {0} ({1})</h2>", 
            onlyDownloadResults ? "downloads" : "loading",
            Application.platform));

        strs.Insert(1, string.Format("<h3>Total: {0}, success: {1}, failures: {2}, ignored: {3}</h3>", results.Count, successCount, failureCount, ignoreCount));
        strs.Insert(2, "<table border='1'>");
        // The column header drops Launched and Satellite in download-only mode, matching the rows
        // built above.
        strs.Insert(3, "<tr><th>Area</th><th>Downloaded</th>" + (onlyDownloadResults ? string.Empty : "<th>Launched</th><th>Satellite</th>") + "</tr>");
        strs.Add("</table>");

        File.WriteAllText(fileName, string.Join("\n", strs.ToArray()));

        // The previous-results data is written back to the file it came from, so the first run
        // creates that file.
        XmlSerialization.SerializeToFile(previousResults, previousFile);

        return failureCount == 0;
    }

    static string EscapeHtml(string str)
    {
        // Turns newlines into <br> so multi-line exceptions and errors keep their line breaks
        // inside a table cell.
        str = str.Replace("\n", "<br>");
        return str;
    }

    static string FormatStatus(AreaDownloaderBase.Result.Status status, bool ignored, int errorCount = 0)
    {
        // Green only for Success with no errors; otherwise grey when ignored, else red. For
        // example, Success with 2 errors and not ignored gives red "SUCCESS" with "(with errors)".
        var color = (status == Result.Status.Success && errorCount == 0) ? "#00DD00" : (ignored ? "#888888" : "#DD0000");
        var text = ignored ? "NEVER SUCCEEDED" : status.ToString().ToUpper();
        if (errorCount > 0)
        {
            text += "<br>(with errors)";
        }
        return string.Format("<td bgcolor='{0}' valign='top'>{1}</td>", color, text);
    }

    /// <summary>
    /// Uses the path as both the link and the image source, shown at 400 by 400.
    /// </summary>
    static string FormatResultsImage(bool empty, string path)
    {
        const int imgSize = 400;
        return empty ? "<td></td>" : string.Format("<td><a href='{0}'><img src='{0}' height={1} width={1}/></a></td>", path, imgSize);
    }

    /// <summary>
    /// Renders the bounds from directly above with a temporary orthographic camera into rt. Expand
    /// adds expandY to the total height, half above and half below.
    /// </summary>
    public static void CaptureTexture(RenderTexture rt, Bounds b, float expandY)
    {
        var go = new GameObject("BlitCamera");
        var cam = go.AddComponent<Camera>();

        b.Expand(new Vector3(0, expandY, 0));
        cam.nearClipPlane = 10;
        // The camera sits nearClipPlane above the top of the bounds, so the near plane lies at
        // b.max.y and the far plane at b.min.y.
        cam.farClipPlane = cam.nearClipPlane + b.size.y;
        cam.orthographic = true;
        // Half of the larger horizontal side with a square aspect covers both sides. For example,
        // 1000 by 800 gives size 500, which spans 1000 units.
        cam.orthographicSize = Mathf.Max(b.size.x, b.size.z) / 2;
        cam.aspect = 1;
        cam.transform.localPosition = new Vector3(
            b.center.x, b.max.y + cam.nearClipPlane, b.center.z);
        cam.transform.localEulerAngles = new Vector3(90, 0, 0);

        cam.targetTexture = rt;
        cam.Render();
        cam.targetTexture = null;

        UnityEngine.Object.DestroyImmediate(cam.gameObject);
    }

    IEnumerator ValidateTextures()
    {
        // Textures are validated first, then gradients, one folder after the other.
        yield return base.StartCoroutine(ValidateTextures(TerrainFacade.AssetManager.TexturesFolder.Textures));
        yield return base.StartCoroutine(ValidateTextures(TerrainFacade.AssetManager.TexturesFolder.Gradients));
    }

    IEnumerator ValidateTextures(TerrainFacade.AssetManager.TexturesFolder folder)
    {
        Debug.Log("Validating textures: " + folder);
        // Takes the parent of the LOD 0,0 texture path, so files are collected from that folder
        // level.
        string path = Path.GetFullPath(PathTools.Combine(AssetManager.Instance.GetTextureLODPath(folder, 0, 0), ".."));
        Debug.Log(path);
        List<string> files = PathTools.CollectFiles(path, true);
        int validatedCount = 0;
        foreach (var f in files)
        {
            // Only files whose name contains an underscore are loaded; the rest are skipped.
            if (!Path.GetFileName(f).Contains("_"))
            {
                continue;
            }
            var res = new CoroutineResult<Texture2D>();
            yield return base.StartCoroutine(BigMapResources.LoadAsset<Texture2D>(f, false, "tex", res, this));
            if (res.val == null)
            {
                Debug.LogError("Failed to load: " + f);
            }
            // Each loaded texture is destroyed, including the asset, before the next one loads.
            // Failed loads still count toward the total.
            DestroyImmediate(res.val, true);
            validatedCount++;
        }
        Debug.Log("Done validating textures (" + validatedCount + ")");
    }

    public class Result : AreaDownloaderBase.Result
    {
        /// <summary>
        /// Relative path of the captured satellite JPEG, which the report links to.
        /// </summary>
        public string shotSatellite;
    }
}
