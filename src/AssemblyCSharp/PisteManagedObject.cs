/*
 * Wraps one piste or off-piste line as a selectable, shareable map object. LoadPiste attaches the
 * renderer, content, lines and topology, then calls CacheProperties, which builds the display
 * strings the UI reads through plain getters. UnloadPiste tears the topology down and hides the
 * lines. Enabled, SkiedIt and LovedIt store per-user flags through UserSettings. Setting Enabled
 * also shows or hides the lines and calls the live-status callbacks the owner supplied. Share
 * text, the pop-up, highlighting, colours and the static sort comparers all read from
 * pisteContent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
	/// <summary>
	/// pisteContent stays null until LoadPiste runs. Any member that reads the content or the
	/// cached display strings therefore needs LoadPiste to have run first.
	/// </summary>
	public class PisteManagedObject : NetworkManagedObject, IShareableObject, IHasContent<PisteContent>
	{
		PisteContent pisteContent;
		
		/// <summary>
		/// Callbacks supplied by the owner through write-only setters. Enabled and
		/// RefreshLiveStatusInfo call them only when they are non-null, so leaving them unset just
		/// switches live status off.
		/// </summary>
		LiveStatusUtils.ShowLiveStatusDelegate onShowLiveStatusDelegate;
		public LiveStatusUtils.ShowLiveStatusDelegate OnShowLiveStatusDelegate {set{ onShowLiveStatusDelegate = value; } }
		LiveStatusUtils.HideLiveStatusDelegate onHideLiveStatusDelegate;
		public LiveStatusUtils.HideLiveStatusDelegate OnHideLiveStatusDelegate {set{ onHideLiveStatusDelegate = value; } }

		public override DalvolixContent DalvolixContent { get { return pisteContent; } }

		public PisteContent Content { get { return pisteContent; } }

		public bool IsOffPiste { get { return pisteContent.IsOffPiste; } }

		/// <summary>
		/// Cached once in CacheProperties and possibly null. When it is null, the altitudes and
		/// gradient stay 0 and most display strings become LocalizationUtils.LabelNotKnown.
		/// </summary>
		Line defaultLine;
		public Line DefaultLine { get { return defaultLine; } }

		float startAltitude;
		public float StartAltitude { get { return startAltitude; } }
		float endAltitude;
		public float EndAltitude { get { return endAltitude; } }
		float maxGradient;
		public float MaxGradient { get { return maxGradient; } }

		/// <summary>
		/// Unlike the fields below, this is computed on every access, so it always reflects the
		/// current content name.
		/// </summary>
		public string Display_Name_UpperCase { get { return pisteContent.Name.ToUpper(); } }
		/// <summary>
		/// Every display_ field is written only by CacheProperties. A later change in units or
		/// content therefore shows up only after another LoadPiste.
		/// </summary>
		string display_Lifts_UpperCase;
		public string Display_Lifts_UpperCase { get { return display_Lifts_UpperCase; } }
		string display_Length;
		public string Display_Length { get { return display_Length; } }
		string display_MeanGradient;
		public string Display_MeanGradient { get { return display_MeanGradient; } }
		string display_MaxGradient;
		public string Display_MaxGradient { get { return display_MaxGradient; } }
		string display_StartAltitude;
		public string Display_StartAltitude { get { return display_StartAltitude; } }
		string display_EndAltitude;
		public string Display_EndAltitude { get { return display_EndAltitude; } }
		string display_StartAltitudeWithoutUnit;
		public string Display_StartAltitudeWithoutUnit { get { return display_StartAltitudeWithoutUnit; } }
		string display_EndAltitudeWithoutUnit;
		public string Display_EndAltitudeWithoutUnit { get { return display_EndAltitudeWithoutUnit; } }
		string display_StartLocation;
		public string Display_StartLocation { get { return display_StartLocation; } }
		string display_EndLocation;
		public string Display_EndLocation { get { return display_EndLocation; } }
		string display_Vertical;
		public string Display_Vertical { get { return display_Vertical; } }
		string display_Difficulty;
		public string Display_Difficulty { get { return display_Difficulty; } }
		string display_Seriousness;
		public string Display_Seriousness { get { return display_Seriousness; } }
		string display_FreerideCompoundGrade;
		public string Display_FreerideCompoundGrade { get { return display_FreerideCompoundGrade; } }
		string display_CompoundStats;
		public string Display_CompoundStats { get { return display_CompoundStats; } }
		List<DisplayProperty> detailsPageOptionalDisplayProperties;
		public List<DisplayProperty> DetailsPageOptionalDisplayProperties { get { return detailsPageOptionalDisplayProperties; } }

		private void CacheProperties()
		{
			this.defaultLine = GetDefaultLine();
			// The y component of the first and last points is used as altitude. A non-null default
			// line must hold at least one point, or the index throws.
			this.startAltitude = (this.defaultLine == null ? 0 : this.defaultLine.Points[0].y);
			this.endAltitude = (this.defaultLine == null ? 0 : this.defaultLine.Points[this.DefaultLine.Points.Length - 1].y);
			// The 30 argument is passed through unchanged. This computed gradient is the fallback
			// that display_MaxGradient uses when the content gives no maximum.
			this.maxGradient = (this.defaultLine == null ? 0 : Geometry.GetMaxInterpolatedGradient(this.defaultLine.Points, 30f));
			// Upper-cased before spacing is fixed, so "a,b , c" becomes "A,B , C" and then "A, B,
			// C". A null or empty lift list gives an empty string, not the not-known label.
			this.display_Lifts_UpperCase = ((!string.IsNullOrEmpty(this.pisteContent.Lifts)) ? FixSpacing(this.pisteContent.Lifts.ToUpper()) : string.Empty);
			this.display_Length = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : UnitConverter.ConvertToString(this.defaultLine.Length, UnitConverter.LengthUnits.km_mi, "0.0", true, false));
			this.display_MeanGradient = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : string.Format("{0:F0}{1}", this.defaultLine.MeanGradient, '°'));
			// The content's own maximum wins unless it is null or 0. For example, a content value
			// of 0 with a computed 34.6 falls back and prints "35°", because F0 rounds.
			this.display_MaxGradient = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : string.Format("{0:F0}{1}", (!this.pisteContent.MaxGradient.HasValue || this.pisteContent.MaxGradient == 0) ? this.MaxGradient : this.pisteContent.MaxGradient.Value, '°'));
			this.display_StartAltitude = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : UnitConverter.ConvertToString(this.StartAltitude, true, false)).ToString();
			this.display_EndAltitude = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : UnitConverter.ConvertToString(this.EndAltitude, true, false)).ToString();
			this.display_StartAltitudeWithoutUnit = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : UnitConverter.ConvertToString(this.StartAltitude, false, false)).ToString();
			this.display_EndAltitudeWithoutUnit = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : UnitConverter.ConvertToString(this.EndAltitude, false, false)).ToString();
			this.display_StartLocation = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : CoordinateGeometry.GetPointDisplayLocation(defaultLine.Points[0], 2));
			this.display_EndLocation = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : CoordinateGeometry.GetPointDisplayLocation(defaultLine.Points[this.DefaultLine.Points.Length - 1], 2));
			// Joins the start altitude without a unit, the end altitude with a unit, and the drop
			// (start minus end) with a unit. A line from 2500 down to 1800 shows 2500, then 1800,
			// then 700 in brackets.
			this.display_Vertical = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : string.Format("{0} - {1} ({2})", display_StartAltitudeWithoutUnit, this.display_EndAltitude, UnitConverter.ConvertToString(StartAltitude - EndAltitude, true, false)));
			// Difficulty and seriousness do not depend on the line, so they are filled even when
			// there is no default line.
			this.display_Difficulty = LocalizationUtils.SkiDifficultyDisplayText(this.pisteContent.Difficulty);
			this.display_Seriousness = LocalizationUtils.SkiSeriousnessDisplayText(this.pisteContent.Seriousness);
			// Joins difficulty, seriousness and max gradient with " | " and upper-cases the whole
			// result, including the localized difficulty text.
			this.display_FreerideCompoundGrade = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : string.Format("{0} | {1} | {2}", this.display_Difficulty, this.display_Seriousness, this.display_MaxGradient).ToUpper());
			// The aspect segment is appended only when Aspect is non-empty. Otherwise the string
			// ends after the length.
			this.display_CompoundStats = ((this.defaultLine == null) ? LocalizationUtils.LabelNotKnown : string.Format("{0} | {1}{2}", display_Vertical, display_Length, (string.IsNullOrEmpty(pisteContent.Aspect) ? string.Empty : string.Format(" | {0}", pisteContent.Aspect)) ));
		
		
			// Runs last, but it reads only pisteContent, not the strings above.
			this.detailsPageOptionalDisplayProperties = GetDetailsPageOptionalDisplayProperties();
		}

		// Inserts a space after each comma
		private string FixSpacing(string items)
		{
			// Each item is trimmed, so empty items survive: "A,,B" becomes "A, , B".
			return string.Join(", ", items.Split(',').Select(s => s.Trim()).ToArray());
		}

		public string GetShareName() { return (string)pisteContent.Name; }
		public string GetShareType() { return "Piste"; }
		public string GetShareSubType() { return pisteContent.PisteType.ToString(); }

		/// <summary>
		/// Only the MapObject source has share text. Any other source logs an error and returns an
		/// empty string.
		/// </summary>
		public string GetShareCopy(SharingFromPlatform shareFromPlatform, SharingToPlatform shareToPlatform)
		{
			switch (shareFromPlatform) 
			{
			case SharingFromPlatform.MapObject:
				return GetMapObjectCopy(shareToPlatform);
			}

			Debug.LogError("Whatever you're getting copy for does not exist for this object");
			return string.Empty;
		}

		/// <summary>
		/// Same rule as GetShareCopy: only MapObject yields a subject, and other sources log an
		/// error and return an empty string.
		/// </summary>
		public string GetEmailSubject(SharingFromPlatform shareFromPlatform)
		{
			switch (shareFromPlatform)
			{
			case SharingFromPlatform.MapObject:
				return "This line looks awesome!";
			}

			Debug.LogError("Whatever you're getting copy for does not exist for this object");
			return string.Empty;
		}

		private string GetFlyThroughCopy(SharingToPlatform sharingToPlatform)
		{
			switch (sharingToPlatform)
			{
			case SharingToPlatform.Facebook:
				return "This line was shared by " + FPUserManager.Instance.GetUserDisplayName() + " using DALVOLIX Ski. Download the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() + ") to start finding your own tracks.";
			case SharingToPlatform.Twitter:
				return "This line was shared by " + FPUserManager.Instance.GetUserDisplayName() + " using @fatmapski ! Download the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() + ") to start finding your own tracks. #skimore";
			case SharingToPlatform.Email:
				return "This line was shared by " + FPUserManager.Instance.GetUserDisplayName() + " using DALVOLIX Ski. Download the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() + ") to start finding your own tracks.";
			case SharingToPlatform.Youtube:
				return "This line was shared by " + FPUserManager.Instance.GetUserDisplayName() + " using DALVOLIX Ski. Download the app on the Apple App Store (" + SocialManager.Instance.GetItunesBrowserUrl() + ") or Google Play (" + SocialManager.Instance.GetPlayStoreUrl() + ") to start finding your own tracks.";
			}
			
			Debug.LogError("Whatever you're getting copy for does not exist for this object");
			return string.Empty;
		}

		/// <summary>
		/// Builds the share text for the map-object source. The link comes from the area code, the
		/// piste type name and the content Filename. Any target other than the three handled logs
		/// an error and gives an empty string.
		/// </summary>
		private string GetMapObjectCopy(SharingToPlatform sharingToPlatform)
		{
			switch (sharingToPlatform)
			{
			case SharingToPlatform.Facebook:
				// The area is looked up by the content's AreaId and its Code is read directly, so
				// the area must be known to FPManager.
				return "Found this line using DALVOLIX Ski, looks awesome. Check it out - " + SocialManager.Instance.GetMapObjectUrl(FPManager.Instance.GetAreaById(pisteContent.AreaId).Code, pisteContent.PisteType.ToString(), pisteContent.Filename) + " #skimore";
			case SharingToPlatform.Twitter:
				return "Found this line using @fatmapski, looks awesome. Check it out - " + SocialManager.Instance.GetMapObjectUrl(FPManager.Instance.GetAreaById(pisteContent.AreaId).Code, pisteContent.PisteType.ToString(), pisteContent.Filename) + " #skimore";
			case SharingToPlatform.Email:
				// The email text names the area currently chosen in UIMainController, not the area
				// looked up from the piste's AreaId.
				return "Check out this line I found in " + UIMainController.instance.chosenArea.DisplayName + " using DALVOLIX Ski. Check it out - " + SocialManager.Instance.GetMapObjectUrl(FPManager.Instance.GetAreaById(pisteContent.AreaId).Code, pisteContent.PisteType.ToString(), pisteContent.Filename);
			}
			
			Debug.LogError("Whatever your getting copy for does not exist for this object");
			return string.Empty;
		}

		public override bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance)
		{
			// Delegates to the helper with the smoothed lines and the current Enabled state. The
			// inherited distance and selectedLineSectionGuid are passed by ref so the helper can
			// update them.
			return SelectableObjectHelper.IsWithinDistance(pisteContent.Name, Enabled, smoothLines.Select(kv => kv.Value), ref distance, ref selectedLineSectionGuid, target, thresholdDistance, out minimumDistance);
		}

		public override void Highlight(bool on) {
			// Turning the highlight on for an off-piste line also asks FPManager to check the
			// free-ride checklist, when an instance exists. The base highlight always runs.
			if (on && pisteContent.PisteType == PisteType.OffPiste)
			{
				if (FPManager.Instance != null)
				{
					FPManager.Instance.ShouldShowFreeRideCheckList();
				}
			}

			base.Highlight (on);
		}

		public override IPopUp GetPopUp()
		{
			Debug.Log("PISTE GET POP UP");
			// The pop-up is the one PisteManager exposes. It is re-initialised with this piste on
			// every call before being returned.
			IPopUp popUp = Terrascope.Instance.PisteManager.PopUp;
			popUp.Init(this);
			return popUp;
		}

		public override string GetName() {
			return (string)pisteContent.Name;
		}

		public override bool IsDataValid(bool alsoCheckId = false)
		{
			// Valid unless the content is missing, or the Id is empty and alsoCheckId is true.
			// Without the flag, an empty Id still counts as valid.
			bool isValid = true;

			if (this == null) {
        		Debug.LogWarning ("NO VALID ManagedObject: managedObject is null !!!");
				isValid = false;
			} else if (pisteContent == null) {
				Debug.LogWarning ("NO VALID ManagedObject Content !!!");
				isValid = false;
			} else if (string.IsNullOrEmpty (pisteContent.Id) && alsoCheckId) {
				Debug.LogWarning ("NO VALID ManagedObject Id !!!");
				isValid = false;
			} else {
				// everything is given, it's valid
			}
		
			return isValid;
		}

		/// <summary>
		/// Adds each smoothed line to the renderer under its Uid, using the settings' line width.
		/// The cast relies on LoadPiste having assigned a GenericLineRenderer.
		/// </summary>
		protected override void AddLine(Line smoothLine)
		{
		    ((GenericLineRenderer)LineRenderer).AddLine(smoothLine.Uid, smoothLine.Points, GetColour(), CurrentApplicationInfo.GetSettings().lineWidth);
		}

		public string GetPisteTypeName()
		{
			// The enum name with "Piste" appended, e.g. the OffPiste value gives "OffPistePiste".
			return pisteContent.PisteType.ToString() + "Piste";
		}

		/// <summary>
		/// Order matters: content and lines must be in place before the topology is loaded.
		/// CacheProperties comes last, because it reads the content and the default line.
		/// </summary>
		public void LoadPiste(GenericLineRenderer renderer, ModelLineData modelLineData, PisteContent content)
		{
			this.lineRenderer = renderer;
			this.pisteContent = content;
			this.lines = modelLineData.Lines;
			LoadTopology(modelLineData.Topology);
			CacheProperties();
		}

		/// <summary>
		/// Expects a prior LoadPiste, because topology and lines are dereferenced. It clears point
		/// markers and hides the lines, but leaves the content and the cached strings in place.
		/// </summary>
		public void UnloadPiste()
		{
			topology.Unload();
			topology = null;
			foreach (Line line in lines)
			{
				line.ClearPointMarkers();
			}
			ShowAllLines(false);
		}

		/// <summary>
		/// One localized line per property, mostly taken from the cached display strings, so
		/// CacheProperties must have run.
		/// </summary>
		public override string Dump () {
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			sb.AppendLine (LocalizationUtils.PropName ((string)pisteContent.Name));
			sb.AppendLine (LocalizationUtils.PropNumber (pisteContent.Number));
			sb.AppendLine (LocalizationUtils.PropAccess (pisteContent.Access));
			sb.AppendLine (LocalizationUtils.PropLength (Display_Length));
			sb.AppendLine (LocalizationUtils.PropMaxGradient (Display_MaxGradient));
			sb.AppendLine (LocalizationUtils.PropAvgGradient (Display_MeanGradient));
			sb.AppendLine (LocalizationUtils.PropStartLocation(Display_StartLocation));
			sb.AppendLine (LocalizationUtils.PropEndLocation(Display_EndLocation));
			sb.AppendLine (LocalizationUtils.PropStartAltitudeUnit(Display_StartAltitude));
			sb.AppendLine (LocalizationUtils.PropEndAltitudeUnit(Display_EndAltitude));
			sb.AppendLine (LocalizationUtils.PropStartAltitude(Display_StartAltitudeWithoutUnit));
			sb.AppendLine (LocalizationUtils.PropEndAltitude(Display_EndAltitudeWithoutUnit));
			sb.AppendLine (LocalizationUtils.PropVertical(Display_Vertical));
			sb.AppendLine (LocalizationUtils.PropFreerideCompoundGrade(Display_FreerideCompoundGrade));
			return sb.ToString ();
			
		}
		
		/// <summary>
		/// Returns null when the live-status controller has no entry for this Id. It returns an
		/// empty string when the grooming status is Unknown, and localized text otherwise.
		/// </summary>
		public string GetGroomingStatus() 
		{
			LiveStatusUtils.LiveStatusInfo pisteStatus = Terrascope.Instance.LiveStatusController.GetPisteInfo(this.Content.Id);
			if(pisteStatus != null)
			{
				return (pisteStatus.groomingStatus == LiveStatusUtils.GroomingStatus.Unknown) ? string.Empty : LocalizationUtils.GroomingTatusDisplayText(pisteStatus.groomingStatus);
			}
			else
			{
				return null; 
			}
		}
		
		/// <summary>
		/// Returns null when no live-status entry exists for this Id; otherwise it returns the
		/// entry's formatted working hours.
		/// </summary>
		public string GetOpenHours() 
		{
            LiveStatusUtils.LiveStatusInfo pisteStatus = Terrascope.Instance.LiveStatusController.GetPisteInfo(this.Content.Id);
			if(pisteStatus != null)
			{
				return pisteStatus.GetFormattedWorkingHours();
			}
			else
			{
				return null; 
			}
		}
		
		/// <summary>
		/// Comparison-style delegates for List.Sort. string.Compare is culture-sensitive and orders
		/// null before any string.
		/// </summary>
		public static int SortByName(PisteManagedObject a, PisteManagedObject b) { return string.Compare (a.Content.Name, b.Content.Name);	}
		public static int SortByOrientation(PisteManagedObject a, PisteManagedObject b) { return string.Compare (a.Content.Aspect, b.Content.Aspect);	}
		public static int SortByDifficulty(PisteManagedObject a, PisteManagedObject b) { return a.Content.Difficulty.CompareTo(b.Content.Difficulty);	}
		public static int SortByLift(PisteManagedObject a, PisteManagedObject b) { return string.Compare (a.Content.Lifts, b.Content.Lifts);	}
		public static int SortByTypeAndName(PisteManagedObject a, PisteManagedObject b) {
			// Orders first by the enum's underlying value and then by the upper-cased name. Two
			// pistes of the same type therefore sort by name regardless of case.
			int result = a.Content.PisteType - b.Content.PisteType;
			return result != 0 ? result : string.Compare (a.Content.Name.ToUpper(), b.Content.Name.ToUpper());
		}

		private bool rebuildTopology = false;
		/// <summary>
		/// Builds a new topology when none is supplied or rebuildTopology is set. Otherwise it
		/// clones the supplied one and initialises the clone with this object and its content.
		/// Validate runs in both cases.
		/// </summary>
		void LoadTopology(AssemblyCSharp.Topology2.Topology2 topo) {

			if (topo == null || rebuildTopology)
				topology = new AssemblyCSharp.Topology2.Topology2(this, Content);
			else {
				topology = topo.Clone();
				topology.Initialize(this, Content);
			}
			topology.Validate();
		}

		/// <summary>
		/// The colour comes from the app skin and depends on both the content and the highlight
		/// state.
		/// </summary>
		public override Color GetColour (bool highlight)
		{
			return CurrentApplicationInfo.GetAppSkin ().GetPisteLineColour(pisteContent, highlight);
		}
		
		public Color GetMenuColor()
		{
			return Terrascope.Instance.TerrainManager.GetPisteColors().GetUIColor(Content);
		}

		public Color GetMenuColorLight()
		{
			return Terrascope.Instance.TerrainManager.GetPisteColors().GetUILightColor(Content);
		}

		/// <summary>
		/// Only filled fields are listed, so the list may be empty. Off-piste lines show the
		/// free-ride fields in a fixed order. Every other type shows only the number, snow making
		/// and glacier.
		/// </summary>
		private List<DisplayProperty> GetDetailsPageOptionalDisplayProperties()
		{
			List<DisplayProperty> props = new List<DisplayProperty> ();			

			if (pisteContent.PisteType == PisteType.OffPiste) {
				if (!string.IsNullOrEmpty(pisteContent.Grade)) { props.Add(new DisplayProperty(LocalizationUtils.LabelGrade, pisteContent.Grade, DisplayProperty.PropType.SingleLine)); }
				if (pisteContent.Exposure != Exposure.Unknown) { props.Add(new DisplayProperty(LocalizationUtils.LabelExposure, pisteContent.Exposure.ToString(), DisplayProperty.PropType.SingleLine)); }				
				if (pisteContent.Glacier != null) { props.Add(new DisplayProperty(LocalizationUtils.LabelGlacier, pisteContent.Glacier.Value, DisplayProperty.PropType.SingleLine)); }
				if (pisteContent.WalkRequired != null) { props.Add(new DisplayProperty(LocalizationUtils.LabelWalk, pisteContent.WalkRequired.Value, DisplayProperty.PropType.SingleLine)); }
				if (!string.IsNullOrEmpty(pisteContent.Risks)) { props.Add(new DisplayProperty(LocalizationUtils.LabelRisks, pisteContent.Risks, DisplayProperty.PropType.SingleLine)); }				
				if (!string.IsNullOrEmpty(pisteContent.Equipment)) { props.Add(new DisplayProperty(LocalizationUtils.LabelEquipment, pisteContent.Equipment, DisplayProperty.PropType.SingleLine)); }				
				if (!string.IsNullOrEmpty(pisteContent.TimeRequired)) { props.Add(new DisplayProperty(LocalizationUtils.LabelTime, pisteContent.TimeRequired, DisplayProperty.PropType.SingleLine)); }				
				if (pisteContent.RouteFinding != RouteFinding.Unknown) { props.Add(new DisplayProperty(LocalizationUtils.LabelRouteFind, LocalizationUtils.RouteFindingDisplayText(pisteContent.RouteFinding), DisplayProperty.PropType.SingleLine)); }
			}
			else {
				if (pisteContent.Number != null) {props.Add(new DisplayProperty(LocalizationUtils.LabelNumber, pisteContent.Number.ToString(), DisplayProperty.PropType.SingleLine)); }				
				if (pisteContent.SnowCannon != null) {props.Add(new DisplayProperty(LocalizationUtils.LabelSnowMaking, pisteContent.SnowCannon.Value, DisplayProperty.PropType.SingleLine)); }
				if (pisteContent.Glacier != null) {props.Add(new DisplayProperty(LocalizationUtils.LabelGlacier, pisteContent.Glacier.Value, DisplayProperty.PropType.SingleLine)); }
			}		
		
			return props;
		}
		
		/// <summary>
		/// Key prefix for the user settings below. Every type other than OffPiste shares the
		/// "Piste" key.
		/// </summary>
		private string PisteTypeStr
		{
			get {
				return pisteContent.PisteType == PisteType.OffPiste ? "OffPiste" : "Piste"; 
			}
		}
		
		#region Caching
		// it's just a wrapper to increase readability and reuse
	
		public bool SkiedIt
		{
			// Stored per type key and content Filename.
			get {
				return UserSettings.GetSkiedIt (PisteTypeStr, pisteContent.Filename); 
				} 
			set {
				UserSettings.SetSkiedIt(PisteTypeStr, pisteContent.Filename, value); 
			} 
		}
		
		public bool LovedIt
		{
			get {
				// Uses the same key scheme as SkiedIt.
				return UserSettings.GetLovedIt(PisteTypeStr, pisteContent.Filename); 
				} 
			set {
				UserSettings.SetLovedIt (PisteTypeStr, pisteContent.Filename, value);
				} 
		}
		
		#endregion Caching

		public bool Enabled
		{
			get { 
                // Always false for off-piste lines while the app hides off-piste lines. Otherwise
                // it reads the stored flag, keyed by type key and name rather than by Filename.
                return (IsOffPiste && !CurrentApplicationInfo.DynamicInfo.ShowOffPisteLines()) ? 
					false :
					UserSettings.GetPisteEnabled(PisteTypeStr, GetName()); 
				} 
			set {
                // While off-piste lines are hidden by the app, setting the flag on an off-piste
                // line changes nothing, neither the stored value nor the visible lines.
                if (IsOffPiste && !CurrentApplicationInfo.DynamicInfo.ShowOffPisteLines())
				{
					return;
				}
				// The flag is saved first and the lines are shown or hidden next. Live status is
				// notified last, and only when a callback exists and the content has an Id.
				UserSettings.SetPisteEnabled(PisteTypeStr, GetName(), value);
				ShowAllLines(value);
				if(value)
				{
					if(onShowLiveStatusDelegate != null && !string.IsNullOrEmpty(Content.Id))
					{
						// Passes the smoothed form of the default line as the place to show the
						// live status.
						onShowLiveStatusDelegate(Content.Id, GetSmoothLine(GetDefaultLine()));
					}
				}
				else
				{
					if(onHideLiveStatusDelegate != null && !string.IsNullOrEmpty(Content.Id))
					{
						onHideLiveStatusDelegate(Content.Id);
					}
				} 
			}
		}

		public void RefreshLiveStatusInfo() {
			// Re-shows live status only for enabled pistes. Disabled pistes get no hide call here.
			if(Enabled && onShowLiveStatusDelegate != null)
			{
				onShowLiveStatusDelegate(Content.Id, GetDefaultLine());
			}
		}
	}
}
