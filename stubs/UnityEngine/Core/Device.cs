// Stand-in for the Unity engine: Screen, SystemInfo, Handheld, TouchScreenKeyboard (a phone whose values the host sets).
using System;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 440f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static bool fullScreen { get; set; } = true;
		public static bool showCursor { get; set; } = true;
		public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } = "0123456789abcdef0123456789abcdef";
		public static string deviceModel { get; set; } = "Stand-in Phone";
		public static string deviceName { get; set; } = "stand-in";
		public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
		public static string operatingSystem { get; set; } = "Android OS 8.0.0 / API-26";
		public static int systemMemorySize { get; set; } = 4096;
		public static int graphicsMemorySize { get; set; } = 1024;
		public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
		public static string graphicsDeviceVendor { get; set; } = "Stand-in";
		public static string graphicsDeviceVersion { get; set; } = "OpenGL ES 3.0";
		public static int graphicsShaderLevel { get; set; } = 35;
		public static int maxTextureSize { get; set; } = 8192;
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static string processorType { get; set; } = "ARM64";
		public static int processorFrequency { get; set; } = 2000;
		public static bool supportsLocationService { get; set; } = true;
		public static bool supportsAccelerometer { get; set; } = true;
		public static bool supportsGyroscope { get; set; } = true;
		public static bool supportsVibration { get; set; } = true;
		public static bool supportsShadows { get; set; } = true;
		public static bool supportsImageEffects { get; set; } = true;
		public static bool supportsRenderTextures { get; set; } = true;
		public static bool supportsInstancing { get; set; } = true;
		public static int supportedRenderTargetCount { get; set; } = 4;
		public static bool supportsComputeShaders { get; set; }
		public static int batteryLevelPercent { get; set; } = 100;
		public static float batteryLevel { get; set; } = 1f;
	}

	public enum AndroidActivityIndicatorStyle
	{
		DontShow = -1,
		Large = 0,
		InversedLarge = 1,
		Small = 2,
		InversedSmall = 3
	}

	public enum iOSActivityIndicatorStyle
	{
		DontShow = -1,
		WhiteLarge = 0,
		White = 1,
		Gray = 2
	}

	public static class Handheld
	{
		public static int VibrateCount { get; private set; }
		public static bool ActivityIndicatorShown { get; private set; }
		public static bool use32BitDisplayBuffer { get; set; } = true;

		public static void Vibrate() { VibrateCount++; }
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void SetActivityIndicatorStyle(iOSActivityIndicatorStyle style) { }
		public static int GetActivityIndicatorStyle() { return 0; }
		public static void StartActivityIndicator() { ActivityIndicatorShown = true; }
		public static void StopActivityIndicator() { ActivityIndicatorShown = false; }
		public static bool PlayFullScreenMovie(string path) { return false; }
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7
	}

	/// <summary>The on-screen keyboard: a test sets text and done.</summary>
	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
		public static bool isSupported { get { return true; } }
		public static bool visible { get; private set; }
		public static Rect area { get { return new Rect(); } }

		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; set; }
		public bool wasCanceled { get; set; }

		TouchScreenKeyboard(string text) { this.text = text; active = true; }

		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return Open(text, keyboardType, true, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) { return Open(text, keyboardType, autocorrection, false, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) { return Open(text, keyboardType, autocorrection, multiline, false, false, ""); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) { return Open(text, keyboardType, autocorrection, multiline, secure, false, ""); }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			visible = true;
			Last = new TouchScreenKeyboard(text);
			return Last;
		}

		/// <summary>The keyboard opened last (for tests).</summary>
		public static TouchScreenKeyboard Last { get; private set; }
	}
}
