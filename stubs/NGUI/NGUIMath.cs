// Stand-in for NGUI: NGUIMath, pivot offsets and the bounds of widgets from their sizes and transforms.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Pivot as a fraction of the size: (0, 0) bottom-left to (1, 1) top-right.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	public static UIWidget.Pivot GetPivot(Vector2 offset)
	{
		int x = offset.x < 1f / 3f ? 0 : (offset.x > 2f / 3f ? 2 : 1);
		int y = offset.y < 1f / 3f ? 2 : (offset.y > 2f / 3f ? 0 : 1);
		return (UIWidget.Pivot)(y * 3 + x);
	}

	/// <summary>Bounds of every widget under the transform, in world space.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Bounds b = new Bounds(trans.position, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 c in w.worldCorners)
			{
				if (!any)
				{
					b = new Bounds(c, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(c);
			}
		}
		return b;
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false, true);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(trans, trans, considerInactive, true);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, false, true);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, considerInactive, true);
	}

	/// <summary>Bounds of the widgets of <paramref name="content"/> (and its children when asked) in the space of <paramref name="relativeTo"/>.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive, bool considerChildren)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		UIWidget[] widgets = considerChildren ? content.GetComponentsInChildren<UIWidget>(considerInactive) : content.GetComponents<UIWidget>();
		foreach (UIWidget w in widgets)
		{
			if (w == null) continue;
			if (!considerInactive && (!w.enabled || !w.gameObject.activeInHierarchy)) continue;
			foreach (Vector3 wc in w.worldCorners)
			{
				Vector3 c = relativeTo.InverseTransformPoint(wc);
				if (!any)
				{
					b = new Bounds(c, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(c);
			}
		}
		if (!any) return new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
		return b;
	}
}
