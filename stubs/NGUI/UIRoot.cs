// Stand-in for NGUI: UIRoot, the top of a UI hierarchy; it scales the UI to a virtual height.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;
	public bool adjustByDPI = false;
	public bool shrinkPortraitUI = false;

	public Scaling activeScaling
	{
		get
		{
			if (scalingStyle == Scaling.ConstrainedOnMobiles)
				return (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) ? Scaling.Constrained : Scaling.Flexible;
			return scalingStyle;
		}
	}

	/// <summary>Height of the screen in UI units.</summary>
	public int activeHeight
	{
		get
		{
			int sh = Mathf.Max(Screen.height, 1);
			int sw = Mathf.Max(Screen.width, 1);
			// This stub never reads adjustByDPI or shrinkPortraitUI; in NGUI they change the
			// flexible height on high-DPI and portrait screens.
			if (activeScaling == Scaling.Flexible)
			{
				if (sh < minimumHeight) return minimumHeight;
				if (sh > maximumHeight) return maximumHeight;
				return sh;
			}
			float aspect = (float)sw / sh;
			float manualAspect = (float)manualWidth / Mathf.Max(manualHeight, 1);
			if (fitWidth && fitHeight)
				return aspect < manualAspect ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
			if (fitWidth) return Mathf.RoundToInt(manualWidth / aspect);
			return manualHeight;
		}
	}

	/// <summary>UI units per screen pixel.</summary>
	public float pixelSizeAdjustment
	{
		get { return GetPixelSizeAdjustment(Screen.height); }
	}

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		return (float)activeHeight / height;
	}

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot r = NGUITools.FindInParents<UIRoot>(go);
		return r != null ? r.pixelSizeAdjustment : 1f;
	}

	/// <summary>Scales the root so that its height in world units is 2 (the UI camera's view).</summary>
	public void UpdateScale()
	{
		float size = 2f / Mathf.Max(activeHeight, 1);
		Vector3 ls = transform.localScale;
		if (Mathf.Abs(ls.x - size) > float.Epsilon || Mathf.Abs(ls.y - size) > float.Epsilon || Mathf.Abs(ls.z - size) > float.Epsilon)
			transform.localScale = new Vector3(size, size, size);
	}

	protected virtual void OnEnable() { list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }
	protected virtual void Start() { UpdateScale(); }
	protected virtual void Update() { UpdateScale(); }
}
