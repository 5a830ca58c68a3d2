/*
 * Draws a road's path segments as coloured lines and keeps track of which segments are selected.
 * Each segment's colour, border, fade and width come from the path-colour config entry for its
 * path type. The colour is swapped for red when the object is highlighted and the segment is
 * selected, and selected lines go to a separate renderer. SetSelectedLines replaces the selection,
 * raises the single-segment and multi-segment events, and then redraws every line that gained or
 * lost selection. While the digitiser is editing, every segment counts as visible and is smoothed
 * before drawing.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using AssemblyCSharp;

public class RoadManagedObject : MultiPolygonManagedObjectBase<RoadContent, RoadLineRenderer>
{
	/// <summary>
	/// The configured line width is multiplied by this scale, and RouteManagedObject uses it for
	/// route lines as well.
	/// </summary>
	public const float kLineWidthScale = 5.809091e-4f;

	private static readonly Color kSelectedLineColor = Color.red;
	/// <summary>
	/// This is static, so it is read once and shared by every road object.
	/// </summary>
	private static PathColorsConfig pathColors = CurrentApplicationInfo.GetPathColors();

	/// <summary>
	/// Show removes a line from both renderers before adding it to one of them, so each line is
	/// held by at most one renderer.
	/// </summary>
	private RoadLineRenderer selectedLineRenderer;
	/// <summary>
	/// SetSelectedLines keeps this list free of duplicates.
	/// </summary>
	private List<Guid> selectedLines = new List<Guid>();

	public RoadManagedObject(RoadLineRenderer lineRenderer, RoadLineRenderer selectedLineRenderer, RoadContent road)
		: base(lineRenderer, road)
	{
		this.selectedLineRenderer = selectedLineRenderer;
	}

	/// <summary>
	/// i.e. Selected on touch screen
	/// </summary>
	public event Action<PathSegment, PathSegment> SelectedSegmentChanging;

	/// <summary>
	/// i.e. Selected on bing map screen
	/// </summary>
	public event Action<IEnumerable<PathSegment>> SelectedSegmentsChanging;

	public PathSegment SelectedSegment
	{
		get;
		private set;
	}

	public override bool IsPolygon
	{
		get { return false; }
	}

	protected override bool IsLineVisible(Line line)
	{
		// While digitising, we are concerned about all lines being editable, not about what is visible being true
		if (ObjectDigitiser.IsEditing)
		{
			return true;
		}

		// Outside editing, a line's visibility follows the road manager's visibility setting for
		// its segment's path type.
		return IsPathSegmentVisible(Content.GetPathSegment(line.Uid));
	}

	protected bool IsPathSegmentVisible(PathSegment pathSegment)
	{
		// If statement needed for digitising, when toggle is off.
		if (ObjectDigitiser.IsEditing)
		{
			return true;
		}

		// Now the real visibility test.
		PathType t = pathSegment.PathType;
		return Terrascope.Instance.RoadManager.Visibility.IsTypeVisible(t);
	}

	protected override Color GetLineColor(Line line)
	{
		var pathType = Content.GetPathSegment(line.Uid).PathType;
		// First throws if the colour config has no entry for this path type.
		PathColorsConfig.PathColor pathColor = pathColors.colors.First(c => c.pathType == pathType);
		// The line is red only when the object is highlighted and the line is selected; selection
		// alone keeps the path-type colour.
		return isHighlighted && selectedLines.Contains(line.Uid) ? kSelectedLineColor : pathColor.lineColor;
	}

	public override void Show(Line line, bool on = true)
	{
		PathSegment pathSegment = Content.GetPathSegment(line.Uid);
		this.Show(pathSegment, on);
	}

	public void Show(PathSegment pathSegment, bool on = true)
	{
		var originalLine = pathSegment.Line;
		// The line is removed from both renderers first, so redrawing never duplicates it, and
		// turning it off, falling below MinPoints or being hidden simply leaves it removed.
		lineRenderer.RemoveItem(originalLine.Uid, false);
		selectedLineRenderer.RemoveItem(originalLine.Uid, false);
		if (on && originalLine.Points.Length >= MinPoints && IsPathSegmentVisible(pathSegment))
		{
			var line = TransformLine(originalLine);
			var pathType = pathSegment.PathType;
			PathColorsConfig.PathColor pathColor = pathColors.colors.First(c => c.pathType == pathType);

			var selected = isHighlighted && selectedLines.Contains(line.Uid);
			var c = selected ? kSelectedLineColor : pathColor.lineColor;
			// Selected lines are drawn by the selected renderer and all other lines by the normal
			// one.
			var r = selected ? selectedLineRenderer :  lineRenderer;

			r.AddLine(
				line.Uid,
				line.Points,
				c,
				pathColor.borderColor,
				pathColor.fadeStart,
				pathColor.fadeEnd,
				pathColor.lineWidth * kLineWidthScale,
				pathColor.lineTexture);
		}
	}

	public override Line TransformLine(Line line)
	{
		// only smooth while editing
		return ObjectDigitiser.IsEditing ? SmoothLine(line) : line;
	}

	/// <summary>
	/// The smoothed points are written back into the content's lines, unlike TransformLine, which
	/// smooths only the drawn copy.
	/// </summary>
	public void SmoothAllLines()
	{
		foreach (var path in Content.Lines)
		{
			var newPath = SmoothLine(path);
			path.SetPoints(newPath.Points);
		}
	}

	/// <summary>
	/// Smoothes a line.  Used during moving (only relevant to editable items)
	/// </summary>
	/// <param name="line"></param>
	/// <returns></returns>
	public static Line SmoothLine(Line line)
	{
		return line.CreateSmoothLine(0.1f, false);
	}

	public void SetSelectedLines(IEnumerable<Guid> lineUids)
	{
		// The old selection is copied before it is replaced, so lines that lose selection can be
		// redrawn. For example, going from {A,B} to {B,C} redraws A, B and C.
		var oldSelected = selectedLines.ToList();

		selectedLines = lineUids.Distinct().ToList();

		// Exactly one selected line sets SelectedSegment; zero or several selected lines clear it
		// to null.
		if (selectedLines.Count == 1)
		{
			var pathSegment = Content.GetPathSegment(selectedLines[0]);
			SelectPathSegment(pathSegment);
		} else
		{
			SelectPathSegment(null);
		}

		if (SelectedSegmentsChanging != null)
		{
			// The handler receives a deferred sequence, so segments are looked up only when it is
			// enumerated.
			SelectedSegmentsChanging(selectedLines.Select(lineId => Content.GetPathSegment(lineId)));
		}

		// refresh all selected lines
		foreach (Line line in Lines
		        .Where(l => selectedLines.Contains(l.Uid) || oldSelected.Contains(l.Uid)))
		{
			this.Show(line, true);
		}
	}

	private void SelectPathSegment(PathSegment segment)
	{
		// The event fires only on an actual change, passing the old segment and then the new one,
		// before the property is updated.
		if (SelectedSegment != segment)
		{
			if (SelectedSegmentChanging != null)
			{
				SelectedSegmentChanging(SelectedSegment, segment);
			}

			SelectedSegment = segment;
		}
	}
}
