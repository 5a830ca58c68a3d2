using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Sits on the Terrascope object. StartFlyThrough moves the camera rig along the line's spline at
/// a steady pace, eased at both ends; a tap on the map (Terrascope) stops it, and at the end the
/// camera settles on the standard view of the line.
/// </summary>
public class FlyThroughController : MonoBehaviour
{
	/// <summary>
	/// Model units per second along the line.
	/// </summary>
	public float speed = 60f;
	public float minDuration = 8f;
	public float maxDuration = 60f;
	/// <summary>
	/// Height of the camera above the line.
	/// </summary>
	public float heightAboveLine = 80f;
	/// <summary>
	/// Distance along the line from the camera to the point it looks at.
	/// </summary>
	public float lookAheadDistance = 200f;
	/// <summary>
	/// The camera keeps at least this much above the terrain.
	/// </summary>
	public float minHeightAboveTerrain = 30f;

	bool isInProgress;
	bool isRecording;
	Spline.Path path;
	Vector3[] points;
	float pathLength;
	Line flyLine;
	float startTime;
	float duration;
	string flyName;
	string flyTypeName;

	protected static FlyThroughController _instance;

	public static FlyThroughController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (FlyThroughController)GameObject.FindObjectOfType(typeof(FlyThroughController));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of FlyThroughController in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Whether the scene has one (asked every frame, so no warning when not).
	/// </summary>
	public static bool HasInstance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (FlyThroughController)GameObject.FindObjectOfType(typeof(FlyThroughController));
			}
			return _instance != null;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public bool GetIsInProgress()
	{
		return isInProgress;
	}

	/// <summary>
	/// True while a recorded fly-through runs. Recording the screen is the device's part; here the
	/// flight is the same.
	/// </summary>
	public bool IsRecording
	{
		get { return isInProgress && isRecording; }
	}

	/// <summary>
	/// Starts flying along the line; a fly-through already running is replaced. Lines of fewer than
	/// two points are not flown.
	/// </summary>
	public void StartFlyThrough(bool isRecording, Line line, string name, string typeName, ISelectableObject obj)
	{
		if (line == null || line.Points == null || line.Points.Length < 2)
		{
			Debug.LogWarning("FlyThroughController: no line to fly along for " + typeName + " " + name);
			return;
		}

		this.isRecording = isRecording;
		flyLine = line;
		flyName = name;
		flyTypeName = typeName;
		points = (Vector3[])line.Points.Clone();
		path = (Spline.Path)points;
		pathLength = 0f;
		for (int i = 1; i < points.Length; i++)
		{
			pathLength += Vector3.Distance(points[i - 1], points[i]);
		}
		duration = Mathf.Clamp(pathLength / Mathf.Max(speed, 0.01f), minDuration, maxDuration);
		startTime = Time.time;
		isInProgress = true;

		Debug.Log("StartFlyThrough(),name:" + name + ",type:" + typeName + ",isRecording:" + isRecording + ",duration:" + duration);

		if (AnalyticsController.Instance != null)
		{
			var eventPars = new mixpanel.Value();
			eventPars["Name"] = name ?? string.Empty;
			eventPars["Type"] = typeName ?? string.Empty;
			eventPars["IsRecording"] = isRecording;
			AnalyticsController.Instance.LogEvent("FlyThrough", eventPars);
		}

		UpdateCamera(0f);
	}

	/// <summary>
	/// Stops a running fly-through where the camera is; returns whether one was running.
	/// </summary>
	public bool StopFlyThrough()
	{
		if (!isInProgress)
		{
			return false;
		}
		Debug.Log("StopFlyThrough(),name:" + flyName);
		Finish();
		return true;
	}

	void Finish()
	{
		isInProgress = false;
		isRecording = false;
		path = null;
		points = null;
		flyLine = null;
	}

	void LateUpdate()
	{
		if (!isInProgress)
		{
			return;
		}

		float t = duration > 0f ? (Time.time - startTime) / duration : 1f;
		if (t >= 1f)
		{
			UpdateCamera(1f);
			Line line = flyLine;
			Debug.Log("FlyThrough finished,name:" + flyName + ",type:" + flyTypeName);
			Finish();
			if (CameraController.instance != null)
			{
				CameraController.instance.SnapToStandardView(line);
			}
			return;
		}
		UpdateCamera(t);
	}

	/// <summary>
	/// Puts the camera over the line at the fraction t of the flight (eased at both ends).
	/// </summary>
	void UpdateCamera(float t)
	{
		Transform rig = GetRig();
		if (rig == null || path == null)
		{
			return;
		}

		t = Mathf.Clamp01(t);
		float s = t * t * (3f - 2f * t);
		float length = Mathf.Max(pathLength, 0.01f);
		float ahead = lookAheadDistance / length;

		Vector3 onLine = Spline.InterpConstantSpeed(path, s, EasingType.CubicEaseInOut, false, false);
		Vector3 target;
		if (s + ahead <= 1f)
		{
			target = Spline.InterpConstantSpeed(path, s + ahead, EasingType.CubicEaseInOut, false, false);
		}
		else
		{
			// Past the end the line goes on in its last direction.
			Vector3 last = points[points.Length - 1];
			Vector3 beforeLast = Spline.InterpConstantSpeed(path, Mathf.Max(0f, 1f - ahead), EasingType.CubicEaseInOut, false, false);
			Vector3 direction = last - beforeLast;
			target = last + (direction.sqrMagnitude > 0.0001f ? direction.normalized * (s + ahead - 1f) * length : Vector3.zero);
		}

		Vector3 position = onLine + Vector3.up * heightAboveLine;
		if (TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady())
		{
			float ground = TerrainFacade.Instance.GetAltitude(position.x, position.z);
			position.y = Mathf.Max(position.y, ground + minHeightAboveTerrain);
		}

		Vector3 forward = target - position;
		Quaternion rotation = forward.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(forward) : rig.rotation;

		if (CameraController.instance != null)
		{
			CameraController.instance.SetupCamera(position, rotation.eulerAngles);
		}
		else
		{
			rig.position = position;
			rig.rotation = rotation;
		}
	}

	Transform GetRig()
	{
		if (CameraController.instance != null)
		{
			return CameraController.instance.transform;
		}
		return Camera.main != null ? Camera.main.transform : null;
	}
}
