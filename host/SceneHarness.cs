// The GPS test harness (--harness): the map scene with the legacy GPS recorder, its database and their OnGUI screens.
using UnityEngine;

namespace Host
{
	/// <summary>
	/// With --harness the area opens into "GPSHarness" instead of the map scene: the same map, with "GPS" (GPS records the
	/// device's fixes from its Start into GPSDatabase, its buttons "Start GPS", "Stop GPS", "CheckPoint"; DatabaseTest's
	/// buttons insert, remove and look up tracks) and "TestController" (tracks drawn with the mouse on the terrain).
	/// </summary>
	public static class SceneHarness
	{
		public const string Name = "GPSHarness";

		public static void Register(Options options)
		{
			if (options.Harness) Engine.RegisterScene(Name, () => Build(options));
		}

		/// <summary>The harness stands in the map scenes' first place (the map UI still comes with it).</summary>
		public static void SceneLists(Options options, CurrentApplicationInfo info)
		{
			if (options.Harness) info.mapScenes[0] = new CurrentApplicationInfo.SceneInfo { name = Name };
		}

		static void Build(Options options)
		{
			SceneMap.Build(options);
			var gps = Make.Go("GPS");
			var database = gps.AddComponent<GPSDatabase>();
			gps.AddComponent<GPS>().dbGPS = database;
			gps.AddComponent<DatabaseTest>();
			var test = Make.Go("TestController");
			test.AddComponent<GPSDatabase>();
			test.AddComponent<TestController>();
			Serialized.Fill(gps);
			Serialized.Fill(test);
		}
	}
}
