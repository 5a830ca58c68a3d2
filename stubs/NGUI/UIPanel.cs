// Stand-in for NGUI: UIPanel, a group of widgets with an alpha, a depth and an optional clip region.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public static List<UIPanel> list = new List<UIPanel>();

	public delegate void OnClippingMoved(UIPanel panel);

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public OnClippingMoved onClipMove;
	public bool anchorOffset = false;
	public bool widgetsAreStatic = false;
	public bool cullWhileDragging = true;
	public Camera anchorCamera;

	/// <summary>Counts Refresh calls; the stand-in draws nothing.</summary>
	[System.NonSerialized] public int refreshCount;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth == value) return;
			mDepth = value;
			list.Sort((a, b) => a.mDepth.CompareTo(b.mDepth));
		}
	}

	public int sortingOrder { get { return mSortingOrder; } set { mSortingOrder = value; } }

	public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }

	public bool hasClipping { get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; } }

	public bool hasCumulativeClipping { get { return hasClipping; } }

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	/// <summary>Centre x, y and size z, w of the clip region, before the clip offset.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set
		{
			if (mClipRange == value) return;
			mClipRange = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

	/// <summary>The visible region (centre and size, in the panel's space): the clip region, or the whole screen.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping != UIDrawCall.Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			Vector2 size = GetViewSize();
			Vector3 centre = ScreenCentre();
			return new Vector4(centre.x, centre.y, size.x, size.y);
		}
	}

	/// <summary>Size of the clip region, or of the screen in UI units when the panel doesn't clip.</summary>
	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		UIRoot rt = root;
		float adj = rt != null ? rt.pixelSizeAdjustment : 1f;
		return new Vector2(Screen.width * adj, Screen.height * adj);
	}

	Vector3 ScreenCentre()
	{
		UIRoot rt = root;
		if (rt == null || rt.transform == transform) return Vector3.zero;
		Vector3 c = transform.InverseTransformPoint(rt.transform.position);
		c.z = 0f;
		return c;
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 r = finalClipRegion;
			float x0 = r.x - r.z * 0.5f;
			float y0 = r.y - r.w * 0.5f;
			float x1 = x0 + r.z;
			float y1 = y0 + r.w;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	/// <summary>True if the world point lies in the visible region.</summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mAlpha < 0.001f) return false;
		if (mClipping == UIDrawCall.Clipping.None || mClipping == UIDrawCall.Clipping.ConstrainButDontClip) return true;
		Vector3 p = transform.InverseTransformPoint(worldPos);
		Vector4 r = finalClipRegion;
		return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
	}

	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.enabled || !w.gameObject.activeInHierarchy) return false;
		Vector3[] c = w.worldCorners;
		return IsVisible((c[0] + c[2]) * 0.5f);
	}

	public void Refresh() { ++refreshCount; }

	/// <summary>Marks the panel's widgets (and those of child panels when asked) as changed.</summary>
	public void Invalidate(bool includeChildren)
	{
		++refreshCount;
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
		{
			if (!includeChildren && w.panel != this) continue;
			w.MarkAsChanged();
		}
	}
	public void RebuildAllDrawCalls() { ++refreshCount; }
	public void SetDirty() { ++refreshCount; }

	public static void Refresh(bool all)
	{
		foreach (UIPanel p in list.ToArray())
			if (p != null) p.Refresh();
	}

	protected override void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		base.OnEnable();
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}
}
