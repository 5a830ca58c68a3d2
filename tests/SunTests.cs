using System;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>The sun light: its place from the map origin and the date, and the solar rule it rests on.</summary>
public class SunTests
{
	/// <summary>An Alpine map: projection origin 46° N 7.5° E, no offsets (central European time, offset 1).</summary>
	static MapMetaData AlpineMap()
	{
		var metaData = new MapMetaData { ProjectionOriginLatitude = 46, ProjectionOriginLongitude = 7.5 };
		metaData.Initialise();
		return metaData;
	}

	/// <summary>
	/// The map's sun stands 10 km from the map's origin; placed for a date over an Alpine map, it stands south and high at
	/// midday and low in the west in the evening.
	/// </summary>
	[Fact]
	public void TheMapsSunStandsWhereTheOriginAndTheDatePutIt()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var map = Terrascope.Instance.TerrainManager.MapMetaData;
			var sun = GameObject.Find("Sun").GetComponent<SunPositionFromDateTime>();
			Assert.Equal(10000f, (sun.transform.position - CoordinateGeometry.WorldToModel(map.MapOriginLatitude, map.MapOriginLongitude, false)).magnitude, 0);

			// Placed from where it stands (the map puts it at the origin first).
			Func<int, Vector3> at = hour =>
			{
				sun.transform.position = Vector3.zero;
				sun.transform.rotation = Quaternion.identity;
				sun.UpdateTransform(false, AlpineMap(), new DateTime(2024, 6, 21, hour, 30, 0), 1, 1000);
				return sun.transform.position;
			};
			Vector3 noon = at(12);
			Assert.True(noon.z < -300 && Mathf.Abs(noon.x) < 50, "midday sun in the south: " + noon);
			Assert.InRange(noon.y, 915f, 930f); // 1000 sin 67.4°
			Assert.Equal(1000f, noon.magnitude, 0);
			Vector3 evening = at(19);
			Assert.True(evening.x < -500, "evening sun in the west: " + evening);
			Assert.InRange(evening.y, 0f, 200f);
		}
	}

	[Fact]
	public void ElevationFollowsTheHourTheSeasonAndTheLatitude()
	{
		// Solar noon at 7.5° E in UTC+1 falls near 12:30; the noon elevation is 90° - latitude + declination.
		Assert.Equal(67.4f, SunPositionFromDateTime.GetSunPosition(46, 7.5f, new DateTime(2024, 6, 21, 12, 30, 0), 1).x, 0);
		Assert.Equal(20.6f, SunPositionFromDateTime.GetSunPosition(46, 7.5f, new DateTime(2024, 12, 21, 12, 30, 0), 1).x, 0);
		Assert.Equal(30f, SunPositionFromDateTime.GetSunPosition(60, 7.5f, new DateTime(2024, 3, 20, 12, 30, 0), 1).x, 0);

		// Morning and afternoon lie either side of south (azimuth - 180: negative east, positive west).
		Vector3 morning = SunPositionFromDateTime.GetSunPosition(46, 7.5f, new DateTime(2024, 6, 21, 9, 0, 0), 1);
		Vector3 afternoon = SunPositionFromDateTime.GetSunPosition(46, 7.5f, new DateTime(2024, 6, 21, 16, 0, 0), 1);
		Assert.InRange(morning.y, -120f, -60f);
		Assert.InRange(afternoon.y, 60f, 120f);

		// Before sunrise the sun is below the horizon.
		Assert.True(SunPositionFromDateTime.GetSunPosition(46, 7.5f, new DateTime(2024, 12, 21, 6, 0, 0), 1).x < 0);
	}
}
