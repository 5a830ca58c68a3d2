// The sample's live status and openings feeds: files of data/bucket/status/ served by the bucket's server, the map's controllers pointed there.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Host
{
	public static class StatusFeeds
	{
		/// <summary>The feeds' folder in the bucket's root (data/bucket).</summary>
		public const string Folder = "status";

		/// <summary>Where the feeds are served on this machine: at the bucket's address (the settings' ServiceURL, or the port the host took).</summary>
		public static string Address
		{
			get { return (Bucket.Url ?? SampleArea.ServiceURL) + "/" + Folder + "/"; }
		}

		/// <summary>Points the live status controllers (a feed per area, "COUNTRY-AREA.json") and the openings controllers under root at this machine.</summary>
		public static void Point(GameObject root)
		{
			foreach (var status in root.GetComponentsInChildren<LiveStatusController>(true))
				status.addressDevelopment = status.addressProduction = Address + "{0}.json";
			foreach (var openings in root.GetComponentsInChildren<TordelorOpeningsInfoController>(true))
				openings.addressDevelopment = openings.addressProduction = Address + "openings.json";
		}

		/// <summary>
		/// Writes the sample area's feeds into the bucket's root: the live status of its lifts and pistes by content id (the
		/// Summit Express and two pistes open, the Valley Drag and the Ridge Line closed), and the same as openings.
		/// </summary>
		public static void WriteSample(string bucketRoot)
		{
			string folder = Path.Combine(bucketRoot, Folder);
			Directory.CreateDirectory(folder);
			var status = new JObject
			{
				["lifts"] = new JArray(Status(21, "open", "08:30", "16:30"), Status(22, "closed", "09:00", "16:00")),
				["pistes"] = new JArray(Status(11, "open", "08:30", "16:30"), Status(12, "open", "08:30", "16:30"), Status(13, "closed", "09:00", "16:00")),
				["resort_link_connections"] = new JArray(),
			};
			File.WriteAllText(Path.Combine(folder, SampleArea.Country + "-" + SampleArea.Area + ".json"), status.ToString(Formatting.Indented));
			var openings = new JObject
			{
				["lift_openings"] = new JArray(Opening("lft", "21", "O", "08:30", "16:30"), Opening("lft", "22", "F", "09:00", "16:00")),
				["track_openings"] = new JArray(Opening("trk", "11", "O", "08:30", "16:30"), Opening("trk", "12", "O", "08:30", "16:30"), Opening("trk", "13", "F", "09:00", "16:00")),
			};
			File.WriteAllText(Path.Combine(folder, "openings.json"), openings.ToString(Formatting.Indented));
		}

		static JObject Status(int id, string status, string opens, string closes)
		{
			return new JObject { ["id"] = id, ["status"] = status, ["opening_time"] = opens, ["closing_time"] = closes };
		}

		static JObject Opening(string kind, string id, string state, string opens, string closes)
		{
			return new JObject { [kind + "_uuid"] = id, [kind + "_state"] = state, [kind + "_start_time"] = opens, [kind + "_end_time"] = closes };
		}
	}
}
