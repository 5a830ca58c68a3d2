// Stand-in for NGUI: UIAnchor, keeps its object at a side of the screen (or of a container widget) plus offsets.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	/// <summary>Camera that draws the UI; the screen is measured through it.</summary>
	public Camera uiCamera = null;
	/// <summary>When set, its widget or panel is the area anchored to instead of the screen.</summary>
	public GameObject container = null;
	public Side side = Side.Center;
	public bool runOnlyOnce = true;
	/// <summary>Offset as a fraction of the area's size.</summary>
	public Vector2 relativeOffset = Vector2.zero;
	/// <summary>Offset in pixels.</summary>
	public Vector2 pixelOffset = Vector2.zero;

	[System.NonSerialized] bool mStarted = false;

	/// <summary>Fraction of the area across and up for the side.</summary>
	static Vector2 SideFraction(Side s)
	{
		switch (s)
		{
			case Side.BottomLeft: return new Vector2(0f, 0f);
			case Side.Left: return new Vector2(0f, 0.5f);
			case Side.TopLeft: return new Vector2(0f, 1f);
			case Side.Top: return new Vector2(0.5f, 1f);
			case Side.TopRight: return new Vector2(1f, 1f);
			case Side.Right: return new Vector2(1f, 0.5f);
			case Side.BottomRight: return new Vector2(1f, 0f);
			case Side.Bottom: return new Vector2(0.5f, 0f);
			default: return new Vector2(0.5f, 0.5f);
		}
	}

	protected virtual void Start()
	{
		mStarted = true;
		Update();
	}

	protected virtual void OnEnable()
	{
		if (mStarted) Update();
	}

	/// <summary>Moves the object to the anchored place.</summary>
	protected virtual void Update()
	{
		Vector2 f = SideFraction(side);
		UIRect rect = container != null ? container.GetComponent<UIRect>() : null;
		if (rect != null)
		{
			// Anchored to a widget or panel: work in the container's world corners.
			Vector3[] c = rect.worldCorners;
			Vector3 right = c[3] - c[0];
			Vector3 up = c[1] - c[0];
			Vector3 pos = c[0] + right * (f.x + relativeOffset.x) + up * (f.y + relativeOffset.y);
			if (uiCamera != null)
			{
				Vector3 sp = uiCamera.WorldToScreenPoint(pos);
				sp.x += pixelOffset.x;
				sp.y += pixelOffset.y;
				pos = uiCamera.ScreenToWorldPoint(sp);
			}
			else
			{
				float adjust = UIRoot.GetPixelSizeAdjustment(gameObject);
				Transform parentT = transform.parent;
				Vector3 local = parentT != null ? parentT.InverseTransformPoint(pos) : pos;
				local.x += pixelOffset.x * adjust;
				local.y += pixelOffset.y * adjust;
				pos = parentT != null ? parentT.TransformPoint(local) : local;
			}
			SetWorldXY(pos);
			return;
		}

		float sw = Screen.width;
		float sh = Screen.height;
		Vector3 screen = new Vector3(
			sw * (f.x + relativeOffset.x) + pixelOffset.x,
			sh * (f.y + relativeOffset.y) + pixelOffset.y,
			0f);
		if (uiCamera != null)
		{
			screen.z = uiCamera.WorldToScreenPoint(transform.position).z;
			SetWorldXY(uiCamera.ScreenToWorldPoint(screen));
		}
		else
		{
			// No camera: place in UI units around the screen centre, in the parent's space.
			float adjust = UIRoot.GetPixelSizeAdjustment(gameObject);
			Vector3 lp = transform.localPosition;
			lp.x = Mathf.Round((screen.x - sw * 0.5f) * adjust);
			lp.y = Mathf.Round((screen.y - sh * 0.5f) * adjust);
			transform.localPosition = lp;
		}
	}

	void SetWorldXY(Vector3 pos)
	{
		Transform parentT = transform.parent;
		Vector3 lp = parentT != null ? parentT.InverseTransformPoint(pos) : pos;
		lp.z = transform.localPosition.z;
		transform.localPosition = lp;
	}
}
