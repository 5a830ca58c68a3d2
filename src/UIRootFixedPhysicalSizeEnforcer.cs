using UnityEngine;

public class UIRootFixedPhysicalSizeEnforcer : MonoBehaviour
{
	public static UIRootFixedPhysicalSizeEnforcer instance;

	/// <summary>
	/// Dpi the UI was laid out for; on it one layout unit is one pixel.
	/// </summary>
	public float referenceDpi = 160f;
	/// <summary>
	/// Never scale the UI below this.
	/// </summary>
	public float minScaleFactor = 1f;

	/// <summary>
	/// Screen pixels per layout unit, e.g. 2 on a 320 dpi screen.
	/// </summary>
	public float targetScaleFactor = 1f;

	void Awake()
	{
		instance = this;
		UpdateScaleFactor();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		UpdateScaleFactor();
	}

	void UpdateScaleFactor()
	{
		float dpi = Screen.dpi > 0f ? Screen.dpi : DisplayManager.kDefaultDpi;
		targetScaleFactor = Mathf.Max(minScaleFactor, dpi / referenceDpi);
	}
}
