using UnityEngine;

public class PlatformSettings : MonoBehaviour
{
	public static PlatformSettings instance;

	public float mapLabelScalePhone = 1.2f;
	public float mapLabelScaleTablet = 1f;
	public float mapLabelScaleDesktop = 1f;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Scale of the map's labels for this kind of device (the tablet scale when there is no DisplayManager).
	/// </summary>
	public float MapLabelScale
	{
		get
		{
			if (DisplayManager.instance == null)
				return mapLabelScaleTablet;

			switch (DisplayManager.instance.Device)
			{
				case DisplayManager.DeviceType.Phone:
					return mapLabelScalePhone;
				case DisplayManager.DeviceType.Desktop:
					return mapLabelScaleDesktop;
				default:
					return mapLabelScaleTablet;
			}
		}
	}
}
