/*
 * Manages per-track snake checkpoints for every track the TrackManager knows. It loads and saves
 * one JSON file per track in the area's SnakeTracks folder. It also draws the selected track's
 * line through a line renderer with a marker on it. SetCurrentTime, which Recorder calls every
 * frame, converts playback seconds into track time without pauses, then into a visible line length
 * and a marker point. The marker grows while a pause is running. Opening the tool container
 * reloads the tracks, and closing it saves them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Draws a track line up to the point
/// reached at the current playback time,
/// taking the checkpoint pauses into account
/// </summary>
public class SnakeTracker : MonoBehaviourSingleton<SnakeTracker> {

	public GameObject TrackPointPrefab;
	public Material lineMaterial;
    public GameObject ToolsContainer;
    private bool containerEnabled;
    public float lineThickness = 0.01f;

	public UIPopupList SnakeTrackList;
    [Space(10)] public UIScrollablePopupList SnakeCheckpointList;
    public GameObject SelectedCheckpointPanel;
    public UILabel TimestampLabel;
    public UILabel DurationLabel;
	public UIInput ColorInput;
    public UIInput TimeScaleInput;

	List<SnakeTrack> snakeTracks;
	/// <summary>
	/// Position of the selected text among the list items, or -1 if none is selected. It maps onto
	/// snakeTrack.Checkpoints because RefreshCheckpointList builds the items in checkpoint order.
	/// </summary>
	int SelectedCheckpointIndex {
		get { return SnakeCheckpointList.items.IndexOf(SnakeCheckpointList.value); }
	}

	SnakeCheckpoint SelectedCheckpoint {
		get {
			var index = SelectedCheckpointIndex;
			if (index == -1) 
				return null;
			return snakeTrack.Checkpoints[index];
		}
	}

	private SnakeTrack snakeTrack;
    private TrackManagedObject trackObject;
	private SnakeLineRenderer lineRenderer;
	private GameObject trackPoint;
	/// <summary>
	/// Lifts the marker by the line material's height constant so it sits at the drawn line's
	/// height.
	/// </summary>
	private Vector3 trackPointPositionDelta;
	const float trackPointSize = 1;
    /// <summary>
    /// The marker scale is 1 plus 2 times the pause portion, so it reaches 3 at the end of a pause.
    /// </summary>
    const float trackPointExpansion = 2;

	void Start() {
		SetActive (false, ToolsContainer, SelectedCheckpointPanel);

		EventDelegate.Add (SnakeTrackList.onChange, OnSnakeTrackSelectionChanged);
		EventDelegate.Add (SnakeCheckpointList.onChange, OnCheckpointSelectionChanged);

        lineRenderer = LineRendererBaseT<SnakeLineRenderer>.BuildLineRenderer("Snake",lineMaterial,null);
	    // A very large visible length shows the line in full until SetCurrentTime narrows it.
	    lineRenderer.SetVisibleLength(100000);
        
		trackPoint = (GameObject) Instantiate(TrackPointPrefab);
		trackPoint.GetComponent<Renderer>().material.color = Color.green;
	    trackPoint.SetActive(false);
		trackPoint.GetComponent<ScaleRelativeToCamera> ().objectScale = trackPointSize;
		trackPointPositionDelta = Vector3.up * lineMaterial.GetFloat ("_HeightAdjusterConst");
	}

	public void ToggleContainer() {
		containerEnabled = ! containerEnabled;
        ToolsContainer.SetActive(containerEnabled);
		SelectedCheckpointPanel.SetActive(false);
		// Closing clears the drawing, hides the marker and writes every track to disk.
		if (!containerEnabled) {
            lineRenderer.RemoveAllItems();
		    trackPoint.SetActive(false);
            SaveTracks();
        }
		else {
			LoadTracks();
			if (snakeTrack != null)
				snakeTrack = snakeTracks.FirstOrDefault (t => t.TrackName == snakeTrack.TrackName) ?? snakeTrack;
			SnakeTrackList.items = snakeTracks.Select (r => r.TrackName).ToList();
            if (trackObject != null)
            {
			    RefreshLine();
			    trackPoint.SetActive (true);
            }
		}
	}

	private string SnakeTrackFolder {
		get {
			var path = Path.Combine(AssetManager.Instance.GetSelectedAreaRootPath(),"SnakeTracks");
			// The folder is created on each access if it is missing.
			PathTools.CreateDirectoryRecursive(path);
			return path;
		}
	}

	private string TrackFilePath(string trackName) {
		return Path.Combine(SnakeTrackFolder, trackName + ".json");
	}

	void LoadTracks() {
		snakeTracks = new List<SnakeTrack> ();
		var tracks = Directory.GetFiles (SnakeTrackFolder, "*.json");
        // Only tracks known to the TrackManager get a snake track. A JSON file is used when its
        // path matches exactly; otherwise a default track is created, and files for other tracks
        // are ignored.
        var validTracks = Terrascope.Instance.TrackManager.GetAllTracks().Select(t => t.Track).ToList();
        foreach (var track in validTracks) {
            if (tracks.Contains(TrackFilePath(track.Name)))
            {
                snakeTracks.Add( SnakeTrack.FromJson(File.ReadAllText(TrackFilePath(track.Name))));
            }
            else
            {
                snakeTracks.Add(new SnakeTrack(track.Name));
            }
		}
	}

    public void SaveTracks()
    {
        if (snakeTracks == null)
            return;

        // Every loaded track is written, overwriting its file, even if it was never edited.
        foreach (var track in snakeTracks) {
            var path = TrackFilePath(track.TrackName);
            File.WriteAllText(path,track.ToJson());
        }
    }

	public void SetCurrentTime(float seconds) {
		// Does nothing while the container is closed or no track is selected.
		if (containerEnabled && snakeTrack != null) {
			float length;
			Vector3 point;
		    float portion;
			TrackLengthAndPointForTime (snakeTrack.TimeAfterPauses(seconds,out portion), out length, out point);
            lineRenderer.SetVisibleLength(length);
			trackPoint.transform.position = point + trackPointPositionDelta;
            trackPoint.GetComponent<ScaleRelativeToCamera>().objectScale = trackPointSize + trackPointExpansion*portion;
		}
	}

	/// <summary>
	/// Accumulates segment durations until the segment containing realTime is found. Whole segments
	/// add their full length, and that segment adds its fraction. Example: with 4 s and 6 s
	/// segments of length 8 and 12, a realTime of 7 gives length 8 + 0.5 × 12 = 14 and a point
	/// halfway along the second segment. A time past the end leaves the full length and the last
	/// point.
	/// </summary>
	private void TrackLengthAndPointForTime(float realTime, out float length, out Vector3 point) {
        var line = trackObject.Track.Points;
        double originTime = 0;
        float totalLength = 0.0f;
		point = line[line.Count-1].Point;
		for (int i = 1; i < line.Count; i++) {
			double trackPointDuration = timeDiff(line[i],line[i-1]);
			float trackPointLength = (line[i].Point - line[i-1].Point).magnitude;
			if (realTime >= (originTime + trackPointDuration)) {
				totalLength += trackPointLength;
				originTime += timeDiff(line[i],line[i-1]);
			}
			else {
				double timeIntoPoint = realTime - originTime;
				float portion = (float) (timeIntoPoint / trackPointDuration);
				totalLength += portion * trackPointLength;
				point = Vector3.Lerp(line[i-1].Point, line[i].Point, portion);
				break;
			}
		}
		length = totalLength;
	}

	double timeDiff(PointData pointA, PointData pointB) {
		// When either point has no timestamp, distance stands in for seconds.
		if (pointA.Time == DateTime.MinValue || pointB.Time == DateTime.MinValue)
			return (pointA.Point - pointB.Point).magnitude;
		return (pointA.Time - pointB.Time).TotalSeconds;
	}
	
	// SnakeTrackList

	void OnSnakeTrackSelectionChanged() {
        // Removes the previous track's line before switching.
        if (trackObject != null && lineRenderer.ItemExists(trackObject.Line.Uid))
        {
            lineRenderer.RemoveItem(trackObject.Line.Uid, true);
        }
		trackObject = Terrascope.Instance.TrackManager.GetTrackByName (SnakeTrackList.value);
		snakeTrack = snakeTracks.FirstOrDefault (t => t.TrackName == SnakeTrackList.value);
        trackPoint.SetActive(true);
        TimeScaleInput.value = snakeTrack.TimeScale.ToString("F");
		ColorInput.value = MathUtils.ColorToHex (snakeTrack.TrackColor);

		RefreshLine ();
		RefreshCheckpointList ();
	}

	void RefreshLine ()
	{
	    if (trackObject != null && lineRenderer.ItemExists(trackObject.Line.Uid))
	    {
	        lineRenderer.RemoveItem(trackObject.Line.Uid, true);
	    }

		// The line's Uid is the renderer key, and redrawing is how a color change reaches both
		// line and marker.
		lineRenderer.AddLine (trackObject.Line.Uid, trackObject.Line.Points, snakeTrack.TrackColor, lineThickness);
		trackPoint.GetComponent<Renderer>().material.color = snakeTrack.TrackColor;
	}

	// SnakeCheckpointList

	void RefreshCheckpointList() {
		// An empty track clears the list and hides the editing panel.
		if (snakeTrack.Checkpoints.Count == 0) {
			SnakeCheckpointList.items.Clear();
			SnakeCheckpointList.value = string.Empty;
			SelectedCheckpointPanel.SetActive(false);
			return;
		}
		var list = new List<string>();
		int cuttingPointIndex = 0;
		float playerTimeCut = 0;
		foreach (var checkpoint in snakeTrack.Checkpoints) {
			string item = "[" + cuttingPointIndex + "]";
			item += " t: " + checkpoint.timestamp + "s";
			item += " p: " + checkpoint.pauseDuration + "s";
			// The "at" value is the playback time when the checkpoint is reached: timestamp
			// divided by TimeScale plus all earlier pauses. With scale 2 and checkpoints (10,
			// pause 3) and (20, pause 2), they show 5 s and 13 s.
			item += " (at: " + (checkpoint.timestamp / snakeTrack.TimeScale + playerTimeCut) + "s)";
			list.Add(item);

			playerTimeCut += checkpoint.pauseDuration;
			cuttingPointIndex++;
		}
		SnakeCheckpointList.items = list;
	}

	void SelectCheckpoint(int index) {
		// Labels are refreshed explicitly after setting the value.
		SnakeCheckpointList.value = SnakeCheckpointList.items[index];
		UpdateCheckpointLabels();
	}

	void OnCheckpointSelectionChanged() {
		UpdateCheckpointLabels ();
	}

	void UpdateCheckpointLabels() {
		if (SelectedCheckpointIndex == -1)
			return;

		TimestampLabel.text = snakeTrack.Checkpoints [SelectedCheckpointIndex].timestamp.ToString ();
		DurationLabel.text = snakeTrack.Checkpoints [SelectedCheckpointIndex].pauseDuration.ToString ();
		SelectedCheckpointPanel.SetActive (true);
	}

	public void OnNewButtonClick() {
		float timestamp, duration;
		// Reads the editing labels, using 10 and 1 when they don't parse.
		GetCheckpointInput (out timestamp, out duration);
		var newIndex = snakeTrack.AddCheckpoint (timestamp, duration);
		RefreshCheckpointList ();
		SelectCheckpoint (newIndex);
	}

	public void OnUpdateButtonClick() {
		float timestamp, duration;
		GetCheckpointInput (out timestamp, out duration);
		// Acts on the currently selected checkpoint and then reselects it at its new sorted
		// position.
		var newIndex = snakeTrack.UpdateCheckpoint (SelectedCheckpointIndex, timestamp, duration);
		RefreshCheckpointList ();
		SelectCheckpoint (newIndex);
	}

	public void OnDeleteButtonClick() {
		var index = SelectedCheckpointIndex;
		snakeTrack.Delete (SelectedCheckpointIndex);
		RefreshCheckpointList ();
		if (snakeTrack.Checkpoints.Count > 0) {
			// Selects the entry before the deleted one, or the first entry when the first was
			// deleted.
			SelectCheckpoint (Mathf.Max (0, index - 1));
		}
	}

	public static void SetActive(bool isActive, params GameObject[] gameObjects) {
		foreach (var go in gameObjects)
			go.SetActive(isActive);
	}

	private void GetCheckpointInput(out float timestamp, out float duration) {
		if (! float.TryParse (TimestampLabel.text, out timestamp)) 
			timestamp = 10;
		if (! float.TryParse (DurationLabel.text, out duration)) 
			duration = 1;
	}

	public void OnColorInputChanged() {
		// Only six-character values are parsed as hex colors; a failure is logged and the color
		// kept.
		if (ColorInput.value.Length == 6) {
			try {
				Color color = MathUtils.HexToColor (ColorInput.value);
				if (snakeTrack != null) {
					snakeTrack.TrackColor = color;
					RefreshLine ();
				}
			}
			catch (System.Exception exc) {
				Debug.Log ("Can't parse color: " + ColorInput.value);
			}
		}
	}

    
	public void OnTimeScaleInputChanged() {
        if (snakeTrack == null)
            return;

        // An empty field resets the scale to 1, while an unparseable value keeps the old scale.
        if (TimeScaleInput.value.Length > 0)
        {
		    try {
                snakeTrack.TimeScale = Single.Parse(TimeScaleInput.value);
            }
		    catch (System.Exception exc) {
			    Debug.Log ("Can't parse timeScale: " + TimeScaleInput.value);
            }
        }
        else {
            snakeTrack.TimeScale = 1;
        }

        // The list is rebuilt because its "at" times depend on the scale, and the selection is
        // restored by index.
        if (SelectedCheckpointIndex != -1)
        {
            var index = SelectedCheckpointIndex;
            RefreshCheckpointList();
            SelectCheckpoint(index);
        }
        else {
            RefreshCheckpointList();
        }
	}
}
