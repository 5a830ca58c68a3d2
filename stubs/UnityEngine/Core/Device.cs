// Stand-in for the Unity engine: Screen, SystemInfo, Handheld, TouchScreenKeyboard (a phone whose values the host sets).
namespace UnityEngine
{
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// These are read-only device values in Unity. Here they are fixed defaults that a host can
		/// set.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 440f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } = "0123456789abcdef0123456789abcdef";
		public static string deviceModel { get; set; } = "Stand-in Phone";
		public static string operatingSystem { get; set; } = "Android OS 8.0.0 / API-26";
		public static int systemMemorySize { get; set; } = 4096;
		public static bool supportsLocationService { get; set; } = true;
	}

	public enum AndroidActivityIndicatorStyle
	{
		Small = 2
	}

	public static class Handheld
	{
		public static bool ActivityIndicatorShown { get; private set; }

		/// <summary>
		/// This stub ignores the style. Unity applies it to the spinner that StartActivityIndicator
		/// shows.
		/// </summary>
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { ActivityIndicatorShown = true; }
		public static void StopActivityIndicator() { ActivityIndicatorShown = false; }
	}

	/// <summary>The on-screen keyboard: a test sets text and done.</summary>
	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
	}
}
