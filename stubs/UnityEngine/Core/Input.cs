// Stand-in for the Unity engine: Input (mouse, keys, touches, sensors, location), all set by the host or a test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Ended = 3,
		Canceled = 4
	}

	public enum DeviceOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4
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
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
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

		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
		{
			desiredAccuracy = desiredAccuracyInMeters;
			updateDistance = updateDistanceInMeters;
			if (!isEnabledByUser || !available) { status = LocationServiceStatus.Failed; return; }
			if (status == LocationServiceStatus.Running) return;
			// The fix the device has stays one interval, as the replayed ones do.
			m_NextReplay = Time.realtimeSinceStartup + ReplayInterval;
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
			SetFix(new LocationInfo(latitude, longitude, altitude, accuracy, accuracy, Now()));
		}

		/// <summary>The clock's time in seconds since 1970, as a device stamps the fix it takes.</summary>
		static double Now() { return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

		/// <summary>Fixes replayed while the service runs, one every ReplayInterval seconds, each reported at the clock's time as it is handed out.</summary>
		public void QueueFixes(IEnumerable<LocationInfo> fixes)
		{
			foreach (LocationInfo f in fixes) m_Queue.Enqueue(f);
		}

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
			LocationInfo fix = m_Queue.Dequeue();
			fix.timestamp = Now();
			lastData = fix;
			m_NextReplay = Time.realtimeSinceStartup + ReplayInterval;
		}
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
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
		public static readonly LocationService location = new LocationService();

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

		// ---- queries ----

		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key) || s_FrameKeys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return (s_Keys.Contains(key) || s_FrameKeys.Contains(key)) && !s_PrevKeys.Contains(key); }

		public static bool GetMouseButton(int button) { return s_Mouse[button] || s_FrameMouse[button]; }
		public static bool GetMouseButtonDown(int button) { return (s_Mouse[button] || s_FrameMouse[button]) && !s_PrevMouse[button]; }
		public static bool GetMouseButtonUp(int button) { return !s_Mouse[button] && s_PrevMouse[button]; }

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
