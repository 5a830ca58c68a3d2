// Stand-in for NGUI: UIWidget, a rectangle of the UI with a size, pivot, depth and colour.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate void OnDimensionsChanged();

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public OnDimensionsChanged onChange;
	/// <summary>
	/// Neither this flag nor hideIfOffScreen is read anywhere in this stub; in NGUI the first keeps
	/// an attached BoxCollider matched to the widget's size and the second hides the widget when it
	/// is off-screen.
	/// </summary>
	public bool autoResizeBoxCollider = false;
	public bool hideIfOffScreen = false;

	/// <summary>Counts MarkAsChanged calls; the stand-in draws nothing.</summary>
	[System.NonSerialized] public int changeCount;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				MarkAsChanged();
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>
	/// In this stub, visibility depends only on the enabled flag, the active state and the final
	/// alpha; NGUI's widget also needs its panel to report it as visible.
	/// </summary>
	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				MarkAsChanged();
			}
		}
	}

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	/// <summary>Changing the pivot keeps the widget where it is on screen.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			transform.position += before - after;
			MarkAsChanged();
		}
	}

	/// <summary>Changing the raw pivot moves the widget around its position.</summary>
	public Pivot rawPivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			mPivot = value;
			MarkAsChanged();
		}
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

	/// <summary>
	/// Both setters here ignore the value; NGUI's base UIWidget throws NotImplementedException from
	/// the material and mainTexture setters.
	/// </summary>
	public virtual Texture mainTexture { get { return null; } set { } }
	public virtual Material material { get { return null; } set { } }

	/// <summary>x0, y0, x1, y1 of the drawn area in local space.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (w == mWidth && h == mHeight) return;
		mWidth = w;
		mHeight = h;
		MarkAsChanged();
		if (onChange != null) onChange();
	}

	public virtual void MarkAsChanged()
	{
		++changeCount;
	}

	/// <summary>Snaps the position to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		transform.localPosition = pos;
		Vector3 ls = transform.localScale;
		transform.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}

	/// <summary>Places and sizes the widget from its anchors, in its parent's space.</summary>
	protected override void OnAnchor()
	{
		Transform t = transform;
		Transform parentT = t.parent;
		Vector2 po = pivotOffset;
		Vector3 pos = t.localPosition;
		float lt = pos.x - po.x * mWidth;
		float bt = pos.y - po.y * mHeight;
		float rt = lt + mWidth;
		float tt = bt + mHeight;
		float l = 0f, b = 0f, r = 0f, tp = 0f;

		bool hasL = leftAnchor.target != null && leftAnchor.target != t && GetSides(leftAnchor.target, parentT, out l, out b, out r, out tp);
		if (hasL) lt = Mathf.Lerp(l, r, leftAnchor.relative) + leftAnchor.absolute;
		bool hasR = rightAnchor.target != null && rightAnchor.target != t && GetSides(rightAnchor.target, parentT, out l, out b, out r, out tp);
		if (hasR) rt = Mathf.Lerp(l, r, rightAnchor.relative) + rightAnchor.absolute;
		else if (hasL) rt = lt + mWidth;
		if (!hasL && hasR) lt = rt - mWidth;

		bool hasB = bottomAnchor.target != null && bottomAnchor.target != t && GetSides(bottomAnchor.target, parentT, out l, out b, out r, out tp);
		if (hasB) bt = Mathf.Lerp(b, tp, bottomAnchor.relative) + bottomAnchor.absolute;
		bool hasT = topAnchor.target != null && topAnchor.target != t && GetSides(topAnchor.target, parentT, out l, out b, out r, out tp);
		if (hasT) tt = Mathf.Lerp(b, tp, topAnchor.relative) + topAnchor.absolute;
		else if (hasB) tt = bt + mHeight;
		if (!hasB && hasT) bt = tt - mHeight;

		int w = Mathf.Max(Mathf.RoundToInt(rt - lt), minWidth);
		int h = Mathf.Max(Mathf.RoundToInt(tt - bt), minHeight);
		pos.x = lt + po.x * w;
		pos.y = bt + po.y * h;
		if (pos != t.localPosition) t.localPosition = pos;
		SetDimensions(w, h);
	}
}
