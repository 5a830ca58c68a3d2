/*
 * Lets a user draw GPS tracks on the map with the mouse. Pressing the button starts a track,
 * dragging adds points wherever the cursor hits the model, and releasing stamps the end time,
 * persists the track and keeps it. Every frame, stored tracks are drawn as red debug lines and the
 * track in progress as blue.
 */
#define DALVOLIX_DEV

using UnityEngine;
using System;
using System.Collections.Generic;
using AssemblyCSharp;

public class TestController : MonoBehaviour
{
    GPSDatabase database;

    GPSTrack currentTrack;
    List<GPSTrack> tracks;

	// Use this for initialization
	void Start ()
	{
	    database = GetComponent<GPSDatabase>();
        tracks = database.GetTracksByName(string.Empty);
	}
	
    static void DrawTrack(GPSTrack t, Color col)
    {
        // Starts at 1 so that each point joins its predecessor, and a track with fewer than two
        // points draws nothing. Debug lines last one frame, which is why Update redraws all
        // tracks.
        for (int i = 1; i < t.UnityPoints.Count; ++i)
        {
            Debug.DrawLine(t.UnityPoints[i - 1].point, t.UnityPoints[i].point, col);
        }
    }

	// Update is called once per frame
	void Update () {
	    if (Input.GetMouseButtonDown(0))
	    {
	        currentTrack = new GPSTrack();
	        currentTrack.Name = string.Empty;
	        currentTrack.StartTime = DateTime.Now;
	    }
	    else if (Input.GetMouseButton(0))
	    {
	        Vector3 worldPoint;
	        if (CoordinateGeometry.ScreenToModel(Input.mousePosition, true, out worldPoint))
	        {
	            // Convert to a GPS UnityPoint on the map
	            var pt = new GPSUnityPoint(worldPoint);

	            // Add both unity and world points to the current track
                currentTrack.UnityPoints.Add(pt);
                // Each point is kept both as a map point and as its converted world point.
                currentTrack.WorldPoints.Add(pt.Convert());
	        }
	    }

	    else if (Input.GetMouseButtonUp(0))
	    {
	        currentTrack.EndTime = DateTime.Now;
            database.PersistTrack(currentTrack);
            tracks.Add(currentTrack);
	        currentTrack = null;
	    }

        foreach (var t in tracks)
        {
            DrawTrack(t, Color.red);
        }

	    if (currentTrack != null)
	    {
	        DrawTrack(currentTrack, Color.blue);
	    }
	}
}
