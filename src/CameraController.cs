using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Sits on the camera rig; the camera is a child of the rig, so moving the rig moves the view.
/// </summary>
public class CameraController : MonoBehaviour
{
	public static CameraController instance;

	/// <summary>
	/// Pitch (degrees below the horizon) of a standard view.
	/// </summary>
	public float standardViewPitch = 35f;
	/// <summary>
	/// Distance of the standard view of a point.
	/// </summary>
	public float standardViewDistance = 1500f;
	/// <summary>
	/// Closest distance of the standard view of a line.
	/// </summary>
	public float minLineViewDistance = 500f;
	/// <summary>
	/// Seconds a snap to a standard view takes.
	/// </summary>
	public float snapTime = 1.5f;
	/// <summary>
	/// Height kept above the terrain by moves asked to stay above it.
	/// </summary>
	public float minHeightAboveTerrain = 20f;

	// The running move, if any
	bool lerping;
	float lerpStartTime;
	float lerpDuration;
	Vector3 lerpFromPosition;
	Quaternion lerpFromRotation;
	Vector3 lerpToPosition;
	Quaternion lerpToRotation;

	bool movedThisFrame;
	Vector3 lastPosition;
	Quaternion lastRotation;

	void Awake ()
	{
		instance = this;
		lastPosition = transform.position;
		lastRotation = transform.rotation;
	}

	void OnDestroy ()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// True while a move runs or the rig moved since the last frame (gestures included).
	/// </summary>
	public bool IsMoving
	{
		get { return lerping || movedThisFrame; }
	}

	/// <summary>
	/// Places the rig at position with the given Euler angles, ending any move.
	/// </summary>
	public void SetupCamera (Vector3 position, Vector3 eulerAngles)
	{
		lerping = false;
		transform.position = position;
		transform.rotation = Quaternion.Euler (eulerAngles);
	}

	/// <summary>
	/// Moves the rig to position, looking at target, over time seconds (eased in and out). With
	/// keepAboveTerrain the end position is lifted to at least minHeightAboveTerrain over the ground.
	/// </summary>
	public void LerpTo (Vector3 position, Vector3 target, float time, bool keepAboveTerrain = false)
	{
		if (keepAboveTerrain && TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady ())
		{
			float ground = TerrainFacade.Instance.GetAltitude (position.x, position.z);
			position.y = Mathf.Max (position.y, ground + minHeightAboveTerrain);
		}

		Vector3 forward = target - position;
		Quaternion rotation = forward.sqrMagnitude > 0.0001f ? Quaternion.LookRotation (forward) : transform.rotation;

		if (time <= 0f)
		{
			lerping = false;
			transform.position = position;
			transform.rotation = rotation;
			return;
		}

		lerping = true;
		lerpStartTime = Time.time;
		lerpDuration = time;
		lerpFromPosition = transform.position;
		lerpFromRotation = transform.rotation;
		lerpToPosition = position;
		lerpToRotation = rotation;
	}

	/// <summary>
	/// Moves to the standard view of a point: standardViewDistance away at standardViewPitch,
	/// keeping the present heading.
	/// </summary>
	public void SnapToStandardView (Vector3 position)
	{
		SnapToStandardView (position, standardViewDistance);
	}

	/// <summary>
	/// Moves to the standard view of a line: its middle seen from far enough for all its points
	/// to fit in the view.
	/// </summary>
	public void SnapToStandardView (Line line)
	{
		if (line == null || line.Points == null || line.Points.Length == 0)
			return;

		Bounds bounds = new Bounds (line.Points[0], Vector3.zero);
		foreach (Vector3 p in line.Points)
			bounds.Encapsulate (p);

		float fov = GetCamera () != null ? GetCamera ().fieldOfView : 60f;
		float radius = bounds.extents.magnitude;
		float distance = Mathf.Max (minLineViewDistance, radius / Mathf.Tan (fov * 0.5f * Mathf.Deg2Rad));
		SnapToStandardView (bounds.center, distance);
	}

	void SnapToStandardView (Vector3 target, float distance)
	{
		Vector3 heading = transform.forward;
		heading.y = 0f;
		if (heading.sqrMagnitude < 0.0001f)
			heading = Vector3.forward;

		Quaternion view = Quaternion.LookRotation (heading.normalized) * Quaternion.Euler (standardViewPitch, 0f, 0f);
		Vector3 position = target - view * Vector3.forward * distance;
		LerpTo (position, target, snapTime, true);
	}

	/// <summary>
	/// The terrain point under a screen position (pixels), if the terrain is loaded and hit.
	/// </summary>
	public bool GetTerrainTarget (Vector3 screenPosition, out Vector3 hitPoint)
	{
		hitPoint = Vector3.zero;
		Camera cam = GetCamera ();
		if (cam == null || TerrainFacade.Instance == null || !TerrainFacade.Instance.IsHeightmapReady ())
			return false;

		return TerrainFacade.Instance.Raycast (cam.ScreenPointToRay (screenPosition), out hitPoint);
	}

	/// <summary>
	/// Shifts the rig (gestures); ends a running move.
	/// </summary>
	public void Move (Vector3 offset)
	{
		lerping = false;
		transform.position += offset;
	}

	/// <summary>
	/// Turns the rig around a pivot: yaw around the vertical, then pitch around the rig's right
	/// axis (gestures); ends a running move.
	/// </summary>
	public void Orbit (Vector3 pivot, float yawDegrees, float pitchDegrees)
	{
		lerping = false;
		transform.RotateAround (pivot, Vector3.up, yawDegrees);
		// The pitch is held between 5 and 89 degrees below the horizon, so the view never turns over.
		float pitch = transform.eulerAngles.x;
		if (pitch > 180f)
			pitch -= 360f;
		float newPitch = Mathf.Clamp (pitch + pitchDegrees, 5f, 89f);
		transform.RotateAround (pivot, transform.right, newPitch - pitch);
	}

	Camera GetCamera ()
	{
		Camera cam = GetComponentInChildren<Camera> ();
		return cam != null ? cam : Camera.main;
	}

	void Update ()
	{
		if (!lerping)
			return;

		float t = Mathf.Clamp01 ((Time.time - lerpStartTime) / lerpDuration);
		float eased = t * t * (3f - 2f * t);
		transform.position = Vector3.Lerp (lerpFromPosition, lerpToPosition, eased);
		transform.rotation = Quaternion.Slerp (lerpFromRotation, lerpToRotation, eased);
		if (t >= 1f)
			lerping = false;
	}

	void LateUpdate ()
	{
		movedThisFrame = transform.position != lastPosition || transform.rotation != lastRotation;
		lastPosition = transform.position;
		lastRotation = transform.rotation;
	}
}
