using UnityEngine;

public class TouchGestureListener : MonoBehaviour
{
	public static TouchGestureListener instance;

	/// <summary>
	/// One finger (or the left mouse button) is dragging the map.
	/// </summary>
	public bool isMoving;
	/// <summary>
	/// Two fingers move up or down together (tilt).
	/// </summary>
	public bool isMoving2Fingers;
	public bool isPinching;
	public bool isRotating;

	/// <summary>
	/// Pixels a finger must travel before a press counts as a drag.
	/// </summary>
	public float dragThreshold = 10f;
	/// <summary>
	/// Degrees of pitch per pixel of a two-finger drag or a right-button drag.
	/// </summary>
	public float tiltSpeed = 0.2f;
	/// <summary>
	/// Degrees of yaw per pixel of a right-button drag.
	/// </summary>
	public float mouseTurnSpeed = 0.3f;
	/// <summary>
	/// Closest the camera may come to the point it zooms to.
	/// </summary>
	public float minZoomDistance = 50f;

	Vector3 pressPosition;
	Vector3 lastMousePosition;
	bool pressed;

	void Awake ()
	{
		instance = this;
	}

	void OnDestroy ()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Starts afresh when the map is shown: no gesture is running.
	/// </summary>
	public void OnEnterMap ()
	{
		isMoving = isMoving2Fingers = isPinching = isRotating = false;
		pressed = false;
	}

	void Update ()
	{
		CameraController cameraController = CameraController.instance;
		if (cameraController == null)
			return;

		if (Input.touchCount >= 2)
		{
			pressed = false;
			isMoving = false;
			TwoFingerGesture (cameraController, Input.GetTouch (0), Input.GetTouch (1));
			return;
		}
		isMoving2Fingers = isPinching = isRotating = false;

		// While the digitiser edits, the left button is its own (it adds and drags points): only the
		// right button moves the camera.
		bool leftPans = !ObjectDigitiser.IsEditing;
		if ((leftPans && Input.GetMouseButtonDown (0)) || Input.GetMouseButtonDown (1))
		{
			pressed = true;
			pressPosition = lastMousePosition = Input.mousePosition;
			return;
		}
		if (!pressed || !((leftPans && Input.GetMouseButton (0)) || Input.GetMouseButton (1)))
		{
			pressed = false;
			isMoving = false;
			return;
		}

		Vector3 mousePosition = Input.mousePosition;
		if (!isMoving && (mousePosition - pressPosition).magnitude < dragThreshold)
			return;
		isMoving = true;

		if (Input.GetMouseButton (1))
		{
			// The right button turns and tilts around the point at the centre of the screen.
			Vector3 pivot;
			if (cameraController.GetTerrainTarget (new Vector3 (Screen.width / 2f, Screen.height / 2f, 0f), out pivot))
			{
				Vector3 delta = mousePosition - lastMousePosition;
				cameraController.Orbit (pivot, delta.x * mouseTurnSpeed, -delta.y * tiltSpeed);
			}
		}
		else
		{
			Pan (cameraController, lastMousePosition, mousePosition);
		}
		lastMousePosition = mousePosition;
	}

	// The terrain point under the previous position follows the finger to the new one
	static void Pan (CameraController cameraController, Vector3 from, Vector3 to)
	{
		Vector3 hitFrom, hitTo;
		if (cameraController.GetTerrainTarget (from, out hitFrom) && cameraController.GetTerrainTarget (to, out hitTo))
		{
			Vector3 offset = hitFrom - hitTo;
			offset.y = 0f;
			cameraController.Move (offset);
		}
	}

	void TwoFingerGesture (CameraController cameraController, Touch touchZero, Touch touchOne)
	{
		Vector2 previousZero = touchZero.position - touchZero.deltaPosition;
		Vector2 previousOne = touchOne.position - touchOne.deltaPosition;

		Vector2 middle = (touchZero.position + touchOne.position) / 2f;
		Vector2 previousMiddle = (previousZero + previousOne) / 2f;

		float distance = (touchZero.position - touchOne.position).magnitude;
		float previousDistance = (previousZero - previousOne).magnitude;

		Vector2 across = touchOne.position - touchZero.position;
		Vector2 previousAcross = previousOne - previousZero;
		float twist = (float)(System.Math.Atan2 (across.y, across.x) - System.Math.Atan2 (previousAcross.y, previousAcross.x)) * Mathf.Rad2Deg;
		// Wrapped to -180..180, so a turn across the -x axis is not a full circle.
		if (twist > 180f)
			twist -= 360f;
		else if (twist < -180f)
			twist += 360f;

		// Both fingers moving the same way vertically tilt; otherwise the fingers pinch or twist.
		bool sameDirection = touchZero.deltaPosition.y * touchOne.deltaPosition.y > 0f;
		isMoving2Fingers = sameDirection && Mathf.Abs (middle.y - previousMiddle.y) > 0.5f;
		isPinching = !isMoving2Fingers && previousDistance > 0f && Mathf.Abs (distance - previousDistance) > 0.5f;
		isRotating = !isMoving2Fingers && Mathf.Abs (twist) > 0.2f;

		Vector3 pivot;
		if (!cameraController.GetTerrainTarget (new Vector3 (middle.x, middle.y, 0f), out pivot))
			return;

		if (isMoving2Fingers)
		{
			cameraController.Orbit (pivot, 0f, -(middle.y - previousMiddle.y) * tiltSpeed);
			return;
		}
		if (isRotating)
		{
			// Turning the fingers clockwise turns the map with them.
			cameraController.Orbit (pivot, -twist, 0f);
		}
		if (isPinching && distance > 0f)
		{
			// Spreading the fingers by a factor brings the camera that factor closer to the point between them.
			Vector3 toCamera = cameraController.transform.position - pivot;
			float newDistance = Mathf.Max (minZoomDistance, toCamera.magnitude * previousDistance / distance);
			cameraController.Move (toCamera.normalized * newDistance - toCamera);
		}
	}
}
