using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssemblyCSharp
{
	/// <summary>
	/// Reads and writes road path segments as versioned binary files, one folder per data source
	/// (digitiser and OSM), and merges them into a single RoadContent on load.
	/// </summary>
	public class RoadDataLoaderBinaryMultipleFiles : BaseDataLoader<RoadManagedObject, RoadContent>
	{
		/// <summary>
		/// Written first in every file; a file with any other version loads as an empty RoadContent
		/// with no name.
		/// </summary>
		private const int kVersion = 1;

		private string folderName;

		public RoadDataLoaderBinaryMultipleFiles(string folderName_) { folderName = folderName_; }

		public List<RoadContent> Load(AssetManager assetManager, string basePath, out List<string> loadedFolders, out List<string> loadedFiles)
		{
			loadedFolders = new List<string>();
			loadedFiles   = new List<string>();
			
			// Possibly should be combined into separate ContentLibraryData classes.
			RoadContent defaultContent = null;

			// Digitiser data is loaded before OSM, so the first digitiser file decides the merged
			// content's name and its segments come first.
			string folderPath = string.Format("{0}/{1}/{2}", basePath, BigMapResources.ZipType.MapObjects, folderName);
			loadedFiles.AddRange(Load(folderPath, ref defaultContent, "Digitiser"));
			loadedFolders.Add(folderPath);

			folderPath = string.Format("{0}/{1}/{2}", basePath, BigMapResources.ZipType.OSM, folderName);
			loadedFiles.AddRange(Load(folderPath, ref defaultContent, "osm"));
			loadedFolders.Add(folderPath);
			
			List<RoadContent> returnList = new List<RoadContent>();
			if (defaultContent != null)
			{
				returnList.Add(defaultContent);
			}
			else
			{
				// Always returns exactly one item, so callers get a "Default" content even when
				// both folders are empty or unreadable.
				returnList.Add(new RoadContent { Name = "Default" });
			}
			return returnList;
		}

		/// <summary>
		/// Same as the overload above, but the digitiser folder comes from the area's map-objects
		/// path, and the file lists are not returned.
		/// </summary>
		public override List<RoadContent> Load(AssetManager assetManager)
		{
			RoadContent defaultContent = null;

			string folderPath = string.Format( "{0}/{1}", assetManager.GetSelectedAreaMapObjectsPath(), folderName );
			Load(folderPath, ref defaultContent, "Digitiser");
			
			folderPath = string.Format("{0}/{1}/{2}", assetManager.GetSelectedAreaRootPath(), BigMapResources.ZipType.OSM, folderName);
			Load(folderPath, ref defaultContent, "osm" );
			
			List<RoadContent> returnList = new List<RoadContent>();
			if (defaultContent != null) {
				returnList.Add( defaultContent );
			}
			else {
				returnList.Add( new RoadContent { Name = "Default" } );
			}
			return returnList;
		}
		
		/// <summary>
		/// Load the contents of a folder.
		/// </summary>
		/// <returns>A list of files loaded.</returns>
		/// <param name="path">The fullpath to the internal folder.</param>
		/// <param name="defaultContent">Active <see cref="RoadContent"/> object. This is used to concatenate path segments across unique local files.</param>
		/// <param name="sourceName">The desired source name for any path segments found in this folder.</param>
		private static string[] Load(string path, ref RoadContent defaultContent, string sourceName)
		{
			// All files are listed and returned, but only those ending in ".binary" are parsed.
			string[] files = AssetManager.GetFiles(path, LogLevel.Info);
			if(files.Length > 1)
			{
				// Only logs; every file is still loaded and merged.
				Debug.LogError("There is more than one RoadContent file in " + path);
			}
			foreach (string file in files)
			{
				if (!file.EndsWith (".binary")) {
					continue;
				}
				try
				{
					// A failure in one file is logged and skipped, so the remaining files still
					// load.
					RoadContent loadedContent = RoadDataLoaderBinaryMultipleFiles.Load(file, sourceName);
					if (defaultContent == null)
					{
						// The first file loaded becomes the shared object that the later files
						// append to.
						defaultContent = loadedContent;
					}
					else
					{
						// We don't expect the names to conflict.
						if ( defaultContent.Name != loadedContent.Name )
						{
							// On a name mismatch the segments are still appended under the first
							// name.
							Debug.LogError ("Names of RoadContent do no match: " + defaultContent.Name + " != " + loadedContent.Name );
						}
							// Concatenate path segments.
							defaultContent.PathSegments.AddRange( loadedContent.PathSegments );
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Unable to deserialize file: " + file);
					Debug.LogException(e);
				}
			}
			return files;
		}

		/// <summary>
		/// Reads one file in the layout SaveRoad writes: version, name, count, then per segment the
		/// id, type, direction flag, 16-byte line Guid, point count and x/y/z floats.
		/// </summary>
		private static RoadContent Load(string path, string sourceName)
		{
			RoadContent deserialized = new RoadContent();
			// If a read throws, the stream is not closed here; the caller catches and logs the
			// exception.
			FileStream fileStream = new FileStream(path, FileMode.Open);
			BinaryReader reader = new BinaryReader(fileStream);
			
			int version = reader.ReadInt32();
			if (version == kVersion)
			{
				deserialized.Name = reader.ReadString();
				int pathSegmentCount = reader.ReadInt32();
				for (int i = 0; i < pathSegmentCount; i++)
				{
					PathSegment pathSegment = new PathSegment();
					pathSegment.Id = reader.ReadString();
					// Read as UInt32 while SaveRoad writes it as int; both take 4 bytes, so the
					// layout matches.
					pathSegment.PathType = (PathType)reader.ReadUInt32();
					pathSegment.IsDirectional = reader.ReadBoolean();
					// The source is not stored in the file; it comes from the folder that was
					// read, and saving later splits segments by this value.
					pathSegment.Source = sourceName;
					
					Guid lineUid = new Guid(reader.ReadBytes(16));
					int pointCount = reader.ReadInt32();
					Vector3[] points = new Vector3[pointCount];
					for (int j = 0; j < pointCount; j++)
					{
						points[j].x = reader.ReadSingle();
						points[j].y = reader.ReadSingle();
						points[j].z = reader.ReadSingle();
					}
					pathSegment.Line = new Line(lineUid, points);
					deserialized.AddPathSegment(pathSegment);
				}
			}
			reader.Close();
			fileStream.Dispose();

			return deserialized;
		}

		/// <summary>
		/// Saves road content (path segments) to binary files.
		/// </summary>
		/// <param name="assetManager"></param>
		/// <param name="data">List of road objects; just one is expected.</param>
		public override void Save(AssetManager assetManager, List<RoadManagedObject> data)
		{
			// Note: This deletes all content: those from the Digitiser, and those sourced from OSM.
			PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, folderName, true);
			// With an empty list the existing files are still deleted before returning, so saving
			// nothing clears all road data.
			if (data.Count == 0)
			{
				return;
			}

			// Just one object will map to one object.
			if (data.Count > 1)
			{
				// Only logs; every object is still saved, and each one overwrites files named by
				// its content Name.
				Debug.LogError("Expected to find just one RoadContent object, found: " + data.Count);
			}

			// Save contents to asset source folders.
			foreach (RoadManagedObject rmo in data)
			{
				SaveContent(rmo.Content, assetManager, smoothLines:true, pipelineSavePath:null);
			}
		}
		
		/// <summary>
		/// Both outputs are lazy queries; each enumeration runs the select again and smooths the
		/// lines again.
		/// </summary>
		public static void GetSmoothedPathSegments(RoadContent content,
		                bool smoothLines,
		                out IEnumerable<PathSegment> roadPathSegments,
		                out IEnumerable<PathSegment> osmPathSegments)
		{
			// Smooth all path segments (assuming smoothLines flag is on),
			// then split them into two groups: digitiser and OSM.
			IEnumerable<PathSegment> smoothedPathSegments = content.PathSegments.Select(
				p => new PathSegment
			{
				Id          = p.Id,
				IsDirectional = p.IsDirectional,
				Line        = smoothLines ? RoadManagedObject.SmoothLine(p.Line) : p.Line,
				PathType    = p.PathType,
				Source      = p.Source,
			});

			roadPathSegments = smoothedPathSegments.Where(p => p.Source == "Digitiser");
			// Any source other than "Digitiser", including null, is treated as OSM.
			osmPathSegments = smoothedPathSegments.Where(p => p.Source != "Digitiser");
		}

		/// <summary>
		/// Writes digitiser segments to the MapObjects folder and the rest to the OSM folder, both
		/// under content.Name. Writing is done by swapping content.PathSegments, which is restored
		/// at the end.
		/// </summary>
		public void SaveContent(RoadContent content, AssetManager assetManager, bool smoothLines, Func<BigMapResources.ZipType,string> pipelineSavePath)
		{
			// Capture the existing path segments.
			List<PathSegment> allPathSegments = content.PathSegments;

			IEnumerable<PathSegment> roadPathSegments;
			IEnumerable<PathSegment> osmPathSegments;

			// Must run before content.PathSegments is reassigned, because the lazy queries read
			// content.PathSegments when ToList runs.
			GetSmoothedPathSegments(content, smoothLines, out roadPathSegments, out osmPathSegments);

			// Only save the road path segments here. Any OSM content putting into the data folder 
			// will be overwritten when the CTP is re-run from SuperGeometry.
			content.PathSegments = roadPathSegments.ToList();
			if (pipelineSavePath != null)
			{
				SaveRoad(content, string.Format("{0}/{1}/{2}.binary",
				                                pipelineSavePath(BigMapResources.ZipType.MapObjects), 
				                                folderName,
				                                content.Name));
			}
			else
			{
				this.SaveRoad(content, assetManager, BigMapResources.ZipType.MapObjects, content.Name);
			}

			// Only save the OSM content here.
			content.PathSegments = osmPathSegments.ToList();
			if (pipelineSavePath != null)
			{
				SaveRoad(content, string.Format("{0}/{1}/{2}.binary", 
				                                pipelineSavePath(BigMapResources.ZipType.OSM), 
				                                folderName,
				                                content.Name));
			}
			else
			{
				this.SaveRoad(content, assetManager, BigMapResources.ZipType.OSM, content.Name);
			}
	
			// Put all path Segments back to their Initial State.
			content.PathSegments = allPathSegments;
		}


		/// <summary>
		/// In local-data mode it writes the XML source, the source binary and the local binary;
		/// persistent data is always written.
		/// </summary>
		private void SaveRoad(RoadContent content, AssetManager assetManager, BigMapResources.ZipType zipType, string assetName)
		{
			// Roads Only.

			if (assetManager.IsLocalData()) 
			{
				// Save the source XML file only.
				XmlSerialization.SerializeToFile(content, 
				                                 assetManager.GetSelectedAreaSourceXmlZipPath(zipType) + "/" + folderName + "/" + assetName + ".xfc");

				// Save the binary memory objects to source. We don't want to save these for pipeline builds because they can be generated from XML.
				SaveRoad(content, 
				         assetManager.GetSelectedAreaSourceZipPath(zipType) + "/" + folderName + "/" + assetName + ".binary");

				// Save binary memory objects to local data. XML is not used at runtime. 
				SaveRoad(content,
				         assetManager.GetSelectedAreaLocalZipPath(zipType) + "/" + folderName + "/" + assetName + ".binary");
			}
			
			// Save the binary memory objects to persistent data.
			SaveRoad(content,
			         assetManager.GetSelectedAreaPersistentZipPath(zipType) + "/" + folderName + "/" + assetName + ".binary");
		}


			/// <summary>
			/// FileMode.Create truncates any existing file. The Id is written as an empty string
			/// when null because BinaryWriter.Write(string) throws on null.
			/// </summary>
			private static void SaveRoad(RoadContent content, string path)
		{
			PathTools.CreateDirectoryRecursive(Path.GetDirectoryName(Path.GetFullPath(path)));
			// Open the file for writing: create it if it doesn't already exist, and overwrite what's already there. 
			FileStream fileStream = new FileStream(path, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(fileStream);
			
			writer.Write(kVersion);
			writer.Write(content.Name);
			writer.Write(content.PathSegments.Count);
			foreach (PathSegment pathSegment in content.PathSegments)
			{
				writer.Write(pathSegment.Id == null ? string.Empty : pathSegment.Id);
				writer.Write((int)pathSegment.PathType);
				writer.Write(pathSegment.IsDirectional);
				// Guid.ToByteArray gives 16 bytes, which matches ReadBytes(16) in Load.
				writer.Write(pathSegment.Line.Uid.ToByteArray());
				Vector3[] points = pathSegment.Line.Points;
				writer.Write(points.Length);
				for (int i = 0; i < points.Length; i++)
				{
					writer.Write(points[i].x);
					writer.Write(points[i].y);
					writer.Write(points[i].z);
				}
			}

			writer.Flush();
			writer.Close();
			fileStream.Dispose();
		}

	}
}
