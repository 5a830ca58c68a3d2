/*
 * Holds one recorded pose with a duration. Distance, and the Speed derived from it, are measured
 * to the next checkpoint in the owning Record's list. The timing and distance fields below are
 * filled in by Record.PreparePlay.
 */
using UnityEngine;

public class CheckpointTranform : ITransform
{
  public Vector3 Position { get; set; }
  public Quaternion Rotation { get; set; }
  public Vector3 LookAt { get { return (Rotation * Vector3.forward).normalized ; } }
}

/// <summary>
/// A position to go to and a duration
/// </summary>
public class Checkpoint : CheckpointTranform
{
  Record record;
  public Checkpoint(Record record, Vector3 position, Quaternion rotation, float duration)
  {
    this.record = record;
    Position = position;
    Rotation = rotation;
    Duration = duration;
  }

  public float Duration { get; set; }
  /// <summary>
  /// Speed is Distance / Duration, and setting it rewrites Duration: a distance of 10 at speed 2
  /// gives Duration 5. On the last checkpoint the getter returns null and the setter does nothing.
  /// </summary>
  public float? Speed { get { return Distance != null ? Distance / Duration : null; } set { if (Distance != null && value != null) Duration = Distance.Value / value.Value; } }
  public float? Distance
  {
    get
    {
      // Found with IndexOf on each read, so each read scans the list.
      int index = record.Checkpoints.IndexOf(this);
      if (index >= record.Checkpoints.Count - 1)
        return null;
      Checkpoint nextCheckpoint = record.Checkpoints[index + 1];
      return (nextCheckpoint.Position - Position).magnitude;
    }
  }
  // Extra data we can add at PrepPlay
  public float TotalDistance { get; set; }
  public int Index { get; set; }
  public float StartTime { get; set; }
  public float EndTime { get; set; }
  public float RotateAngle { get; set; }

  public override string ToString()
  {
    return record.Checkpoints.IndexOf(this).ToString();
  }
}
