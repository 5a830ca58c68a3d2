/*
 * Wraps one zone polygon for display and editing. LoadZone stores the ZonePolygonDef, its model
 * polygon as the boundary Line, and two renderers; it must run before any other member, because
 * they all use those fields. Drawing goes through Show, which removes the boundary from both
 * renderers, smooths it and adds it to the inverted or normal renderer according to the polygon's
 * Inverted flag. The point-marker methods edit the boundary and then call UpdateLine, so every
 * edit redraws the whole smoothed outline.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Parse;


namespace AssemblyCSharp
{
		public class ZoneManagedObject : ISelectableObject,IHasPointMarkers, IEditableObject, IHasContent<ZonePolygonDef>,IHasPointMarkersReadOnly
		{
			public const float kSmoothQuality = 0.1f;

			public ZonePolygonDef Content{get{return polygonDef;}}
			public Line Boundary {get{ return boundary;}}
			public bool IsHighlighted {get;set;}
			public float Distance {get{return distance;}}
			public IEnumerable<Line> Lines { get { return new List<Line>(){Boundary};}}
			public bool PointMarkersOn { get { return showPointMarkers; } }

			private GenericLineRenderer lineRendererNormal = null;
			private GenericLineRenderer lineRendererInverted = null;

			private ZonePolygonDef polygonDef = null;

	  		private Line boundary = null;
			private Line smoothBoundary = null;
			private float lineWidth = 0.002f;
			private bool showPointMarkers = false;
			private float distance;

			public ZoneManagedObject(){}


		  public void ShowPointMarkers(bool on) {
				showPointMarkers = on;
				boundary.ClearPointMarkers();
				if(on) { 
					boundary.ShowPointMarkers(null,null, this);
				}
		  }

		  public void RefreshPointMarkers(LinePointMarker pointMarker) {
				boundary.RefreshPointMarkers();
		  }
		  public bool GetNearestPointMarker(Vector3 groundTarget, out float distance, float threshold, out LinePointMarker linePointMarker)
		  {
				int index = 0;
				// The segment index from the boundary is discarded; only the distance and the
				// marker are returned.
				return boundary.GetNearestPointMarker(groundTarget,threshold,out distance, out index, out linePointMarker);
		  }
		  public void SelectPointMarker(LinePointMarker pointMarker, bool on) {
				pointMarker.Select(on);
		  }
		  public void MovePointMarker(LinePointMarker pointMarker, bool updateLine)
		  {
				// When updateLine is false the boundary moves, but the drawn outline is not
				// redrawn until a later UpdateLine or Show.
				boundary.MovePoint(pointMarker.PointIndex, pointMarker.Position);
				if(updateLine) {
					UpdateLine();			
				}
		  }
		  public void DeletePointMarker(LinePointMarker pointMarker) {
			  // Deleting the first or last point: move it onto the 2nd point and delete that marker instead, so the polygon stays closed
			  if(pointMarker.PointIndex==0 || pointMarker.PointIndex==boundary.Points.Length-1)
			  {
				  // Needs at least two markers. The end marker takes over the second point's
				  // position before that second marker is removed, and the markers are then
				  // refreshed so their indices match the shorter boundary.
				  Vector3 moveTo = boundary.LinePointMarkers[1].Position;
				  pointMarker.MoveTo(moveTo, false);
				  boundary.DeletePointMarker(boundary.LinePointMarkers[1]);
				  boundary.RefreshPointMarkers();
				  UpdateLine();
			  }
			  else
			  {
				  boundary.DeletePointMarker(pointMarker);
				  UpdateLine();	
			  }
				Highlight(true); //to update colour
		  }
		  public void DeleteEndPointMarker() {
		  }
		  public void DeletePointMarkers(List<LinePointMarker> pointMarkers) {
				foreach(LinePointMarker marker in pointMarkers) {
					// Each deletion redraws and re-highlights the zone, so a list of n markers
					// redraws n times.
					DeletePointMarker(marker);
				}
		  }
		  public void AddPointMarker(LinePointMarker pointMarker, Vector3 position) {
				// An end-point marker is refused with a user-facing error, and the boundary is
				// left unchanged.
				if(pointMarker.IsEndPoint) 
				{
					ObjectDigitiser.Instance.ErrorMessage("Points can't be added directly after a node. Please select another point.");
					return;
				}
				boundary.AddPointMarker(pointMarker.PointIndex, position, this);
				UpdateLine();
				boundary.RefreshPointMarkers();
		  }
		
			// Add a pointmarker on top of a line ( if its within the certain/threshold)
			public void AddPointMarker(Vector3 position,float threshold)
			{
				float debugDistance;
				int debugIndex;
				// debugIndex is the boundary position the new marker is inserted at; beyond the
				// threshold nothing changes.
				bool isValid = boundary.IsWithinDistance(position,threshold,out debugDistance,out debugIndex);
				if(isValid) {
					boundary.AddPointMarker (debugIndex, position,this);
					UpdateLine();
					boundary.RefreshPointMarkers();	
				}
			}

		
		  public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance)
		  {
			  // Only x and z are compared, so height differences do not count toward the distance.
			  Vector2 target2D = new Vector2 (target.x, target.z);

				bool result = boundary.IsWithinDistance(target2D, thresholdDistance, out minimumDistance);
				if (result)
				{
					// Distance keeps its previous value when the target is out of range.
					distance = minimumDistance;
				}
				return result;
		  }
	
		  public void Highlight(bool on) {
				IsHighlighted = on;
				HighlightLine(on);
		  }
		  
		  public IPopUp GetPopUp() {
			return null;
		  }

		  public string GetName() {
			 return polygonDef.Name;
		  }

		  public bool IsDataValid(bool alsoCheckId = false) 
		  {
				Debug.LogError("This method is not implemented");
				return false;
		  }

		
			//call for loaded inverted polys in different renderer so that they render over the masked out area
			public void LoadZone(float lineWidth_, GenericLineRenderer rendererNormal, GenericLineRenderer rendererInverted,ZonePolygonDef zonePolygonDef) 
			{
				lineWidth = lineWidth_;
				lineRendererNormal = rendererNormal;
				lineRendererInverted = rendererInverted;
				polygonDef = zonePolygonDef;

				boundary = polygonDef.ModelPolygon;
				// check that first and last point match
				if(boundary.Points[0] != boundary.Points[boundary.Points.Length-1])
				{
					// A polygon that is not closed is only logged; it is still kept as the
					// boundary.
					Debug.Log(string.Format("Invalid Polygon: Start point does not match end point {0}",polygonDef.Name));
				}
			}

			public void Show(bool on) 
			{
				// Removing from both renderers keeps a zone from being drawn twice if its Inverted
				// flag now selects a different renderer than last time.
				if (lineRendererNormal.ItemExists(boundary.Uid)) {
					lineRendererNormal.RemoveItem(boundary.Uid, true);
				}	
				if (lineRendererInverted.ItemExists (boundary.Uid)) {
					lineRendererInverted.RemoveItem (boundary.Uid, true);
				}

				if(on) 
				{
					GenericLineRenderer renderer = (polygonDef.Inverted ? lineRendererInverted : lineRendererNormal);
					smoothBoundary = boundary.CreateSmoothLine (kSmoothQuality, true); //maintains polygons
					renderer.AddLine (boundary.Uid, smoothBoundary.Points, GetColour(), lineWidth, -1.0f);
				}
			}

			public void UpdateLine() {
				Show (true);
			}

			private Color GetColour() {
				return CurrentApplicationInfo.GetAppSkin().GetZoneBoundaryColour(polygonDef.ZoneType, polygonDef.GetLevelIndex(), IsHighlighted);
			}

		  public void HighlightLine(bool on) {
				// Must pick the same renderer as Show; otherwise the colour update targets a
				// renderer that does not hold this Uid.
				GenericLineRenderer renderer = (polygonDef.Inverted ? lineRendererInverted : lineRendererNormal);
				renderer.UpdateLineColor (boundary.Uid, GetColour ());
		  }
		}
}
