/*
 * A debug on-screen GUI that exercises the GPSDatabase component on the same GameObject. Buttons
 * insert randomly generated tracks, delete a random one of the IDs inserted this session, and
 * fetch tracks by ID, name or date range, logging what comes back. The fake data scales with
 * Time.time, so tracks made later in a session hold more and larger random values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AssemblyCSharp;

public class DatabaseTest : MonoBehaviour
{
	private GPSDatabase database;

	List<long> fakeTrackIDs = new List<long>();
	
	private string tmpTrackID = string.Empty;
	private string tmpName = string.Empty;
	private string tmpStart = "2013-12-12 11:48:44";
	private string tmpEnd = "2013-12-12 11:48:52";
	
	void Awake()
	{
		// OnGUI uses this reference, so the GameObject must carry a GPSDatabase component.
		database = GetComponent<GPSDatabase>();
	}
	
	void OnGUI()
	{
		if (GUI.Button(new Rect(5, 5, 165, 30), "Insert"))
		{
			fakeTrackIDs.Add(database.PersistTrack(FakeTrack()));
		}
		
		if (GUI.Button(new Rect(5, 40, 165, 30), "Remove from just inserted"))
		{
			if (fakeTrackIDs != null && fakeTrackIDs.Count > 0)
			{
				// Picks one of the IDs returned by inserts during this session; the ID stays in
				// the list after deletion.
				database.DeleteTrack(fakeTrackIDs[UnityEngine.Random.Range(0, fakeTrackIDs.Count)]);
			}
		}
		
		tmpTrackID = GUI.TextField(new Rect(175, 75, 30, 30), tmpTrackID);
		if (GUI.Button(new Rect(5, 75, 165, 30), "GetTrack"))
		{
			// int.Parse throws a FormatException if the text field is not a whole number.
			LogTrack(int.Parse(tmpTrackID));
		}
		
		tmpName = GUI.TextField(new Rect(175, 110, 170, 30), tmpName);
		if (GUI.Button(new Rect(5, 110, 165, 30), "GetTracksByName"))
		{
			LogTracksByName(tmpName);
		}
		
		tmpStart = GUI.TextField(new Rect(175, 145, 170, 30), tmpStart);
		tmpEnd = GUI.TextField(new Rect(350, 145, 170, 30), tmpEnd);
		if (GUI.Button(new Rect(5, 145, 165, 30), "GetTracksByDates"))
		{
			LogTracksByDates(tmpStart, tmpEnd);
		}
	}
	
	private GPSWorldPoint FakeWorldPoint()
	{
		return new GPSWorldPoint()
		{	
			latitude = UnityEngine.Random.Range(0, Time.time),
			longitude = UnityEngine.Random.Range(0, Time.time),
			altitude = UnityEngine.Random.Range(0, Time.time),
			verticalAccuracy = UnityEngine.Random.Range(0, Time.time),
			horizontalAccuracy = UnityEngine.Random.Range(0, Time.time),
			time = DateTime.Now,
			isGPS = (int)UnityEngine.Random.Range(0, Time.time) % 2 == 0,
			isGPSAltitude = (int)UnityEngine.Random.Range(0, Time.time) % 2 == 0
		};
	}
	
	private GPSUnityPoint FakePoint()
	{
		return new GPSUnityPoint(new Vector3(
			UnityEngine.Random.Range(-Time.time, Time.time), 
			UnityEngine.Random.Range(-Time.time, Time.time), 
			UnityEngine.Random.Range(-Time.time, Time.time)));
	}
	
	private GPSTrack FakeTrack()
	{
		GPSTrack track = new GPSTrack();
		// The integer overload of Random.Range excludes the upper bound, so the ID is 0, 1 or 2.
		track.Id = UnityEngine.Random.Range(0, 3);
		track.Name = "name" + UnityEngine.Random.Range(0, (int)Time.time);
		track.StartTime = DateTime.Now;
		track.EndTime = DateTime.Now;
		track.WorldPoints = new List<GPSWorldPoint>();
		track.UnityPoints = new List<GPSUnityPoint>();
		// The point count is the whole number of seconds since startup, so a track created in the
		// first second has no points.
		for (int i = 0; i < (int)Time.time; ++i)
		{
			track.WorldPoints.Add(FakeWorldPoint());
			track.UnityPoints.Add(FakePoint());
		}
		
		return track;
	}
	
	
	private void LogTracksByDates(string start, string end)
	{
		// DateTime.Parse uses the current culture to read the text fields.
		DateTime startDate = DateTime.Parse(start);
		DateTime endDate = DateTime.Parse(end);
		List<GPSTrack> tracks = database.GetTracksByDateRange(startDate, endDate);
		foreach (GPSTrack track in tracks)
		{
			// Each match is fetched again by ID and logged without its points.
			LogTrack(track.Id, false);
		}
	}
	
	private void LogTracksByName(string name)
	{
		List<GPSTrack> tracks = database.GetTracksByName(name);
		foreach (GPSTrack track in tracks)
		{
			LogTrack(track.Id, false);
		}
	}
	
	void LogTrack(long trackID, bool logPoints = true)
	{
		GPSTrack track = database.GetTrack(trackID);
        Debug.Log("TRACK: " + track.Id);
        Debug.Log("TRACK: " + track.Name);
        Debug.Log("TRACK: " + track.StartTime);
        Debug.Log("TRACK: " + track.EndTime);
		
		if (logPoints)
		{	
			_LogOnlyUP(track.UnityPoints);
			_LogOnlyWP(track.WorldPoints);
		}
	}
	
	private void _LogOnlyWP(List<GPSWorldPoint> pts)
	{
		foreach (GPSWorldPoint wpt in pts)
		{
            Debug.Log("WP: " + wpt.latitude);
            Debug.Log("WP: " + wpt.longitude);
            Debug.Log("WP: " + wpt.altitude);
            Debug.Log("WP: " + wpt.verticalAccuracy);
            Debug.Log("WP: " + wpt.horizontalAccuracy);
            Debug.Log("WP: " + wpt.time);
            Debug.Log("WP: " + wpt.isGPS);
            Debug.Log("WP: " + wpt.isGPSAltitude);
            Debug.Log("===========");
		}
	}
	
	private void _LogOnlyUP(List<GPSUnityPoint> pts)
	{
		foreach (GPSUnityPoint ppt in pts)
		{
            Debug.Log("UP: " + ppt.point);
		}
	}
}
