// The run's summary: one log line per fact, read from the app's own objects and lists (the host only reports).
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class Summary
	{
		/// <summary>
		/// Facts come out in a fixed order: the scene, pages and on-screen controls always, then
		/// the map's facts only when a Terrascope exists. A download screen with no map therefore
		/// ends the summary early.
		/// </summary>
		public static void Log(User user)
		{
			Fact("scene loaded", Engine.LoadedSceneName);
			Fact("pages shown", user.PagesShown.Count > 0 ? string.Join(", ", user.PagesShown) : "none");
			AreaTestResults();
			if (GUI.Controls.Count > 0) Fact("screen (OnGUI)", string.Join(", ", GUI.Controls));
			var map = Object.FindObjectOfType<Terrascope>();
			if (map == null) return;

			var bigMap = Object.FindObjectOfType<BigMap>();
			// GetSortedTiles is read again instead of being held. A missing BigMap or a null list
			// becomes an empty list, so the line prints "0 of 0 with heightmaps, 0 with quad
			// trees".
			var tiles = bigMap != null && bigMap.GetSortedTiles() != null ? bigMap.GetSortedTiles() : new System.Collections.Generic.List<BigMap.SortableTile>();
			// For example, 4 tiles with 3 heightmaps and 2 quad trees give "3 of 4 with
			// heightmaps, 2 with quad trees". The ", heightmaps ready" ending appears only when
			// BigMap says so.
			Fact("terrain tiles", tiles.Count(t => t.tile != null && t.tile.GetAdvancedHeightmap() != null) + " of " + tiles.Count + " with heightmaps, "
				+ tiles.Count(t => t.tile != null && t.tile.quadTree != null) + " with quad trees" + (bigMap != null && bigMap.IsHeightmapReady() ? ", heightmaps ready" : ""));
			// Count tells a null list ("none") apart from an empty one ("0").
			Fact("pistes", Count(map.PisteManager.Pistes) + " (off-piste " + Count(map.PisteManager.OffPistes) + ")");
			Fact("lifts", Count(map.LiftManager.Lifts));
			Fact("symbols", Count(map.SymbolManager.Items));
			Fact("labels", map.LabelManager.ManagedLabels == null ? "none" : map.LabelManager.ManagedLabels.Count.ToString());
			Fact("zones", map.ZoneManager.ManagedZones.Count.ToString());
			Fact("roads", Count(map.RoadManager.Items));
			Fact("routes", Count(map.RouteManager.Items));
			Fact("houses", Count(map.HouseManager.Items));
			Fact("tracks", map.TrackManager == null ? "none" : string.Join(", ", map.TrackManager.GetAllTracks().Select(t => t.Track.Name + " (" + t.Track.Points.Count + " points)")));
			// Through ?., an id that the feed does not know prints the name followed by an empty
			// status.
			var status = map.LiveStatusController;
			// Objects drawn in the digitiser have no id until they are saved: they have no live status.
			Fact("live status", status == null || !status.IsLiveStatusAvailable() ? "none" : string.Join(", ", map.LiftManager.Lifts.Where(l => l.Content.Id != null).Select(l => l.Content.Name + " " + status.GetLiftInfo(l.Content.Id)?.status)
				.Concat(map.PisteManager.Pistes.Where(p => p.Content.Id != null).Select(p => p.Content.Name + " " + status.GetPisteInfo(p.Content.Id)?.status))));
			// Camera.main is the enabled camera tagged "MainCamera", such as the one the viewer's
			// map builds.
			Fact("camera", Camera.main == null ? "none" : "at " + Camera.main.transform.position + " looking " + Camera.main.transform.forward);
			Fact("people", map.PeopleManager.People == null ? "none" : string.Join(", ", map.PeopleManager.People.Values.Select(p => p.fpUser.DisplayName + (p.isMe ? " (me)" : ""))));
			var recorder = Object.FindObjectOfType<Recorder>();
			// Inactive children are searched too. Only the RecorderSettings and SnakeTracker
			// components are named.
			Fact("camera recorder", recorder == null ? "none" : recorder.name + " with " + string.Join(", ",
				recorder.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c is RecorderSettings || c is SnakeTracker).Select(c => c.GetType().Name)));
			var digitiser = Object.FindObjectOfType<ObjectDigitiser>();
			Fact("digitiser", digitiser == null ? "none" : digitiser.name + (digitiser.EditMode ? ", editing" : ", edit mode off"));
			var ui = Object.FindObjectOfType<FMMapUIController>();
			Fact("map UI", ui == null ? "none" : ui.name + ", " + Object.FindObjectsOfType<MenuControllerBase>().Length + " pages and pop-ups");
		}

		/// <summary>The area tests' results file (written into the working directory), with its totals line.</summary>
		static void AreaTestResults()
		{
			// Each matching file in the working directory gives its own fact. If there is no file,
			// there is no line.
			foreach (string file in System.IO.Directory.GetFiles(System.IO.Directory.GetCurrentDirectory(), "AreaTests_*Results.html"))
			{
				// A file with no line starting "<h3>Total:" is logged by its path alone.
				string totals = System.IO.File.ReadAllLines(file).FirstOrDefault(l => l.StartsWith("<h3>Total:")) ?? "";
				Fact("area tests", file + " " + totals.Replace("<h3>", "").Replace("</h3>", ""));
			}
		}

		static string Count<T>(System.Collections.Generic.IEnumerable<T> items)
		{
			return items == null ? "none" : items.Count().ToString();
		}

		/// <summary>
		/// Each fact reaches the console as "host: summary: NAME: VALUE".
		/// </summary>
		static void Fact(string name, string value)
		{
			Scenes.Log("summary: " + name + ": " + value);
		}
	}
}
