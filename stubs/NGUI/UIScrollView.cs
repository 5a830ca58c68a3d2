// Stand-in for NGUI: UIScrollView, moves its content under a clipped panel; positions come from the widgets' bounds.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging,
	}

	public delegate void OnDragNotification();

	public static List<UIScrollView> list = new List<UIScrollView>();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public bool smoothDragStart = true;
	public float scrollWheelFactor = 0.25f;
	public float momentumAmount = 35f;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	/// <summary>
	/// This stub never calls these three; NGUI calls them when a drag starts, when it ends and when
	/// the content stops moving.
	/// </summary>
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	[System.NonSerialized] protected bool mIgnoreCallbacks = false;
	[System.NonSerialized] protected bool mStarted = false;
	[System.NonSerialized] protected UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>
	/// Always false in this stub; in NGUI it is true while the user drags the content.
	/// </summary>
	public bool isDragging { get { return false; } }

	/// <summary>Bounds of the content in the scroll view's space.</summary>
	public virtual Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	public virtual bool shouldMoveHorizontally
	{
		get
		{
			UIPanel p = panel;
			return p != null && bounds.size.x > p.finalClipRegion.z;
		}
	}

	public virtual bool shouldMoveVertically
	{
		get
		{
			UIPanel p = panel;
			return p != null && bounds.size.y > p.finalClipRegion.w;
		}
	}

	/// <summary>
	/// Does nothing here because bounds is worked out again on each read; NGUI caches the bounds
	/// and this clears that cache.
	/// </summary>
	public void InvalidateBounds() { }

	/// <summary>
	/// Empty here; NGUI stops any spring that is moving the panel.
	/// </summary>
	public void DisableSpring() { }

	/// <summary>Scrolls so that the content's edges given by x and y (0 = left/top, 1 = right/bottom) meet the view's edges.</summary>
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		if (b.size.x <= 0f && b.size.y <= 0f) return;

		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		if (left > right) left = right = (left + right) * 0.5f;
		if (bottom > top) bottom = top = (bottom + top) * 0.5f;

		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);
		Vector3 delta = new Vector3(canMoveHorizontally ? clip.x - ox : 0f, canMoveVertically ? clip.y - oy : 0f, 0f);
		MoveRelative(delta);
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Moves the content by a local offset; the clip region moves the other way, so it stays on screen.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		if (relative.x == 0f && relative.y == 0f) return;
		// This stub leaves the scroll bars alone after the move, unlike NGUI, which ends the move
		// by updating them.
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		Transform t = transform;
		Vector3 a = t.InverseTransformPoint(absolute);
		Vector3 b = t.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>Scrolls by a drag in UI units, along the allowed axes.</summary>
	public void Drag(Vector2 delta)
	{
		// This stub applies no momentum and never holds the content within the panel, whatever
		// dragEffect and restrictWithinPanel say.
		Vector3 d = new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f);
		if (movement == Movement.Custom) d = new Vector3(delta.x * customMovement.x, delta.y * customMovement.y, 0f);
		MoveRelative(d);
		UpdateScrollbars(false);
	}

	/// <summary>Goes back to the content pivot's corner (the top-left by default).</summary>
	public virtual void ResetPosition()
	{
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, false);
		UpdateScrollbars(false);
	}

	/// <summary>Follows the scroll bars after the content changed.</summary>
	public void UpdatePosition()
	{
		if (mIgnoreCallbacks || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		mIgnoreCallbacks = true;
		try
		{
			Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
			float x = horizontalScrollBar != null ? horizontalScrollBar.value : pv.x;
			float y = verticalScrollBar != null ? verticalScrollBar.value : 1f - pv.y;
			SetDragAmount(x, y, false);
			UpdateScrollbars(true);
		}
		finally
		{
			mIgnoreCallbacks = false;
		}
	}

	/// <summary>Called when a scroll bar's value changes: scrolls to it.</summary>
	public void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		mIgnoreCallbacks = true;
		try
		{
			float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
			float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
			SetDragAmount(x, y, false);
		}
		finally
		{
			mIgnoreCallbacks = false;
		}
	}

	/// <summary>Sets the scroll bars to where the content is.</summary>
	public virtual void UpdateScrollbars(bool recalculateBounds)
	{
		UIPanel p = panel;
		if (p == null) return;
		// showScrollBars is never read here, so the bars are never faded in or out as NGUI does.
		bool wasIgnoring = mIgnoreCallbacks;
		mIgnoreCallbacks = true;
		try
		{
			Bounds b = bounds;
			Vector4 clip = p.finalClipRegion;
			if (horizontalScrollBar != null)
			{
				float range = b.size.x - clip.z;
				float done = (clip.x - clip.z * 0.5f) - b.min.x;
				horizontalScrollBar.value = range > 0f ? Mathf.Clamp01(done / range) : 0f;
			}
			if (verticalScrollBar != null)
			{
				float range = b.size.y - clip.w;
				float done = b.max.y - (clip.y + clip.w * 0.5f);
				verticalScrollBar.value = range > 0f ? Mathf.Clamp01(done / range) : 0f;
			}
		}
		finally
		{
			mIgnoreCallbacks = wasIgnoring;
		}
	}

	/// <summary>
	/// Empty here; in NGUI a press starts a drag and its release ends it.
	/// </summary>
	public void Press(bool pressed) { }

	public void Scroll(float delta)
	{
		if (!enabled) return;
		// This stub moves at once, with no momentum; NGUI adds up the scroll and applies it over
		// the following frames.
		Drag(new Vector2(0f, -delta * scrollWheelFactor * 100f));
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Start()
	{
		mStarted = true;
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		UpdateScrollbars(true);
	}
}
