/*
 * Provides small shared helpers for map content: an SOS contact record, point-in-polygon and
 * nearest-point tests on the x/z plane, a holder for coroutine results, base classes that load and
 * save content lists through AssetManager, and DataHelper's text, parsing, lookup and backup
 * utilities. AreaTest drops the y coordinate of every Vector3 and walks consecutive boundary
 * pairs, counting ray crossings to decide insideness and using ClosestPoint for distances.
 * BaseDataLoader adapts typed Load/Save to the untyped IDataLoader calls.
 * DataLoaderBinaryMultipleMapObjectFiles keeps one file per content item in a named folder, and
 * DataHelper resolves lifts through Terrascope's LiftManager and sub-areas through an FPArea.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using AssemblyCSharp;
using RSG;

namespace AssemblyCSharp 
{
	[System.Serializable]
	public class SOSInfo
	{
		/// <summary>
		/// The parameterless constructor leaves all four strings null.
		/// </summary>
		public SOSInfo() {}
		public SOSInfo(string name, string title, string displayNumber, string callableNumber) 
		{
			Name = name;
			Title = title;
			DisplayNumber = displayNumber;
			CallableNumber = callableNumber;
		}
		
		public string Name { get; set; }
		public string Title { get; set; }
		public string DisplayNumber { get; set; }
		public string CallableNumber { get; set; }
	}

	/// <summary>
	/// Point-in-polygon tests on the horizontal (x/z) plane
	/// </summary>
	public static class AreaTest
	{
		/// <summary>
		/// Even-odd rule: an odd number of edge crossings means inside. Only consecutive pairs are
		/// tested, so the shape is closed only when the last point repeats the first; with fewer
		/// than two points the result is false.
		/// </summary>
		public static bool IsInsideArea(Vector3 target, Vector3[] boundary)
		{
			Vector2 point = new Vector2(target.x, target.z);
			int crossings = 0;

			for (int i = 0; i < boundary.Length - 1; i++)
			{
				Vector2 start = new Vector2(boundary[i].x, boundary[i].z);
				Vector2 end = new Vector2(boundary[i + 1].x, boundary[i + 1].z);

				if (CrossesRayToRight(start, end, point))
				{
					crossings++;
				}
			}

			return IsOdd(crossings);
		}

		public static bool IsInsideArea(Vector3 target, List<Vector3> boundary, out float distanceToBoundary)
		{
			Vector2 point = new Vector2(target.x, target.z);
			// Start value returned unchanged when the boundary has fewer than two points, since
			// the loop then never runs.
			distanceToBoundary = 100000f;
			int crossings = 0;

			for (int i = 0; i < boundary.Count - 1; i++)
			{
				Vector2 start = new Vector2(boundary[i].x, boundary[i].z);
				Vector2 end = new Vector2(boundary[i + 1].x, boundary[i + 1].z);

				distanceToBoundary = Mathf.Min(distanceToBoundary, DistanceToSegment(start, end, point));

				if (CrossesRayToRight(start, end, point))
				{
					crossings++;
				}
			}

			return IsOdd(crossings);
		}

		// True when the edge start-end crosses the horizontal ray going from point towards +x
		private static bool CrossesRayToRight(Vector2 start, Vector2 end, Vector2 point)
		{
			// Strict comparisons mean an edge whose end lies exactly at the point's height, or a
			// horizontal edge, never counts.
			bool spansPoint = (start.y > point.y && end.y < point.y) || (start.y < point.y && end.y > point.y);
			if (!spansPoint)
			{
				return false;
			}

			if (start.x > point.x && end.x > point.x)
			{
				return true;
			}

			// Only one end is right of the point, so the edge's x at the point's height decides.
			// Example: start (0,0), end (4,4), point (1,2) gives crossX = 0 + 4 * (2/4) = 2, which
			// is greater than 1, so the edge counts.
			if (start.x > point.x || end.x > point.x)
			{
				float crossX = start.x + (end.x - start.x) * ((point.y - start.y) / (end.y - start.y));
				return crossX > point.x;
			}

			return false;
		}

		private static bool IsOdd(int value)
		{
			return value % 2 != 0;
		}

		private static float DistanceToSegment(Vector2 v, Vector2 w, Vector2 p)
		{
			return Vector2.Distance(ClosestPoint(v, w, p), p);
		}

		private static Vector2 ClosestPoint(Vector2 v, Vector2 w, Vector2 p)
		{
			// A zero-length segment has no direction to project onto, so its single point is the
			// answer.
			float lengthSquared = (v - w).sqrMagnitude;
			if (lengthSquared == 0f)
			{
				return v;
			}

			// t is the projection of p onto the segment as a fraction of its length, clamped to
			// [0,1] below. Example: v (0,0), w (10,0), p (3,5) gives t = 30/100 = 0.3 and the
			// point (3,0).
			float t = Vector2.Dot(p - v, w - v) / lengthSquared;
			if (t < 0f)
			{
				return v;
			}
			if (t > 1f)
			{
				return w;
			}
			return v + t * (w - v);
		}

		public static Vector3 FindClosestPoint(Vector3 target, List<Vector3> boundary)
		{
			Vector2 point = new Vector2(target.x, target.z);
			Vector2 closest = point;
			// -1 marks that no segment has been measured yet; with fewer than two boundary points
			// the target itself is returned.
			float closestDistance = -1f;

			for (int i = 0; i < boundary.Count - 1; i++)
			{
				Vector2 start = new Vector2(boundary[i].x, boundary[i].z);
				Vector2 end = new Vector2(boundary[i + 1].x, boundary[i + 1].z);

				Vector2 candidate = ClosestPoint(start, end, point);
				float distance = Vector2.Distance(candidate, point);
				if (closestDistance < 0f || distance < closestDistance)
				{
					closest = candidate;
					closestDistance = distance;
				}
			}

			// The y coordinate of the result is always 0, whatever the target's or boundary's
			// height.
			return new Vector3(closest.x, 0f, closest.y);
		}
	}
}

/// <summary>
/// Lets the typed result of a coroutine be accessed through a reference
/// e.g.
/// CoroutineResult<Sprite> heavyResult = new CoroutineResult<Sprite>();
/// yield return MyHeavyCoroutine(heavyResult);
/// Sprite result = heavyResult.val;
/// </summary>
public class CoroutineResult<T>
{
    /// <summary>
    /// Filled in by the coroutine; holds the default of T until it does.
    /// </summary>
    public T val;
}

namespace AssemblyCSharp
{
	/// <summary>
	/// Data Loader Binary serialized single files base version
	/// </summary>
	public abstract class DataLoaderBinarySingleFile
	{
		protected DataLoaderBinarySingleFile()
		{
		}

		protected virtual void PersistBinaryData<T>(AssetManager assetManager, List<T> data, string filename)
		{
			// For local data the same list is also written to the source and local map-object
			// folders before the write below.
			if(assetManager.IsLocalData())
			{
				BinarySerialization.SerializeToFile(data, assetManager.GetSelectedAreaSourceMapObjectsPath() + "/" + filename + ".bytes");
				BinarySerialization.SerializeToFile(data, assetManager.GetSelectedAreaLocalMapObjectsPath() + "/" + filename + ".bytes");
			}
			// Do serialization
			BinarySerialization.SerializeToFile(data, assetManager.GetSelectedAreaMapObjectsPath(false) + "/" + filename + ".bytes");
		}

		protected virtual void PersistXmlData<T>(AssetManager assetManager, T data, string filename)
		{
			XmlSerialization.SerializeToFile(data, assetManager.GetSelectedAreaSourceXmlMapObjectsPath() + "/" + filename + ".xml");
		}
	}

	/// <summary>
	///  Data Loader Binary Serialized MultipleMapObjectFiles base version
	/// </summary>
	/// <typeparam name="MT">Main Type</typeparam>
	/// <typeparam name="CT">Content Type</typeparam>
	public class DataLoaderBinaryMultipleMapObjectFiles<MT, CT> : BaseDataLoader<MT, CT>
		where MT : IHasContent<CT>
		where CT : class, IHasName
	{
		private bool loadContentFromXml; // On the first load of a proprietary zip file, we need to load the content of an xml-file, we do not have the content for that file in binary format
		private string folderName;

		public DataLoaderBinaryMultipleMapObjectFiles(string folderName_)
		{
			folderName = folderName_;
		}

		/// <summary>
		/// Each file in the folder becomes one list entry, in the order AssetManager.GetFiles
		/// returns them.
		/// </summary>
		public override List<CT> Load(AssetManager assetManager)
		{
			List<CT> data = new List<CT>();

			string path = string.Format("{0}/{1}", assetManager.GetSelectedAreaMapObjectsPath(), folderName);

			string[] files = AssetManager.GetFiles(path);
			foreach (string file in files)
			{
				string filename = Path.GetFileNameWithoutExtension(file);

				CT content = null;
	            // The XML branch needs both local data and loadContentFromXml; otherwise each file
	            // is read as binary.
	            if (assetManager.IsLocalData() && loadContentFromXml)
				{
					content = assetManager.LoadXmlMapObjectAsset<CT>(folderName, filename);
				}
				else
				{
					content = AssetManager.LoadBinarySerializedAsset<CT>(file);
				}

				data.Add(content);
			}

			return data;
		}

		/// <summary>
		/// Saves only each item's Content, not the MT wrapper, so a later Load returns CT objects.
		/// </summary>
		public override void Save(AssetManager assetManager, List<MT> data)
		{
			// Remove old data before saving
			PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, folderName, false);

			// save new data
			foreach (MT mo in data)
			{
				// The file name comes from the content's name, so renaming content changes which
				// file holds it.
				string filename = PathFormatting.FormatContentFilename(mo.Content.Name);
				assetManager.SaveMapObjectBinary(mo.Content, folderName, filename);
			}
		}
	}

	/// <summary>
	/// Base Data Loader
	/// </summary>
	/// <typeparam name="MT">Main type</typeparam>
	/// <typeparam name="CT">Content data</typeparam>
	public abstract class BaseDataLoader<MT, CT> : IDataLoader
	{
		public abstract List<CT> Load(AssetManager assetManager);

		/// <summary>
		/// Returns the List&lt;CT&gt; as object; callers cast it back.
		/// </summary>
		public object LoadAll(AssetManager assetManager)
		{
			return Load(assetManager);
		}

		public abstract void Save(AssetManager assetManager, List<MT> data);

		/// <summary>
		/// The cast throws InvalidCastException unless data is a List&lt;MT&gt;; note that Save
		/// takes main objects while Load returns content objects.
		/// </summary>
		public void SaveAll(AssetManager assetManager, object data)
		{
			Save(assetManager, (List<MT>)data);
		}
	}

	public static class DataHelper
	{
		public static string ConvertTextToDalvolixFormat(string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			// Only the platform's Environment.NewLine sequence is replaced; a line break written
			// another way stays in the text.
			return text.Replace(Environment.NewLine, "##FM_PARA##");
		}

		public static string ConvertTextFromDalvolixFormat(string text)
		{
			return text.Replace("##FM_PARA##", Environment.NewLine);
		}
			
		/// <summary>
		/// Returns null when the text does not parse, e.g. "12" gives 12 while "abc", an empty
		/// string or null give null.
		/// </summary>
		public static int? ConvertStringToNullableInt(string text)
		{
			int? rval = null;
			int result;

			if (Int32.TryParse(text, out result))
			{
				rval = result;
			}

			return rval;
		}

		public static bool? ConvertStringToNullableBool(string text)
		{
			bool? rval = null;
			bool result;

			if (Boolean.TryParse(text, out result))
			{
				rval = result;
			}

			return rval;
		}

		/// <summary>
		/// Languages form the outer loop, so headers {Name, Desc} with languages {en, de} append
		/// "Name (EN)\tDesc (EN)\tName (DE)\tDesc (DE)\t", trailing tab included.
		/// </summary>
		public static void WriteTabDelimitedMultiLanguageColumnHeaders(string [] headers, string[] languages, ref System.Text.StringBuilder sb)
		{
	        foreach (string language in languages)
	        {
	            foreach (string val in headers)
	            {
	                sb.Append(val + " (" + language.ToUpper() + ")").Append('\t');
	            }
	        }
		}

		/// <summary>
		/// Returns null when the area has no sub-area with that id.
		/// </summary>
		public static string GetSubAreaName(FPArea area, string id)
		{
			string name = null;
			SubArea subarea = area.GetSubAreaById(id);
			if (subarea != null)
			{
				name = subarea.Name;
			}
			return name;
		}

		/// <summary>
		/// Returns null when the area has no sub-area with that name.
		/// </summary>
		public static string GetSubAreaId(FPArea area, string name)
		{
			string id = null;
			SubArea subarea = area.GetSubAreaByName(name);
			if (subarea != null)
			{
				id = subarea.Id;
			}
			return id;
		}

		/// <summary>
		/// Returns null for an empty list. A separator goes in before each id once the result holds
		/// text, and a lift that is not found is logged rather than named.
		/// </summary>
		public static string GetLiftNames(List<string> ids)
		{
			string res = null;

			foreach (string id in ids) {
				if (!string.IsNullOrEmpty(res)) {
					res += ", ";
				}

				LiftManagedObject lift = Terrascope.Instance.LiftManager.GetLiftById(id);
				if(lift != null) {
					res += lift.Content.Name;
				}
				else {
					UnityEngine.Debug.LogError(string.Format("Lift not found: id = {0}",id));
				}
			}

			return res;
		}

		public static List<string> GetLiftIds(string list)
		{
			List<string> res = new List<string>();

			// Names are trimmed before lookup, so "A, B" and "A,B" give the same ids; unknown
			// names are logged and skipped.
			string[] names = list.Split(new char[] { ',' });
			foreach(string name in names)
			{
				LiftManagedObject lift = Terrascope.Instance.LiftManager.GetLiftByName(name.Trim());
				if (lift != null) {
					res.Add(lift.Content.Id);
				}
				else {
					UnityEngine.Debug.LogError(string.Format("Lift not found: name = {0}",name));
				}
			}

			return res;
		}

		/// <summary>
		/// Makes a backup of a file i.e. renames old file with a timestamp
		/// </summary>
		/// <param name="path">Path and filename of the file you wish to backup</param>
		public static void BackupFile(string path)
		{
			if (File.Exists(path))
			{
				path = Path.GetFullPath(path);
				string backupFilename = null;
				// If a backup with the current second's stamp already exists, the name is rebuilt
				// until the clock moves on to a new second.
				while (backupFilename == null || File.Exists(backupFilename))
				{
					// Example: dir/file.xml becomes dir/file_yyyyMMdd_HHmmss.xml, stamped with the
					// current local time.
					backupFilename = Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path) + "_" +
						DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(path);
				}
				// Copy then delete, so the original is gone afterwards and a new file must be
				// written at path.
				File.Copy(path, backupFilename);
				File.Delete(path);
			}
		}

		/// <summary>
		/// Example: title "Editors", two users and doItalic true give "Editors: [i]First1 Last1,
		/// First2 Last2[/i]"; an empty title drops the "Editors: " part.
		/// </summary>
		public static string GetUsersListing(string title, List<DalvolixContent.AtlasUser> userList, bool doItalic)
		{
			// no users
			if (userList == null || userList.Count <= 0)
			{
				return string.Empty;
			}

			// start with the title and colon
			string value = string.IsNullOrEmpty(title) ? string.Empty : title + ": ";

			// italic tag at start
			value += doItalic ? "[i]" : string.Empty;

			// add users
			for (int i = 0; i < userList.Count; i++)
			{
				DalvolixContent.AtlasUser user = userList[i];
				value += (i == 0 ? string.Empty : ", ") + user.FirstName + " " + user.LastName;
			}
			
			// italic tag at end
			value += doItalic ? "[/i]" : string.Empty;

			return value;
		}
	}
}
