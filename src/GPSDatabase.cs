/*
 * Saves GPS tracks to a local SQL database file through DBAccess and loads them back. There is one
 * track table and two child tables, one for latitude/longitude points and one for Unity-space
 * points, linked by track id. Awake opens the file and creates the tables, so every public method
 * relies on Awake having run first, and OnApplicationQuit closes the file. PersistTrack writes the
 * track row first so its new id can tag each point row. Reads go through SelectTracks or
 * SelectAllTracks, which rebuild each track and then query its points.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AssemblyCSharp;

/// <summary>
/// As a MonoBehaviour this only works when attached to a GameObject, and dbFileName must be set in
/// the inspector before Awake uses it.
/// </summary>
public class GPSDatabase : MonoBehaviour {
	// Declare a stopwatch that will count how long each database transaction takes
	private Stopwatch stopWatch;

	// Declaring the necessary table and column values
	private const string kDbTableTrack             = "GPSTrack";
	private const string kDbTableTrack_Id          = "id";
	private const string kDbTableTrack_Area        = "area";
	private const string kDbTableTrack_Name        = "name";
	private const string kDbTableTrack_StartTime   = "startTime";
	private const string kDbTableTrack_EndTime     = "endTime";

	private const string kDbTableWorldPoint                 = "GPSWorldPoint";
	private const string kDbTableWorldPoint_Id              = "id";
	private const string kDbTableWorldPoint_TrackID         = "trackID";
	private const string kDbTableWorldPoint_Latitude        = "latitude";
	private const string kDbTableWorldPoint_Longitude       = "longitude";
	private const string kDbTableWorldPoint_Altitude        = "altitude";
	private const string kDbTableWorldPoint_VAcc            = "vAcc";
	private const string kDbTableWorldPoint_HAcc            = "hAcc";
	private const string kDbTableWorldPoint_Time            = "time";
	private const string kDbTableWorldPoint_IsGPS           = "isGPS";
	private const string kDbTableWorldPoint_IsGPSAltitude   = "isGPSAltitude";

	private const string kDbTableUnityPoint        = "GPSUnityPoint";
	private const string kDbTableUnityPoint_Id     = "id";
	private const string kDbTableUnityPoint_TrackID = "trackID";
	private const string kDbTableUnityPoint_X      = "x";
	private const string kDbTableUnityPoint_Y      = "y";
	private const string kDbTableUnityPoint_Z      = "z";

	// Initializing the new DBAccess
	private DBAccess db;

	// This is really important to format before inserting datetime
	private const string kDateFormat = "yyy-MM-dd HH:mm:ss.fff";
	
	// Inspector settable fields
	public string dbFileName = "GPSData.sqdb";
	
	public long PersistTrack(GPSTrack track) {
		
		stopWatch = Stopwatch.StartNew();
		string[] fields = {kDbTableTrack_Name, kDbTableTrack_Area, kDbTableTrack_StartTime, kDbTableTrack_EndTime};
		// A null AreaId becomes an empty string because the area column is NOT NULL. Times are
		// stored as text in kDateFormat.
		object[] data = {track.Name, track.AreaId ?? string.Empty, track.StartTime.ToString(kDateFormat), track.EndTime.ToString(kDateFormat)};

		// The insert's return value becomes the track's id and the foreign key for every point row
		// below. Convert.ToInt32 throws OverflowException if that value is outside the Int32
		// range.
		int trackID = Convert.ToInt32(db.InsertIntoSpecific(kDbTableTrack, fields, data));
		track.Id = trackID;

		// Points are inserted in list order, so their increasing autoincrement ids let the "id
		// ASC" reads return them in the same order.
		foreach (GPSWorldPoint current in track.WorldPoints) {
			fields = new string[]{kDbTableWorldPoint_TrackID, kDbTableWorldPoint_Latitude, kDbTableWorldPoint_Longitude, kDbTableWorldPoint_Altitude,
				kDbTableWorldPoint_VAcc, kDbTableWorldPoint_HAcc, kDbTableWorldPoint_Time, kDbTableWorldPoint_IsGPS, kDbTableWorldPoint_IsGPSAltitude};
			data = new object[]{trackID, current.latitude, current.longitude, current.altitude, current.verticalAccuracy, 
				current.horizontalAccuracy, current.time.ToString(kDateFormat), current.isGPS, current.isGPSAltitude};
			
			db.InsertIntoSpecific(kDbTableWorldPoint, fields, data);
		}
		foreach (GPSUnityPoint current in track.UnityPoints) {
			fields = new string[]{kDbTableUnityPoint_TrackID, kDbTableUnityPoint_X, kDbTableUnityPoint_Y, kDbTableUnityPoint_Z};
			data = new object[]{trackID, current.point.x, current.point.y, current.point.z};
			db.InsertIntoSpecific(kDbTableUnityPoint, fields, data);
		}
		stopWatch.Stop();
		return trackID;
	}

	public void DeleteTrack(long trackID) {
		// Child rows are deleted before the track row, so no point row is left referring to a
		// track id that no longer exists.
		db.DeleteRows(kDbTableWorldPoint, kDbTableWorldPoint_TrackID, trackID.ToString());
		db.DeleteRows(kDbTableUnityPoint, kDbTableUnityPoint_TrackID, trackID.ToString());
		db.DeleteRows(kDbTableTrack, kDbTableTrack_Id, trackID.ToString());
	}
	
	// Public APIs
	#region QueryMethods
	// method to retrieve a track based on track id. Returns a singular gpstrack
	public GPSTrack GetTrack(long trackID) {
		// The id is a long, so it can go into the clause unquoted without escaping.
		List<GPSTrack> result = SelectTracks("id = " + trackID);
		// Returns null rather than throwing when no track has that id.
		return result.Count == 0 ? null : result[0];
	}
	
	// Range query on datetime
	public List<GPSTrack> GetTracksByDateRange(DateTime start, DateTime end) {
		// Matches only tracks that lie wholly inside the range. For a range of 10:00–12:00, a
		// track from 10:30 to 11:30 is returned, but one from 9:50 to 11:00 is not. The bounds use
		// the same format as the stored times, so the text comparison follows time order.
		return SelectTracks(kDbTableTrack_StartTime + " >= '" + start.ToString(kDateFormat) +
			"' AND " + kDbTableTrack_EndTime + " <= '" + end.ToString(kDateFormat) + "'");
	}
	
	public List<GPSTrack> GetTracksByName(string name) {
		// The name is escaped before quoting, so "Bob's" becomes 'Bob''s' in the clause.
		return SelectTracks(kDbTableTrack_Name + " = '" + EscapeSqlText(name) + "'");
	}
	
	public List<GPSTrack> GetAllTracks() {
		return SelectAllTracks();
	}
	
	public long GetLastTrackId () {
		// Returns 0 when the track table is empty.
		return GetLastId();
	}

	public bool TrackNameExists(string name) {
		object count = db.GetCount(kDbTableTrack, kDbTableTrack_Name + " = '" + EscapeSqlText(name) + "'");
		// The count is unboxed as long, so a boxed value of any other numeric type would throw
		// InvalidCastException.
		return ((long)count) > 0;
	}

	#endregion
	
	// Unity callbacks
	private void Awake() {
		// Initialize the database
		db = new DBAccess();

		// Define the path to be stored on the device
		string filepath = (Application.isEditor ? string.Empty : Application.persistentDataPath + "/") + dbFileName;
		
		// Open the database
		db.OpenDB(filepath);
		
		// If tables do not already exist, create them
		CreateTables();
	}

	private void OnApplicationQuit() {
		// Closes the connection opened in Awake when the application exits.
		db.CloseDB();
	}
	
	// Creating tables if they don't exist yet
	private void CreateTables() {
		string[] track = new string[]{"id INTEGER PRIMARY KEY ASC AUTOINCREMENT",
			kDbTableTrack_Name + " TEXT NOT NULL",
			kDbTableTrack_Area + " TEXT NOT NULL",
			kDbTableTrack_StartTime + " DATETIME NOT NULL",
			kDbTableTrack_EndTime + " DATETIME NOT NULL"};
		
		string[] point = new string[]{"id INTEGER PRIMARY KEY ASC AUTOINCREMENT",
			kDbTableWorldPoint_TrackID + " INT NOT NULL",
			kDbTableWorldPoint_Latitude + " FLOAT NOT NULL",
			kDbTableWorldPoint_Longitude + " FLOAT NOT NULL",
			kDbTableWorldPoint_Altitude + " FLOAT NOT NULL",
			kDbTableWorldPoint_VAcc + " FLOAT NOT NULL",
			kDbTableWorldPoint_HAcc + " FLOAT NOT NULL",
			kDbTableWorldPoint_Time + " DATETIME NOT NULL",
			kDbTableWorldPoint_IsGPS + " BOOLEAN NOT NULL",
			kDbTableWorldPoint_IsGPSAltitude + " BOOLEAN NOT NULL DEFAULT FALSE",
			"FOREIGN KEY(" + kDbTableWorldPoint_TrackID + ") REFERENCES " + kDbTableTrack + "(" + kDbTableTrack_Id + ")" };

		string[] unityPoint = new string[]{"id INTEGER PRIMARY KEY ASC AUTOINCREMENT",
			kDbTableUnityPoint_TrackID + " INT NOT NULL",
			kDbTableUnityPoint_X + " FLOAT NOT NULL", 
			kDbTableUnityPoint_Y + " FLOAT NOT NULL", 
			kDbTableUnityPoint_Z + " FLOAT NOT NULL", 
			"FOREIGN KEY(" + kDbTableUnityPoint_TrackID + ") REFERENCES " + kDbTableTrack + "(" + kDbTableTrack_Id + ")" };
		
		// The track table is created first because both point tables declare foreign keys to it.
		db.CreateTableFields(kDbTableTrack, track);
		db.CreateTableFields(kDbTableWorldPoint, point);
		db.CreateTableFields(kDbTableUnityPoint, unityPoint);
	}

	// Method to check the last inserted track ID
	private long GetLastId() {
		long lastId = 0;
		// The count is checked first so GetLastInsertedID is only asked about a table that has
		// rows. An empty table yields 0.
		long count = (long)db.GetCount(kDbTableTrack);
		if (count > 0) {
			lastId = (long)db.GetLastInsertedID(kDbTableTrack);
		}
		return lastId;
	}

	// Doubles single quotes so a text value can be placed inside a quoted SQL literal
	private static string EscapeSqlText(string value) {
		// Null passes through unchanged. When concatenated into a clause, null acts as an empty
		// string, so a null name gives "name = ''".
		return value == null ? null : value.Replace("'", "''");
	}

	// Handles all the grunt work of querying the tracks table. The where clause must be customized in the context of the where clause.
	private List<GPSTrack> SelectTracks(string whereClause) {
		// This column order fixes the row indexes 0–4 that ConvertDbTrackToGPSTrack reads.
		string[] fields = {"id", kDbTableTrack_Name, kDbTableTrack_Area, kDbTableTrack_StartTime, kDbTableTrack_EndTime };
		
		ArrayList query = db.SelectWhere2D(kDbTableTrack, fields, whereClause, "id ASC");

		List<GPSTrack> result = new List<GPSTrack>();
		foreach (ArrayList row in query) {
			result.Add(ConvertDbTrackToGPSTrack(row));
		}

		return result;
	}
	
	private List<GPSTrack> SelectAllTracks() {
		// Rows here go through the same converter, so they must come back in the table's column
		// order: id, name, area, startTime, endTime.
		ArrayList query = db.ReadFullTable(kDbTableTrack);
		
		List<GPSTrack> result = new List<GPSTrack>();
		foreach (ArrayList row in query) {
			result.Add(ConvertDbTrackToGPSTrack(row));
		}
		
		return result;
	}

	private List<GPSWorldPoint> SelectGPSWorldPoints(long trackID) {
		List<GPSWorldPoint> gps = new List<GPSWorldPoint>();
		
		string[] fields = {kDbTableWorldPoint_Latitude, kDbTableWorldPoint_Longitude, kDbTableWorldPoint_Altitude, kDbTableWorldPoint_VAcc,
			kDbTableWorldPoint_HAcc, kDbTableWorldPoint_Time, kDbTableWorldPoint_IsGPS, kDbTableWorldPoint_IsGPSAltitude};
		// Field order sets the indexes 0–7 read below. Sorting by id keeps the order in which the
		// points were inserted.
		ArrayList query = db.SelectWhere2D(kDbTableWorldPoint, fields, kDbTableWorldPoint_TrackID + " = " + trackID, "id ASC");
		foreach(ArrayList row in query) {
			GPSWorldPoint point = new GPSWorldPoint();
			point.latitude = ParseFloat(row[0]);
			point.longitude = ParseFloat(row[1]);
			point.altitude = ParseFloat(row[2]);
			point.verticalAccuracy = ParseFloat(row[3]);
			point.horizontalAccuracy = ParseFloat(row[4]);
			// These unboxing casts need the database layer to return DateTime and bool objects.
			// Any other boxed type throws InvalidCastException.
			point.time = (DateTime)row[5];
			point.isGPS = (bool)row[6];
			point.isGPSAltitude = (bool)row[7];
			gps.Add(point);
		}
		return gps;
	}

	private List<GPSUnityPoint> SelectGPSPoints(long trackID) {
		List<GPSUnityPoint> result = new List<GPSUnityPoint>();
		string[] fields = {kDbTableUnityPoint_X, kDbTableUnityPoint_Y, kDbTableUnityPoint_Z};
		ArrayList query = db.SelectWhere2D(kDbTableUnityPoint, fields, kDbTableUnityPoint_TrackID + " = " + trackID, "id ASC");
		foreach(ArrayList row in query) {
			// Indexes 0, 1 and 2 follow the x, y, z order of the fields array.
			GPSUnityPoint point = new GPSUnityPoint(new Vector3(ParseFloat(row[0]), ParseFloat(row[1]), ParseFloat(row[2])));
			result.Add(point);
		}
		return result;
	}

	// When SQLDB reads floats, it saves it as a double so we have to just cast it to double then to float to be able to pass
	// the Unity argument of float, not a normal C# double
	private float ParseFloat(object o) {
		// Unboxing requires exactly a boxed double, and the value is then narrowed to float, so it
		// loses precision. A boxed float or long would throw InvalidCastException.
		return (float)(double)o;
	}

	private GPSTrack ConvertDbTrackToGPSTrack (ArrayList row) {
		GPSTrack track = new GPSTrack();
		// Indexes follow the fields order in SelectTracks. The id must be boxed as a long.
		track.Id = (long)row[0];
		track.Name = (string)row[1];
		track.AreaId = (string)row[2];
		track.StartTime = (DateTime)row[3];
		track.EndTime = (DateTime)row[4];
		
		// Each track costs two more queries to load its points. For example, loading 10 tracks
		// runs 1 + 20 queries in total.
		track.WorldPoints =  SelectGPSWorldPoints(track.Id);
		track.UnityPoints = SelectGPSPoints(track.Id);

		return track;
	}
}
