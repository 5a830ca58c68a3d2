// Stand-in for the Unity engine: Input (mouse, keys, touches, sensors, location), all set by the host or a test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum TouchType
	{
		Direct = 0,
		Indirect = 1,
		Stylus = 2
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		FaceUp = 5,
		FaceDown = 6
	}

	public enum LocationServiceStatus
	{
		Stopped = 0,
		Initializing = 1,
		Running = 2,
		Failed = 3
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float maximumPossiblePressure { get; set; }
		public TouchType type { get; set; }
		public float radius { get; set; }

		public Touch(int fingerId, Vector2 position, TouchPhase phase) : this()
		{
			this.fingerId = fingerId;
			this.position = position;
			rawPosition = position;
			this.phase = phase;
			tapCount = 1;
			pressure = 1f;
			maximumPossiblePressure = 1f;
		}
	}

	/// <summary>A location fix.</summary>
	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
		public float altitude { get; set; }
		public float horizontalAccuracy { get; set; }
		public float verticalAccuracy { get; set; }
		/// <summary>Seconds since 1970.</summary>
		public double timestamp { get; set; }

		public LocationInfo(float latitude, float longitude, float altitude, float horizontalAccuracy, float verticalAccuracy, double timestamp) : this()
		{
			this.latitude = latitude;
			this.longitude = longitude;
			this.altitude = altitude;
			this.horizontalAccuracy = horizontalAccuracy;
			this.verticalAccuracy = verticalAccuracy;
			this.timestamp = timestamp;
		}
	}

	/// <summary>The location service: a test or the host gives it fixes, directly or as a queue replayed one per interval.</summary>
	public class LocationService
	{
		readonly Queue<LocationInfo> m_Queue = new Queue<LocationInfo>();
		float m_NextReplay;

		public bool isEnabledByUser { get; set; } = true;
		public LocationServiceStatus status { get; set; } = LocationServiceStatus.Stopped;
		public LocationInfo lastData { get; set; }
		public float desiredAccuracy { get; private set; }
		public float updateDistance { get; private set; }
		/// <summary>If false, Start fails (status Failed).</summary>
		public bool available { get; set; } = true;
		/// <summary>Seconds between two replayed fixes (0: one per frame).</summary>
		public float ReplayInterval { get; set; } = 1f;
		/// <summary>Frames the service stays Initializing after Start.</summary>
		public int InitializingFrames { get; set; } = 1;
		int m_InitLeft;

		public void Start() { Start(10f, 10f); }
		public void Start(float desiredAccuracyInMeters) { Start(desiredAccuracyInMeters, 10f); }

		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
		{
			desiredAccuracy = desiredAccuracyInMeters;
			updateDistance = updateDistanceInMeters;
			if (!isEnabledByUser || !available) { status = LocationServiceStatus.Failed; return; }
			if (status == LocationServiceStatus.Running) return;
			m_InitLeft = InitializingFrames;
			status = m_InitLeft > 0 ? LocationServiceStatus.Initializing : LocationServiceStatus.Running;
		}

		public void Stop() { status = LocationServiceStatus.Stopped; }

		/// <summary>Sets the current fix (and, if the service was started, makes it running).</summary>
		public void SetFix(LocationInfo fix)
		{
			lastData = fix;
			if (status == LocationServiceStatus.Initializing) status = LocationServiceStatus.Running;
		}

		public void SetFix(float latitude, float longitude, float altitude, float accuracy)
		{
			SetFix(new LocationInfo(latitude, longitude, altitude, accuracy, accuracy, (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds));
		}

		/// <summary>Fixes replayed while the service runs, one every ReplayInterval seconds.</summary>
		public void QueueFixes(IEnumerable<LocationInfo> fixes)
		{
			foreach (LocationInfo f in fixes) m_Queue.Enqueue(f);
		}

		public int QueuedFixCount { get { return m_Queue.Count; } }

		public void ClearQueue() { m_Queue.Clear(); }

		/// <summary>Back to a fresh device's service: enabled, available, stopped, no fix, nothing queued.</summary>
		internal void Reset()
		{
			m_Queue.Clear();
			m_NextReplay = 0f;
			m_InitLeft = 0;
			isEnabledByUser = true;
			available = true;
			status = LocationServiceStatus.Stopped;
			lastData = default(LocationInfo);
			desiredAccuracy = 0f;
			updateDistance = 0f;
			ReplayInterval = 1f;
			InitializingFrames = 1;
		}

		internal void Frame()
		{
			if (status == LocationServiceStatus.Initializing)
			{
				if (--m_InitLeft <= 0) status = LocationServiceStatus.Running;
				return;
			}
			if (status != LocationServiceStatus.Running || m_Queue.Count == 0) return;
			if (Time.realtimeSinceStartup < m_NextReplay) return;
			lastData = m_Queue.Dequeue();
			m_NextReplay = Time.realtimeSinceStartup + ReplayInterval;
		}
	}

	public class Compass
	{
		public bool enabled { get; set; }
		public float magneticHeading { get; set; }
		public float trueHeading { get; set; }
		public float headingAccuracy { get; set; } = 5f;
		public Vector3 rawVector { get; set; }
		public double timestamp { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
		public Vector3 rotationRate { get; set; }
		public Vector3 rotationRateUnbiased { get; set; }
		public Vector3 gravity { get; set; } = new Vector3(0f, -1f, 0f);
		public Vector3 userAcceleration { get; set; }
		public float updateInterval { get; set; } = 0.1f;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_PrevKeys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_FrameKeys = new HashSet<KeyCode>();
		static readonly bool[] s_Mouse = new bool[7];
		static readonly bool[] s_PrevMouse = new bool[7];
		static readonly bool[] s_FrameMouse = new bool[7];
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Touch[] s_Touches = new Touch[0];

		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static bool mousePresent { get; set; } = true;
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static bool touchSupported { get; set; } = true;
		public static bool anyKey { get { return s_Keys.Count > 0 || Array.IndexOf(s_Mouse, true) >= 0; } }
		public static bool anyKeyDown { get { foreach (KeyCode k in s_Keys) if (!s_PrevKeys.Contains(k)) return true; return false; } }
		public static string inputString { get; set; } = "";
		public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
		public static readonly LocationService location = new LocationService();
		public static readonly Compass compass = new Compass();
		public static readonly Gyroscope gyro = new Gyroscope();
		public static bool compensateSensors { get; set; } = true;
		public static bool imeIsSelected { get { return false; } }
		public static string compositionString { get { return ""; } }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
			return s_Touches[index];
		}

		// ---- set by the host or a test ----

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		public static void SetMouseButton(int button, bool down) { s_Mouse[button] = down; if (down) s_FrameMouse[button] = true; }

		public static void SetKey(KeyCode key, bool down)
		{
			if (down) { s_Keys.Add(key); s_FrameKeys.Add(key); }
			else s_Keys.Remove(key);
		}

		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		/// <summary>The touches of the next frames (until set again).</summary>
		public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }

		// ---- queries ----

		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key) || s_FrameKeys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return (s_Keys.Contains(key) || s_FrameKeys.Contains(key)) && !s_PrevKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_Keys.Contains(key) && s_PrevKeys.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
		public static bool GetButton(string buttonName) { float v; return s_Axes.TryGetValue(buttonName, out v) && v != 0f; }
		public static bool GetButtonDown(string buttonName) { return GetButton(buttonName); }
		public static bool GetButtonUp(string buttonName) { return false; }

		static KeyCode KeyFromName(string name)
		{
			if (string.IsNullOrEmpty(name)) return KeyCode.None;
			switch (name.ToLowerInvariant())
			{
				case "space": return KeyCode.Space;
				case "return": case "enter": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "backspace": return KeyCode.Backspace;
				case "delete": return KeyCode.Delete;
				case "tab": return KeyCode.Tab;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			if (name.Length == 1 && char.IsLetter(name[0])) return (KeyCode)char.ToLowerInvariant(name[0]);
			if (name.Length == 1 && char.IsDigit(name[0])) return (KeyCode)name[0];
			KeyCode k;
			return Enum.TryParse(name, true, out k) ? k : KeyCode.None;
		}

		public static bool GetMouseButton(int button) { return s_Mouse[button] || s_FrameMouse[button]; }
		public static bool GetMouseButtonDown(int button) { return (s_Mouse[button] || s_FrameMouse[button]) && !s_PrevMouse[button]; }
		public static bool GetMouseButtonUp(int button) { return !s_Mouse[button] && s_PrevMouse[button]; }

		public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		public static void ResetInputAxes() { s_Axes.Clear(); }

		// ---- frame ----

		internal static void BeginFrame()
		{
			location.Frame();
		}

		internal static void EndFrame()
		{
			s_PrevKeys.Clear();
			foreach (KeyCode k in s_Keys) s_PrevKeys.Add(k);
			foreach (KeyCode k in s_FrameKeys) s_PrevKeys.Add(k);
			s_FrameKeys.Clear();
			for (int i = 0; i < s_Mouse.Length; i++)
			{
				s_PrevMouse[i] = s_Mouse[i] || s_FrameMouse[i];
				s_FrameMouse[i] = false;
			}
		}

		internal static void Reset()
		{
			s_Keys.Clear();
			s_PrevKeys.Clear();
			s_FrameKeys.Clear();
			for (int i = 0; i < s_Mouse.Length; i++) { s_Mouse[i] = false; s_PrevMouse[i] = false; s_FrameMouse[i] = false; }
			s_Axes.Clear();
			s_Touches = new Touch[0];
			mousePosition = Vector3.zero;
			location.Reset();
		}
	}
}
