// Stand-in for the Unity engine: Application (paths, platform, scenes, URLs, quitting) and its enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SystemLanguage
	{
		English,
		French
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		static LogCallback s_LegacyCallback;
		[ThreadStatic] static bool s_InLog;

		[Obsolete("use logMessageReceived")]
		public static void RegisterLogCallback(LogCallback handler) { s_LegacyCallback = handler; }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try
			{
				if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
				if (logMessageReceivedThreaded != null) logMessageReceivedThreaded(condition, stackTrace, type);
				if (s_LegacyCallback != null) s_LegacyCallback(condition, stackTrace, type);
			}
			finally
			{
				s_InLog = false;
			}
		}

		// ---- paths (set by the host or a test) ----
		static string s_Persistent;
		static string s_Data;
		static string s_Temp;
		static string s_Streaming;

		static string Default(string sub)
		{
			string p = Path.Combine(Path.GetTempPath(), "unity-standin", sub);
			Directory.CreateDirectory(p);
			return p;
		}

		/// <summary>
		/// Unity works these paths out from the platform and project and has no setters. Here a
		/// host can set them. If persistentDataPath, dataPath or temporaryCachePath is unset, it
		/// becomes a folder under the system temp path, created on first read.
		/// </summary>
		public static string persistentDataPath { get { return s_Persistent ?? (s_Persistent = Default("persistent")); } set { s_Persistent = value; } }
		public static string dataPath { get { return s_Data ?? (s_Data = Default("data")); } set { s_Data = value; } }
		public static string temporaryCachePath { get { return s_Temp ?? (s_Temp = Default("cache")); } set { s_Temp = value; } }
		public static string streamingAssetsPath { get { return s_Streaming ?? Path.Combine(dataPath, "StreamingAssets"); } set { s_Streaming = value; } }

		// ---- platform ----
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get; set; }
		public static bool isPlaying { get; set; } = true;
		public static bool isBatchMode { get; set; }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		// ---- URLs ----
		/// <summary>Every URL passed to OpenURL, in order.</summary>
		public static readonly List<string> OpenedURLs = new List<string>();

		/// <summary>
		/// Unity opens the URL in the device's browser or app. This stub only appends it to
		/// OpenedURLs.
		/// </summary>
		public static void OpenURL(string url) { OpenedURLs.Add(url); }

		public static void Quit() { Engine.Quit(); }

		// ---- scenes ----
		[Obsolete("use SceneManager.LoadScene")]
		public static void LoadLevel(string name) { Engine.RequestLoad(name, false, false); }
		[Obsolete("use SceneManager.LoadScene")]
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true, false); }
		[Obsolete("use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.RequestLoad(name, true, true); }

		public static string loadedLevelName { get { return Engine.LoadedSceneName; } }
		public static int loadedLevel { get { return Engine.LoadedSceneIndex; } }
	}
}
