/*
 * Wraps one recorded track as a selectable, shareable map object: it keeps the TrackData, builds a
 * Line from the track's points once there are at least two, and draws that line through a shared
 * GenericLineRenderer. Enabled and AddPoint redraw by removing any existing item under the line's
 * Uid and adding it again with the current colour, which GetColour picks from the app skin
 * according to the highlight state. Share text is built from the chosen area's name, and the
 * point-marker editing members have empty bodies. Distance tests go through
 * SelectableObjectHelper, which writes the last measured distance back into this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Parse;



	namespace AssemblyCSharp
	{
		public class TrackManagedObject : ISelectableObject,IHasPointMarkers, IShareableObject,IEditableObject,IHasPointMarkersReadOnly
		{
			private GenericLineRenderer lineRenderer;
			private TrackData track;
			private Line line;
			private bool isHighlighted;
			private bool enabled;
			private float lineThickness;
			private float distance;

			/// <summary>
			/// A track with fewer than two points leaves line null; AddPoint creates it later, when
			/// the second point arrives.
			/// </summary>
			public TrackManagedObject(TrackData track, GenericLineRenderer renderer, float lineThickness) {
				this.track = track;
				this.lineThickness = lineThickness;
				lineRenderer = renderer;
				if (track.Points.Count > 1) {
					CreateLine();
				}
			}

			public TrackData Track {
				get {
					return track;
				}
			}

			public Line Line {
				get {
					return line;
				}
			}

			public bool IsHighlighted {
				get {
					return this.isHighlighted;
				}
			}

			public bool Enabled {
				get {
					return enabled;
				}
				set {
					// The flag is stored before Show, which only draws when a line already exists.
					enabled = value;
					Show(value);
				}
			}

		  public string GetShareName() {
			  return track.Name;
		  }
		  public string GetShareType() {
			  return "Track";
		  }
		  public string GetShareSubType() {
			  return "Track";
		  }

		  public string GetShareCopy(SharingFromPlatform shareFromPlatform, SharingToPlatform shareToPlatform) {
			  string result = string.Empty;
			  // Only Stats is handled; any other source logs an error and yields an empty string.
			  switch (shareFromPlatform) {
					case SharingFromPlatform.Stats:
						result = GetStatsCopy (shareToPlatform);
					  break;
					default:
					  Debug.LogError("Whatever your getting copy for does not exist for this object");
					  break;
			  }
			  return result;
		  }


		  public string GetEmailSubject(SharingFromPlatform shareFromPlatform) {
			  string result = string.Empty;
			  switch (shareFromPlatform) {
				  case SharingFromPlatform.Stats:
					  result = "Recorded some tracks in " + UIMainController.instance.chosenArea.DisplayName;
					  break;
				  default:
					  Debug.LogError("Whatever your getting copy for does not exist for this object");
					  break;
			  }
			  return result;
		  }

		  /// <summary>
		  /// Builds the message for each destination from the user's display name and store links.
		  /// Email instead names the chosen area, and any other destination logs an error and
		  /// returns an empty string.
		  /// </summary>
		  private string GetFlyThroughCopy(SharingToPlatform sharingToPlatform) {
			  string result = string.Empty;
			  switch (sharingToPlatform)
			  {
				  case SharingToPlatform.Facebook:
					  result = "This track was recorded by " + FPUserManager.Instance.GetUserDisplayName() + " using DALVOLIX Ski. Download the app on the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() +") to start recording your own tracks.";
					  break;
				  case SharingToPlatform.Twitter:			
					  result = "This track was recorded by " + FPUserManager.Instance.GetUserDisplayName() + " using DALVOLIX Ski. Download the app on the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() +") to start recording your own tracks.";
					  break;
				  case SharingToPlatform.Email:	
					  result = "Skiing in " + UIMainController.instance.chosenArea.DisplayName + " and recorded this track using DALVOLIX Ski, check out my video. Download the app on the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() +") to start recording your own tracks.";
					  break;
				  case SharingToPlatform.Youtube:
				  result = "This track was recorded by " + FPUserManager.Instance.GetUserDisplayName() + " using DALVOLIX Ski. Download the app on the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() +") to start recording your own tracks.";
					  break;
				  default:
					  Debug.LogError("Whatever your getting copy for does not exist for this object");
					  break;
			  }

			  return result;
		  }

		  /// <summary>
		  /// Twitter gets its own wording; destinations other than Facebook, Twitter and Email log
		  /// an error and return an empty string.
		  /// </summary>
		  private string GetStatsCopy(SharingToPlatform sharingToPlatform) {
				string result = string.Empty;
			  switch (sharingToPlatform)
				{
					    case SharingToPlatform.Facebook:
						result = "Just recorded some tracks in " + UIMainController.instance.chosenArea.DisplayName + " using DALVOLIX.com. Check out my stats... #skimore";
						break;
						case SharingToPlatform.Twitter:
						result = "Just recorded some tracks in " + UIMainController.instance.chosenArea.DisplayName + " using @fatmapski. Check out my stats... #skimore";
						break;
						case SharingToPlatform.Email:
						result = "Just been out recording some tracks out in " + UIMainController.instance.chosenArea.DisplayName + " using DALVOLIX.com. Check out my stats! What you think?";
						break;
						default:
				  Debug.LogError("Whatever your getting copy for does not exist for this object");
				  break;
		  }
		  return result;
		  }
		  public float Distance 
		  {
			  get { return distance;}
		  }

		  private void Show(bool on) {
			  if (line != null) {
				  // Removing first keeps the renderer from holding two items under the same Uid,
				  // so calling Show(true) repeatedly just redraws.
				  if (lineRenderer.ItemExists (line.Uid)) {
					  lineRenderer.RemoveItem(line.Uid, true);
				  }
				  if(on) {
					  lineRenderer.AddLine (line.Uid, line.Points, GetColour(), lineThickness, -1.0f);
				  }
			  }
		  }
		  public void AddPoint(PointData point) {
			  track.AddPoint (point);
			  // At exactly two points the Line is built from all track points at once. From the
			  // third point on, only the new point is appended, so the Line stays in step with the
			  // track without being rebuilt.
			  if (track.Points.Count == 2) {
				  CreateLine();
			  } 
			  else if (track.Points.Count > 2) {
				  line.AddPoint (point.Point);
			  }
			  // Draws the line even when Enabled is false.
			  Show(true);
		  }

		  public void SnapToStandardView() {
			  CameraController.instance.SnapToStandardView(line);
		  }

		  void CreateLine() {
			  line = new Line (Track.UnityPoints.ToArray ());
		  }

			public IEnumerable<Line> Lines
			{
				get {
					// Holds one entry, which is null while the track has fewer than two points.
					return new List<Line> () { this.Line};
				}
			}
			
	  public void ShowPointMarkers(bool on)
		{
		}

	  public void RefreshPointMarkers(LinePointMarker pointMarker)
		{
		}

	  public bool GetNearestPointMarker(Vector3 groundTarget, out float distance, float threshold, out LinePointMarker linePointMarker)
	  {
		  // Tracks report no marker, so callers always get false, with distance 0 and a null
		  // marker.
		  distance = 0;
		  linePointMarker = null;
		  return false;
	  }

	  public void SelectPointMarker(LinePointMarker pointMarker, bool on)
	  {
	  }

	  public void MovePointMarker(LinePointMarker pointMarker, bool updateLine)
	  {
	  }

	  public void DeletePointMarker(LinePointMarker pointMarker)
	  {
	  }

	  public void DeletePointMarkers(List<LinePointMarker> pointMarkers)
	  {
	  }

	  public void AddPointMarker(LinePointMarker pointMarker, Vector3 spawnPoint)
	  {
	  }

		public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance)
		{
			// The helper receives the distance field by ref, so the Distance property reflects its
			// last result.
			return SelectableObjectHelper.IsWithinDistance(Enabled, line, ref distance, target, thresholdDistance, out minimumDistance);
		}

	  public void Highlight(bool on) {
			isHighlighted = on;
			// Needs a created line, because the colour is updated by its Uid.
			lineRenderer.UpdateLineColor(line.Uid, GetColour());
		}
	
	  public IPopUp GetPopUp() {
			Debug.Log("TRACK FORMAT POP UP");
		  // The pop-up is the one owned by the track manager, initialised again with this track on
		  // each call.
		  IPopUp popUp = Terrascope.Instance.TrackManager.PopUp;
		  popUp.Init(this);
		  return popUp;
	  }

	  public string GetName() {
		  return track.Name;
	  }

	  public bool IsDataValid(bool alsoCheckId = false) 
	  {
		bool result = true;
		if (this == null)
		{
			Debug.LogWarning("NO VALID ManagedObject: managedObject is null !!!");
			result = false;
		}
		else if (track == null) 
		{
			Debug.LogWarning("NO VALID ManagedObject Content !!!");
			result = false;
		}
		return result;
	}

		private Color GetColour() {
			return CurrentApplicationInfo.GetAppSkin().GetTrackLineColour(isHighlighted);
		}
		}

			
}
