/*
 * A named track with a color, a time scale and a checkpoint list that is re-sorted by timestamp
 * after every add, update or delete. It round-trips to JSON and maps playback time onto track time
 * by taking out the checkpoint pauses.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class SnakeTrack {
	public SnakeTrack(string name) {
		TrackName = name;
		Checkpoints = new List<SnakeCheckpoint>();
		TrackColor = Color.green;
		TimeScale = 1;
	}

	public string TrackName { get; private set; }
	public List<SnakeCheckpoint> Checkpoints { get; private set; }
	public Color TrackColor;
    public float TimeScale;

	public static SnakeTrack FromJson(string sJson) {
		JsonData jData = JsonMapper.ToObject(sJson);
		SnakeTrack track = new SnakeTrack(jData.String("name"));
		track.TrackColor = MathUtils.HexToColor(jData.String("color"));
        // Files without a timeScale key load with a scale of 1.
        if (jData.Keys.Contains("timeScale"))
            track.TimeScale = jData.Float("timeScale").Value;
        else
            track.TimeScale = 1;

		JsonData categories = jData["checkpoints"];

		for (int i = 0; i < categories.Count; i++) {
			JsonData j = categories[i];

			var time = j.Float("timestamp").Value;
			var duration = j.Float("duration").Value;

			var checkpoint = new SnakeCheckpoint(time, duration);
			track.Checkpoints.Add(checkpoint);
		}
		return track;
	}

	public string ToJson() {
        JsonData json = new JsonData();
        JsonData checkpoints = new JsonData();
        // Marked as an array up front, so a track with no checkpoints still writes an array value.
        checkpoints.SetJsonType(JsonType.Array);

        json["name"] = TrackName;
        json["color"] = MathUtils.ColorToHex(TrackColor);
        json["timeScale"] = TimeScale;
        json["checkpoints"] = checkpoints;

        foreach (var checkpoint in Checkpoints) {
            JsonData jCheckpoint = new JsonData();
            checkpoints.Add(jCheckpoint);

            jCheckpoint["timestamp"] = checkpoint.timestamp;
            jCheckpoint["duration"] = checkpoint.pauseDuration;
        }
        
        return json.ToJson();
	}

	public int AddCheckpoint(float timestamp, float duration) {
		var checkpoint = new SnakeCheckpoint(timestamp, duration);
		Checkpoints.Add(checkpoint);
		Order();
		// Returns where the new checkpoint landed after sorting, so callers can select it.
		return Checkpoints.IndexOf(checkpoint);
	}

	public int UpdateCheckpoint(int index, float timestamp, float duration) {
		// The checkpoint is changed in place and then re-sorted; the returned index may therefore
		// differ from the one passed in.
		var checkpoint = Checkpoints[index];
		checkpoint.timestamp = timestamp;
		checkpoint.pauseDuration = duration;
		Order();
		return Checkpoints.IndexOf(checkpoint);
	}

	public void Delete(int index) {
		Checkpoints.RemoveAt(index);
		Order();
	}

	private void Order() {
		Checkpoints.Sort();
	}

    /// <summary>
    /// Walks the checkpoints in ascending timestamp order, subtracting each pause already passed;
    /// portion is the fraction of the current pause elapsed, or 0 outside a pause. Example at scale
    /// 1 with checkpoints (10 s, pause 3) and (20 s, pause 2): input 12 gives portion 2/3 and
    /// returns 10, while input 15 returns 12. Pauses are scaled along with the input, and a zero
    /// pause never reaches the division.
    /// </summary>
    public float TimeAfterPauses(float inputTime, out float portion)
    {
        inputTime *= TimeScale;
        portion = 0;
        foreach (var checkpoint in Checkpoints) {
            var pauseDuration = checkpoint.pauseDuration * TimeScale;
            if(inputTime>checkpoint.timestamp) {
                if (inputTime - pauseDuration < checkpoint.timestamp)
                {
                    portion = (inputTime - checkpoint.timestamp)/pauseDuration;
                }
                inputTime = Mathf.Max(checkpoint.timestamp, inputTime - pauseDuration);
            }
            else {
                return inputTime;
            }
        }
        return inputTime;
    }
}
