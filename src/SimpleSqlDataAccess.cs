using System;
using System.Collections.Generic;
using AssemblyCSharp;
using SimpleSQL;
using UnityEngine;

/// <summary>
/// Keeps tracks (table Track) and their points (table TrackPoint, by TrackId) in the scene's
/// SimpleSQL database. Values always go in as parameters.
/// </summary>
public class SimpleSqlDataAccess
{
	/// <summary>
	/// A Track row.
	/// </summary>
	public class TrackRow
	{
		[PrimaryKey]
		public long Id { get; set; }
		public string Name { get; set; }
		public string AreaId { get; set; }
		public string ParseObjectId { get; set; }
		public long UpdatedAt { get; set; }
		public bool Deleted { get; set; }
		/// <summary>DateTime.ToBinary of the start.</summary>
		public long StartTime { get; set; }
		/// <summary>DateTime.ToBinary of the end; 0 while the track has none.</summary>
		public long EndTime { get; set; }
		public int Activity { get; set; }
	}

	/// <summary>
	/// A TrackPoint row.
	/// </summary>
	public class TrackPointRow
	{
		[PrimaryKey]
		public long Id { get; set; }
		public long TrackId { get; set; }
		public float Latitude { get; set; }
		public float Longitude { get; set; }
		public float Altitude { get; set; }
		public float VerticalAccuracy { get; set; }
		public float HorizontalAccuracy { get; set; }
		/// <summary>DateTime.ToBinary of the point's time.</summary>
		public long Time { get; set; }
		public bool IsGPS { get; set; }
		public bool IsGPSAltitude { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
	}

	private const string kTrackColumns = "Id, Name, AreaId, ParseObjectId, UpdatedAt, Deleted, StartTime, EndTime, Activity";
	private const string kPointColumns = "Id, TrackId, Latitude, Longitude, Altitude, VerticalAccuracy, HorizontalAccuracy, Time, IsGPS, IsGPSAltitude, x, y, z";

	private readonly SimpleSQLManager db;
	private readonly string areaId;

	/// <summary>
	/// The store of one area's tracks (the tables hold every area's). Uses the scene's
	/// SimpleSQLManager (Terrascope's, else any in the scene; one is made when there is none) and
	/// makes the tables when missing.
	/// </summary>
	public SimpleSqlDataAccess(string areaId)
	{
		this.areaId = areaId;
		if (Terrascope.Instance != null && Terrascope.Instance.SimpleSqlManager != null)
		{
			db = Terrascope.Instance.SimpleSqlManager;
		}
		else
		{
			db = UnityEngine.Object.FindObjectOfType<SimpleSQLManager>();
			if (db == null)
			{
				var go = new GameObject("SimpleSQL");
				UnityEngine.Object.DontDestroyOnLoad(go);
				db = go.AddComponent<SimpleSQLManager>();
			}
		}

		db.Execute("CREATE TABLE IF NOT EXISTS Track (Id INTEGER PRIMARY KEY, Name TEXT, AreaId TEXT, ParseObjectId TEXT, " +
			"UpdatedAt INTEGER NOT NULL DEFAULT 0, Deleted INTEGER NOT NULL DEFAULT 0, StartTime INTEGER NOT NULL DEFAULT 0, " +
			"EndTime INTEGER NOT NULL DEFAULT 0, Activity INTEGER NOT NULL DEFAULT 0)");
		db.Execute("CREATE TABLE IF NOT EXISTS TrackPoint (Id INTEGER PRIMARY KEY, TrackId INTEGER NOT NULL, Latitude REAL, Longitude REAL, " +
			"Altitude REAL, VerticalAccuracy REAL, HorizontalAccuracy REAL, Time INTEGER, IsGPS INTEGER, IsGPSAltitude INTEGER, " +
			"x REAL, y REAL, z REAL)");
		db.Execute("CREATE INDEX IF NOT EXISTS TrackPoint_TrackId ON TrackPoint (TrackId)");
	}

	/// <summary>
	/// Every track of the area, deleted ones included, by id; with their points when asked.
	/// </summary>
	public List<TrackData> GetAllTracks(bool withPoints)
	{
		var tracks = new List<TrackData>();
		foreach (TrackRow row in db.Query<TrackRow>("SELECT " + kTrackColumns + " FROM Track WHERE AreaId = ? ORDER BY Id", areaId))
		{
			tracks.Add(ToTrackData(row, withPoints));
		}
		return tracks;
	}

	/// <summary>
	/// The track with its points, or null when there is none with this id.
	/// </summary>
	public TrackData GetTrack(long id)
	{
		bool exists;
		TrackRow row = db.QueryFirstRecord<TrackRow>(out exists, "SELECT " + kTrackColumns + " FROM Track WHERE Id = ?", id);
		return exists ? ToTrackData(row, true) : null;
	}

	/// <summary>
	/// Recomputes the model position of points whose stored x, y, z no longer match their latitude
	/// and longitude on the current terrain, and stores the new ones.
	/// </summary>
	public void ValidateUnityPoints(List<TrackData> tracks, bool surface)
	{
		InTransaction(() =>
		{
			foreach (TrackData track in tracks)
			{
				if (track.Points == null)
				{
					continue;
				}
				foreach (PointData point in track.Points)
				{
					if (!point.IsValidUnityPoint(surface))
					{
						point.CalculateUnityPoint(surface);
						db.Execute("UPDATE TrackPoint SET x = ?, y = ?, z = ? WHERE Id = ?", point.x, point.y, point.z, point.Id);
					}
				}
			}
		});
	}

	/// <summary>
	/// Stores a new track with all its points; returns (and sets) its id.
	/// </summary>
	public long PersistTrack(TrackData track)
	{
		return InsertTrackWithPoints(track, track.EndTime);
	}

	/// <summary>
	/// Stores a track being recorded (no end time yet) with the points it has; returns its id.
	/// </summary>
	public long CreateTrack(TrackData track)
	{
		return InsertTrackWithPoints(track, default(DateTime));
	}

	long InsertTrackWithPoints(TrackData track, DateTime endTime)
	{
		long id = 0;
		InTransaction(() =>
		{
			id = InsertTrack(track, endTime);
			InsertPoints(id, track.Points);
		});
		return id;
	}

	/// <summary>
	/// Appends points to a track; its end time becomes the last point's time.
	/// </summary>
	public void AddTrackPoints(long trackId, List<PointData> points)
	{
		if (points == null || points.Count == 0)
		{
			return;
		}
		InTransaction(() =>
		{
			InsertPoints(trackId, points);
			db.Execute("UPDATE Track SET EndTime = ? WHERE Id = ?", points[points.Count - 1].Time.ToBinary(), trackId);
		});
	}

	/// <summary>
	/// Removes the track and its points.
	/// </summary>
	public void DeleteTrack(long id)
	{
		InTransaction(() =>
		{
			db.Execute("DELETE FROM TrackPoint WHERE TrackId = ?", id);
			db.Execute("DELETE FROM Track WHERE Id = ?", id);
		});
	}

	/// <summary>
	/// Runs the work in one transaction: committed when it ends, rolled back when it throws.
	/// </summary>
	void InTransaction(Action work)
	{
		db.BeginTransaction();
		try
		{
			work();
			db.Commit();
		}
		catch (Exception)
		{
			db.Rollback();
			throw;
		}
	}

	/// <summary>
	/// Keeps the track but flags it deleted (so the deletion can reach the server).
	/// </summary>
	public void MarkTrackAsDeleted(long id)
	{
		db.Execute("UPDATE Track SET Deleted = 1 WHERE Id = ?", id);
	}

	/// <summary>
	/// The highest track id, 0 when there is no track; the next track gets this plus one.
	/// </summary>
	public long GetLastTrackId()
	{
		return db.ExecuteScalar<long>("SELECT IFNULL(MAX(Id), 0) FROM Track");
	}

	/// <summary>
	/// Whether any stored track, deleted or not, has this name.
	/// </summary>
	public bool TrackNameExists(string name)
	{
		return db.ExecuteScalar<long>("SELECT COUNT(*) FROM Track WHERE Name = ?", name) > 0;
	}

	public void UpdateTrackName(long id, string name)
	{
		db.Execute("UPDATE Track SET Name = ? WHERE Id = ?", name, id);
	}

	/// <summary>
	/// Records the server object of the track and the server's update time (ticks).
	/// </summary>
	public void UpdateTrackParseObjectId(long id, string parseObjectId, long updatedAt)
	{
		db.Execute("UPDATE Track SET ParseObjectId = ?, UpdatedAt = ? WHERE Id = ?", parseObjectId, updatedAt, id);
	}

	/// <summary>
	/// Takes the server's version of a track's name, deleted flag and update time (ticks).
	/// </summary>
	public void UpdateTrack(long id, string parseObjectId, string name, long updatedAt, bool deleted)
	{
		db.Execute("UPDATE Track SET ParseObjectId = ?, Name = ?, UpdatedAt = ?, Deleted = ? WHERE Id = ?",
			parseObjectId, name, updatedAt, deleted ? 1 : 0, id);
	}

	private long InsertTrack(TrackData track, DateTime endTime)
	{
		db.Execute("INSERT INTO Track (Name, AreaId, ParseObjectId, UpdatedAt, Deleted, StartTime, EndTime, Activity) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
			track.Name, track.AreaId, track.ParseObjectId, track.UpdatedAt, track.Deleted ? 1 : 0,
			track.StartTime.ToBinary(), endTime == default(DateTime) ? 0L : endTime.ToBinary(), (int)track.Activity);
		long id = db.ExecuteScalar<long>("SELECT last_insert_rowid()");
		track.Id = id;
		return id;
	}

	private void InsertPoints(long trackId, List<PointData> points)
	{
		if (points == null)
		{
			return;
		}
		foreach (PointData p in points)
		{
			db.Execute("INSERT INTO TrackPoint (TrackId, Latitude, Longitude, Altitude, VerticalAccuracy, HorizontalAccuracy, Time, IsGPS, IsGPSAltitude, x, y, z) " +
				"VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				trackId, p.Latitude, p.Longitude, p.Altitude, p.VerticalAccuracy, p.HorizontalAccuracy, p.Time.ToBinary(),
				p.IsGPS ? 1 : 0, p.IsGPSAltitude ? 1 : 0, p.x, p.y, p.z);
			p.Id = db.ExecuteScalar<long>("SELECT last_insert_rowid()");
		}
	}

	private TrackData ToTrackData(TrackRow row, bool withPoints)
	{
		var track = new TrackData();
		track.Id = row.Id;
		track.Name = row.Name;
		track.AreaId = row.AreaId;
		track.ParseObjectId = row.ParseObjectId;
		track.UpdatedAt = row.UpdatedAt;
		track.Deleted = row.Deleted;
		track.StartTime = DateTime.FromBinary(row.StartTime);
		if (row.EndTime != 0)
		{
			track.EndTime = DateTime.FromBinary(row.EndTime);
		}
		track.Activity = (MapActivity)row.Activity;
		if (withPoints)
		{
			foreach (TrackPointRow p in db.Query<TrackPointRow>("SELECT " + kPointColumns + " FROM TrackPoint WHERE TrackId = ? ORDER BY Id", row.Id))
			{
				var point = new PointData();
				point.Id = p.Id;
				point.Latitude = p.Latitude;
				point.Longitude = p.Longitude;
				point.Altitude = p.Altitude;
				point.VerticalAccuracy = p.VerticalAccuracy;
				point.HorizontalAccuracy = p.HorizontalAccuracy;
				point.Time = DateTime.FromBinary(p.Time);
				point.IsGPS = p.IsGPS;
				point.IsGPSAltitude = p.IsGPSAltitude;
				point.x = p.x;
				point.y = p.y;
				point.z = p.z;
				track.Points.Add(point);
			}
		}
		return track;
	}
}
