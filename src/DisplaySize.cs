using UnityEngine;

public class DisplaySize : MonoBehaviour
{
	public static DisplaySize instance;

	/// <summary>
	/// Layout units per screen pixel: a widget's width divided by it is its width in pixels.
	/// </summary>
	public float ratio = 1f;

	void Awake()
	{
		instance = this;
		UpdateRatio();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		UpdateRatio();
	}

	void UpdateRatio()
	{
		// The UI root keeps widgets at a fixed physical size by drawing one layout unit over
		// targetScaleFactor pixels.
		if (UIRootFixedPhysicalSizeEnforcer.instance != null && UIRootFixedPhysicalSizeEnforcer.instance.targetScaleFactor > 0f)
			ratio = 1f / UIRootFixedPhysicalSizeEnforcer.instance.targetScaleFactor;
	}
}
