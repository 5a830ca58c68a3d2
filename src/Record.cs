/*
 * Keeps an ordered list of checkpoints and plays it back. PreparePlay must run after any edit and
 * before GetTransform: it stamps each checkpoint's times and cumulative distance and caches the
 * arrays used for curve fitting. GetTransform finds the segment for a play time and maps time onto
 * distance and onto a fractional index through monotone cubics. It returns the interpolated pose.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A recording of player position and duration
/// </summary>
public class Record
{
  public Record(string name)
  {
    Name = name;
    Checkpoints = new List<Checkpoint>();
  }

  public string Name { get; set; }
  public List<Checkpoint> Checkpoints { get; private set; }

  public Checkpoint NewCheckpoint(Vector3 position, Quaternion rotation, float duration, int? index = null)
  {
    var c = new Checkpoint(this, position, rotation, duration);
    // A null index, or one at or past the last slot, appends; otherwise the checkpoint goes right
    // after that index, so index 0 inserts at position 1.
    if (index == null || (index != null && index >= Checkpoints.Count - 1))
      Checkpoints.Add(c);
    else
      Checkpoints.Insert(index.Value + 1, c);
    return c;
  }

  const float kMinDistance = 0.1f;

  public void PreparePlay()
  {
    float time = 0;
    float totalDistance = 0;
    for (int i = 0; i < Checkpoints.Count; i++)
    {
      var cc = Checkpoints[i]; 
      cc.Index = i;
      cc.StartTime = time;
      time += cc.Duration;
      cc.EndTime = time;
      cc.TotalDistance = totalDistance;
      // TotalDistance is the path length before this checkpoint; the last checkpoint adds nothing
      // because its Distance is null.
      totalDistance += cc.Distance != null ? cc.Distance.Value : 0;
      if (i > 1)
        cc.RotateAngle = Quaternion.Angle(cc.Rotation, Checkpoints[i - 1].Rotation);
    }

    // Prepare stuff for curve fitting
    positions = Checkpoints.Select(c => c.Position).ToArray();
    lookAts = Checkpoints.Select(c => c.LookAt).ToArray();
    times = Checkpoints.Select(c => c.StartTime).ToArray();
    distances = Checkpoints.Select(c => c.TotalDistance).ToArray();
    // List positions as floats, so the time-to-index curve yields a fractional checkpoint index.
    indexes = Checkpoints.Select(c => (float)Checkpoints.IndexOf(c)).ToArray();
  }

  private Vector3[] positions;
  private Vector3[] lookAts;
  private float[] times;
  private float[] distances;
  private float[] indexes;
  
  public ITransform GetTransform(float playTime)
  {
    // The segment ends at the first checkpoint starting after playTime. The result is null before
    // the first start (index 0) and at or after the last start (index -1).
    int index = Checkpoints.FindIndex(c => c.StartTime > playTime);
    if (index <= 0)
      return null;
    Checkpoint cc = Checkpoints[index - 1];

    float segmentPart = (playTime - cc.StartTime) / cc.Duration;

    float t = Interpolate.MonotonicCubic(times, indexes, playTime).First();
    // Fractional index relative to the segment, so t of 2.4 with index 3 gives 0.4.
    float t2 = t - index + 1.0f;

    float distancePart = segmentPart;
    // Segments shorter than kMinDistance keep the plain time fraction instead of dividing by a
    // tiny distance.
    if (cc.Distance != null && cc.Distance >= kMinDistance)
    {
      var tDist = Interpolate.MonotonicCubic(times, distances, playTime).First();
      distancePart = (tDist - cc.TotalDistance) / cc.Distance.Value;
    }



    // Position advances by smoothed arc length, while the look direction blends by the smoothed
    // index.
    return new CheckpointTranform() {
      Position = Interpolate.Hermite(index, positions, distancePart),
      Rotation = Quaternion.LookRotation(Interpolate.Hermite(index, lookAts, t2), Vector3.up)
    };
  }
}
