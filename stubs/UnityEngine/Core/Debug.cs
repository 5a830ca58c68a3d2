// Stand-in for the Unity engine: Debug (to Engine.Log, the console) and LogType.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; } = true;

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			if (Engine.Log != null) Engine.Log.WriteLine(prefix + text);
			Application.RaiseLog(text, type == LogType.Error || type == LogType.Exception ? Environment.StackTrace : "", type);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context is ignored here. Unity links the message to that object in the Console.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		/// <summary>
		/// Unity draws these lines in the Scene view. Here they do nothing.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}
}
