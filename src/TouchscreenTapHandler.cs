using UnityEngine;

public class TouchscreenTapHandler : MonoBehaviour
{
	public static TouchscreenTapHandler instance;

	/// <summary>
	/// Longest time in seconds between the two taps of a double tap; a single tap is acted on only
	/// after it has passed.
	/// </summary>
	public float doubleTapTime = 0.3f;
	/// <summary>
	/// Longest press that is still a tap.
	/// </summary>
	public float tapMaxDuration = 0.25f;
	/// <summary>
	/// Farthest in pixels a finger may move during a tap, and the two taps of a double tap may be apart.
	/// </summary>
	public float tapMaxDistance = 30f;
	/// <summary>
	/// Share of the distance to the tapped point that a double tap flies.
	/// </summary>
	public float doubleTapZoom = 0.5f;
	public float doubleTapMoveTime = 0.5f;

	float pressTime;
	Vector3 pressPosition;
	float lastTapTime = float.MinValue;
	Vector3 lastTapPosition;

	void Awake ()
	{
		instance = this;
	}

	void OnDestroy ()
	{
		if (instance == this)
			instance = null;
	}

	void Update ()
	{
		if (Input.GetMouseButtonDown (0))
		{
			pressTime = Time.time;
			pressPosition = Input.mousePosition;
		}

		if (!Input.GetMouseButtonUp (0) || Input.touchCount > 1)
			return;

		Vector3 position = Input.mousePosition;
		bool isTap = Time.time - pressTime <= tapMaxDuration && (position - pressPosition).magnitude <= tapMaxDistance;
		if (!isTap)
			return;

		if (Time.time - lastTapTime <= doubleTapTime && (position - lastTapPosition).magnitude <= tapMaxDistance)
		{
			lastTapTime = float.MinValue;
			OnDoubleTap (position);
		}
		else
		{
			lastTapTime = Time.time;
			lastTapPosition = position;
		}
	}

	void OnDoubleTap (Vector3 screenPosition)
	{
		CameraController cameraController = CameraController.instance;
		Vector3 target;
		if (cameraController == null || ObjectDigitiser.IsEditing || !cameraController.GetTerrainTarget (screenPosition, out target))
			return;

		Vector3 position = Vector3.Lerp (cameraController.transform.position, target, doubleTapZoom);
		cameraController.LerpTo (position, target, doubleTapMoveTime, true);
	}
}
