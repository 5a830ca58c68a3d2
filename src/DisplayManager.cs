using UnityEngine;

public class DisplayManager : MonoBehaviour
{
	/// <summary>
	/// Kind of device, from the screen's physical size (Phone is 0).
	/// </summary>
	public enum DeviceType
	{
		Phone = 0,
		Tablet,
		Desktop
	}

	public static DisplayManager instance;

	/// <summary>
	/// Dpi used when the platform reports none (Screen.dpi is 0).
	/// </summary>
	public const float kDefaultDpi = 160f;

	public UIFont TextTiny;
	public UIFont TextMedium;

	/// <summary>
	/// Screens with a diagonal up to this many inches are phones.
	/// </summary>
	public float phoneMaxDiagonalInches = 7f;
	/// <summary>
	/// Dpi at which ScaleFactor is 1.
	/// </summary>
	public float referenceDpi = 160f;
	/// <summary>
	/// Screen height (inches) at which markers keep the scale they were made with.
	/// </summary>
	public float objectScaleReferenceHeightInches = 6f;

	DeviceType device;
	float dpi;
	float screenPixels;
	float screenPhysicalSize;
	int lastWidth;
	int lastHeight;

	void Awake()
	{
		instance = this;
		Refresh();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		// The screen turns with the device, so the sizes are measured again when it does.
		if (Screen.width != lastWidth || Screen.height != lastHeight)
			Refresh();
	}

	void Refresh()
	{
		lastWidth = Screen.width;
		lastHeight = Screen.height;

		dpi = Screen.dpi > 0f ? Screen.dpi : kDefaultDpi;
		screenPixels = Mathf.Sqrt((float)lastWidth * lastWidth + (float)lastHeight * lastHeight);
		screenPhysicalSize = screenPixels / dpi;

		if (Application.isEditor || !Application.isMobilePlatform)
			device = DeviceType.Desktop;
		else
			device = screenPhysicalSize <= phoneMaxDiagonalInches ? DeviceType.Phone : DeviceType.Tablet;
	}

	public DeviceType Device
	{
		get { return device; }
	}

	/// <summary>
	/// Screen dots per inch (kDefaultDpi when unknown).
	/// </summary>
	public float Dpi
	{
		get { return dpi; }
	}

	/// <summary>
	/// Screen diagonal in pixels.
	/// </summary>
	public float ScreenPixels
	{
		get { return screenPixels; }
	}

	/// <summary>
	/// Screen diagonal in inches; ScreenPixels / ScreenPhysicalSize is the dpi.
	/// </summary>
	public float ScreenPhysicalSize
	{
		get { return screenPhysicalSize; }
	}

	/// <summary>
	/// Pixels per layout unit, so that offsets keep their physical size: 2 on a 320 dpi screen.
	/// </summary>
	public float ScaleFactor
	{
		get { return Mathf.Max(1f, dpi / referenceDpi); }
	}

	/// <summary>
	/// Extra scale for markers sized to the camera distance: they cover a fixed share of the screen
	/// height, so on a small screen they are made larger to keep a usable physical size. 1 on desktop.
	/// </summary>
	public float GetDeviceObjectScalingFactor()
	{
		if (device == DeviceType.Desktop)
			return 1f;

		float heightInches = Mathf.Min(lastWidth, lastHeight) / dpi;
		if (heightInches <= 0f)
			return 1f;
		return Mathf.Clamp(objectScaleReferenceHeightInches / heightInches, 0.5f, 3f);
	}
}
