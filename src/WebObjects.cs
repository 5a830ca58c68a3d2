/*
 * Writes map content as one JSON array per file into the source web content folder, then copies
 * those files to the web content folder. The content is pistes, off-pistes, symbols, lifts,
 * labels, routes, roads and osm segments. Work runs as coroutines spread over frames. The static
 * AtlasJsonExt flags are switched on for the whole run and restored afterwards, so other code
 * reading them during those frames sees them on.
 */
#define DALVOLIX_DEV

using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using LitJson;
using AssemblyCSharp;


public class WebObjects
{
    private const bool kIsNew = false;
    
    public WebObjects()
    {
    }
    
    /// <summary>
    /// Gathers every item into one JsonData through the delegate, yielding a frame before each
    /// item, and writes the JSON only after the last. The file itself is opened and truncated when
    /// the coroutine starts, so 3 items take 3 frames before the write.
    /// </summary>
    private static System.Collections.IEnumerator saveData<TObjectType>(
        string directory, string outputFilename,
        IEnumerable<TObjectType> collection, Action<TObjectType, JsonData> objectSerializeDelegate)
    {
        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(Path.Combine(directory, outputFilename)))
        {
			JsonData rootJson = new JsonData();
            foreach (TObjectType item in collection)
            {
                yield return null;
                objectSerializeDelegate(item, rootJson);
            }
			
			writer.Write(rootJson.ToJson());
            writer.Flush();
            writer.Close();
        }        
    }
    
    public static System.Collections.IEnumerator SaveJson(MonoBehaviour parent, AssetManager assetManager, bool euroMap, 
        IEnumerable<PisteManagedObject> pistes, IEnumerable<PisteManagedObject> offPistes, 
        IEnumerable<SymbolManagedObject> symbols, IEnumerable<LiftManagedObject> lifts,
        IEnumerable<LabelManagedObject> labels, IEnumerable<RouteManagedObject> routes,
        IEnumerable<PathSegment> roads, IEnumerable<PathSegment> osm)
    {
        // The old values are kept so the finally block can restore them when the iteration ends or
        // the enumerator is disposed.
        bool oldLocalCoordinates = AtlasJsonExt.UseLocalCoordinates;
        AtlasJsonExt.UseLocalCoordinates = true;        
        bool oldUseSmoothedLines = AtlasJsonExt.UseSmoothedLines;
        AtlasJsonExt.UseSmoothedLines = true;        
        string directory = assetManager.GetSourceWebContentPath();
        if (!System.IO.Directory.Exists(directory))
        {
            System.IO.Directory.CreateDirectory(directory);
        }
        else
        {
            // Only top-level files are deleted, so output from an earlier run cannot reach the
            // copy step; subfolders stay.
            foreach (string file in System.IO.Directory.GetFiles(directory))
                System.IO.File.Delete(file);
        }
        try
        {
            // Each yield waits for that file to finish, so the files are written one after another
            // in this order.
            yield return parent.StartCoroutine(saveData<PisteManagedObject>(
                directory, "pistes.json", pistes,
                (PisteManagedObject piste, JsonData rootJson) =>
                    rootJson.Add(piste.Json(euroMap, false, 0, false, false))
                    ));
            yield return parent.StartCoroutine(saveData<PisteManagedObject>(
                directory, "off-pistes.json", offPistes, 
                (PisteManagedObject offPiste, JsonData rootJson) => 
                    rootJson.Add(offPiste.Json(euroMap, false, 0, false, false))
                    ));
            yield return parent.StartCoroutine(saveData<SymbolManagedObject>(
                directory, "symbols.json", symbols, 
                (SymbolManagedObject symbol, JsonData rootJson) => 
                    rootJson.Add(symbol.Json(false, 0, false, true))
                    ));
            yield return parent.StartCoroutine(saveData<LiftManagedObject>(
                directory, "lifts.json", lifts, 
                (LiftManagedObject lift, JsonData rootJson)=>
                    rootJson.Add(lift.Json(false, 0, false))
                    ));
            yield return parent.StartCoroutine(saveData<LabelManagedObject>(
                directory, "labels.json", labels, 
                (LabelManagedObject label, JsonData rootJson) => 
                    rootJson.Add(label.Json(false, 0))
                    ));
            yield return parent.StartCoroutine(saveData<RouteManagedObject>(
                directory, "routes.json", routes, 
                (RouteManagedObject route, JsonData rootJson) => 
                    rootJson.Add(route.Json(false, 0, false, true, false))
                    ));
            yield return parent.StartCoroutine(saveData<PathSegment>(
                directory, "roads.json", roads, 
                (PathSegment road, JsonData rootJson) => 
                    rootJson.Add(road.Json(false, false))
                    ));
            yield return parent.StartCoroutine(saveData<PathSegment>(
                directory, "osm.json", osm, 
                (PathSegment road, JsonData rootJson) => 
                    rootJson.Add(road.Json(false, false))
                    ));
            
            // Copy the files to a parallel web content
            string copyDirectory = assetManager.GetWebWebContentPath();
            if (!Directory.Exists(copyDirectory))
            {
                Directory.CreateDirectory(copyDirectory);
            }
            // Copies every file now in the folder and overwrites same-named files in the
            // destination; other files already there are left alone.
            foreach (string file in Directory.GetFiles(directory))
            {
				File.Copy(file, Path.Combine(copyDirectory, Path.GetFileName(file)), true);
			}
        }
        finally
        {
            AtlasJsonExt.UseLocalCoordinates = oldLocalCoordinates;
            AtlasJsonExt.UseSmoothedLines = oldUseSmoothedLines;
        }
    }
}
