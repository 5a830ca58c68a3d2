// Stand-in for NGUI: UITable, lays its children out in rows and columns from their widget bounds.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public delegate void OnReposition();

	/// <summary>0 puts every child on one row.</summary>
	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public UIWidget.Pivot cellAlignment = UIWidget.Pivot.TopLeft;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;
	public Vector2 padding = Vector2.zero;
	public OnReposition onReposition;
	public System.Comparison<Transform> onCustomSort;

	[System.NonSerialized] protected bool mReposition = false;
	[System.NonSerialized] protected bool mStarted = false;

	/// <summary>Setting it lays the table out on the next frame.</summary>
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	/// <summary>The children to lay out, sorted.</summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	/// <summary>Places the children cell by cell: column widths and row heights are the largest bounds in them, plus the padding.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int count = children.Count;
		if (count > 0)
		{
			int cols = columns > 0 ? columns : count;
			int rows = (count + cols - 1) / cols;
			Bounds[] bounds = new Bounds[count];
			float[] colWidth = new float[cols];
			float[] rowHeight = new float[rows];
			for (int i = 0; i < count; ++i)
			{
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(children[i], !hideInactive);
				Vector3 scale = children[i].localScale;
				Vector3 lo = Vector3.Scale(b.min, scale);
				Vector3 hi = Vector3.Scale(b.max, scale);
				b = new Bounds((lo + hi) * 0.5f, new Vector3(Mathf.Abs(hi.x - lo.x), Mathf.Abs(hi.y - lo.y), Mathf.Abs(hi.z - lo.z)));
				bounds[i] = b;
				colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
				rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
			}

			float totalWidth = 0f;
			for (int c = 0; c < cols; ++c) totalWidth += colWidth[c] + padding.x * 2f;
			float totalHeight = 0f;
			for (int r = 0; r < rows; ++r) totalHeight += rowHeight[r] + padding.y * 2f;

			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			Vector2 ca = NGUIMath.GetPivotOffset(cellAlignment);
			float startX = -po.x * totalWidth;
			float startY = direction == Direction.Down ? (1f - po.y) * totalHeight : -po.y * totalHeight;

			float y = startY;
			for (int r = 0; r < rows; ++r)
			{
				float x = startX;
				for (int c = 0; c < cols; ++c)
				{
					int i = r * cols + c;
					if (i >= count) break;
					Bounds b = bounds[i];
					Transform t = children[i];
					Vector3 pos = t.localPosition;
					float cellLeft = x + padding.x;
					pos.x = cellLeft + (colWidth[c] - b.size.x) * ca.x - b.min.x;
					if (direction == Direction.Down)
					{
						float cellTop = y - padding.y;
						pos.y = cellTop - (rowHeight[r] - b.size.y) * (1f - ca.y) - b.max.y;
					}
					else
					{
						float cellBottom = y + padding.y;
						pos.y = cellBottom + (rowHeight[r] - b.size.y) * ca.y - b.min.y;
					}
					t.localPosition = pos;
					x += colWidth[c] + padding.x * 2f;
				}
				if (direction == Direction.Down) y -= rowHeight[r] + padding.y * 2f;
				else y += rowHeight[r] + padding.y * 2f;
			}
		}

		if (keepWithinPanel)
		{
			// This stub only refreshes the scroll bars; NGUI also pulls the table back inside its
			// panel's clipped area.
			UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
			if (sv != null) sv.UpdateScrollbars(true);
		}
		if (onReposition != null) onReposition();
	}

	protected virtual void Start()
	{
		mStarted = true;
		Reposition();
		enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
		enabled = false;
	}
}
