// Stand-in for the Unity engine: Application (paths, platform, scenes, URLs, quitting) and its enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = Hugarian
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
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
		[Obsolete("use logMessageReceivedThreaded")]
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LegacyCallback = handler; }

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
		public static bool isFocused { get; set; } = true;
		public static bool isShowingSplashScreen { get { return false; } }
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string identifier { get; set; } = "com.example.app";
		public static string bundleIdentifier { get { return identifier; } set { identifier = value; } }
		public static string productName { get; set; } = "App";
		public static string companyName { get; set; } = "Company";
		public static string cloudProjectId { get; set; } = "";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return false; } }

		// ---- URLs ----
		/// <summary>Every URL passed to OpenURL, in order.</summary>
		public static readonly List<string> OpenedURLs = new List<string>();

		public static void OpenURL(string url) { OpenedURLs.Add(url); }

		public static readonly List<string> ExternalCalls = new List<string>();

		public static void ExternalCall(string functionName, params object[] args) { ExternalCalls.Add(functionName); }
		public static void ExternalEval(string script) { ExternalCalls.Add(script); }

		public static void Quit() { Engine.Quit(); }
		public static void Quit(int exitCode) { Engine.Quit(); }
		public static void CancelQuit() { Engine.QuitRequested = false; }

		// ---- scenes ----
		[Obsolete("use SceneManager.LoadScene")]
		public static void LoadLevel(string name) { Engine.RequestLoad(name, false, false); }
		[Obsolete("use SceneManager.LoadScene")]
		public static void LoadLevel(int index) { Engine.RequestLoad(index, false, false); }
		[Obsolete("use SceneManager.LoadScene")]
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true, false); }
		[Obsolete("use SceneManager.LoadScene")]
		public static void LoadLevelAdditive(int index) { Engine.RequestLoad(index, true, false); }
		[Obsolete("use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(name, false, true); }
		[Obsolete("use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoad(index, false, true); }
		[Obsolete("use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.RequestLoad(name, true, true); }
		[Obsolete("use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Engine.RequestLoad(index, true, true); }

		public static string loadedLevelName { get { return Engine.LoadedSceneName; } }
		public static int loadedLevel { get { return Engine.LoadedSceneIndex; } }
		public static int levelCount { get { return Engine.SceneNames.Length; } }
		public static bool isLoadingLevel { get { return false; } }

		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.SceneIndex(levelName) >= 0; }
		public static bool CanStreamedLevelBeLoaded(int levelIndex) { return levelIndex >= 0 && levelIndex < Engine.SceneNames.Length; }
	}
}
