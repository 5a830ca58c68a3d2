/*
 * A point on a track's time axis paired with a pause length. Equality compares both values, while
 * ordering compares timestamps only, so sorting ignores the pause.
 */
using System;

public class SnakeCheckpoint : IEquatable<SnakeCheckpoint>, IComparable<SnakeCheckpoint> {
	public SnakeCheckpoint(float timestamp, float pauseDuration) {
		this.timestamp = timestamp;
		this.pauseDuration = pauseDuration;
	}

	public float timestamp;
	public float pauseDuration;

	public bool Equals(SnakeCheckpoint other) {
		if (other == null)
			return false;
		return timestamp.Equals(other.timestamp) && pauseDuration.Equals(other.pauseDuration);
	}

	public int CompareTo(SnakeCheckpoint other) {
		return timestamp.CompareTo(other.timestamp);
	}
}
