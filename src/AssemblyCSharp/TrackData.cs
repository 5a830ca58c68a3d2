/*
 * Holds one recorded GPS track and derives statistics and display strings from its points. Points
 * can be filled from GPX 1.1 or GPX 1.0 data, from a CSV reader, or one at a time through
 * AddPoint. Most statistics walk consecutive pairs of a lazily built Vector3 list taken from each
 * point's x, y and z, with y treated as height. The time-based statistics pair those vectors with
 * the matching Points entries, so both lists must stay the same length. The Display_ and
 * GetDisplay_ members format these values through UnitConverter and Degree, and the class can also
 * export the track as GPX 1.1 text.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace AssemblyCSharp
{
	public class TrackData
	{
		/// <summary>
		/// Converts the radians returned by Math.Atan into degrees.
		/// </summary>
		private const double RadiansToDegrees = 180.0 / Math.PI;
		
		#region Model
		[SimpleSQL.PrimaryKey]
		public long Id {get; set;}

		public string Name {get; set;}
		public string AreaId {get; set;}

		public string ParseObjectId { get; set; }
		public long UpdatedAt { get; set; }
		public bool Deleted { get; set; }

		public DateTime StartTime {get; set;}
		private DateTime endTime;
		public DateTime EndTime
		{
			get
			{
				// A default (unset) end time is reported as the current time, so Duration keeps
				// growing for a track whose end has not been assigned.
				return (endTime == default(DateTime)) ? DateTime.Now : endTime;
			}
			set
			{
				this.endTime = value;
			}
		}

		public MapActivity Activity { get; set; }

		public List<PointData> Points {get; set;}
		#endregion

		#region ModelCalulations

		/// <summary>
		/// Cache of point positions built on first read of UnityPoints. Only AddPoint keeps it in
		/// step with Points; replacing or editing Points afterwards does not rebuild it.
		/// </summary>
		private List<Vector3> unityPoints;
		public List<Vector3> UnityPoints
		{
			get
			{
				// Lazy loading.
				if (this.unityPoints == null)
				{
					this.LoadUnityPoints();
				}

				return this.unityPoints;
			}
		}

		public float Length2D
		{
			get
			{
				// Horizontal length on the x/z plane. For one segment (3, -4, 0) this gives 3,
				// Length3D gives 5, TotalDescent gives 4 and TotalAscent gives 0.
				return this.MeasureSegments(delegate(Vector3 seg) { return new Vector2(seg.x, seg.z).magnitude; });
			}
		}

		public float Length3D
		{
			get
			{
				return this.MeasureSegments(delegate(Vector3 seg) { return seg.magnitude; });
			}
		}

		public float TotalAscent
		{
			get
			{
				return this.MeasureSegments(delegate(Vector3 seg) { return Mathf.Max(0, seg.y); });
			}
		}

		public float TotalDescent
		{
			get
			{
				return this.MeasureSegments(delegate(Vector3 seg) { return Mathf.Max(0, -seg.y); });
			}
		}
		/// <summary>
		/// Just the difference in height between the end and the start of the track.
		/// </summary>
		/// <value>The height change.</value>
		public float HeightChange
		{
			get
			{
				// With fewer than two points there is no start/end pair, so the change is 0.
				return this.UnityPoints.Count <= 1 ? 0 : this.UnityPoints[UnityPoints.Count - 1].y - this.UnityPoints[0].y;
			}
		}

		public float AscentLength3D
		{
			get
			{
				// Only rising segments count here; a perfectly flat segment (y == 0) is counted on
				// the descent side by the descent members.
				return this.MeasureSegments(delegate(Vector3 seg) { return seg.y > 0 ? seg.magnitude : 0; });
			}
		}

		/// <summary>
		/// Only measures negative gradients.
		/// </summary>
		/// <value>The descent length2 d.</value>
		public float DescentLength2D
		{
			get
			{
				return this.MeasureSegments(delegate(Vector3 seg) { return seg.y <= 0 ? new Vector2(seg.x, seg.z).magnitude : 0; });
			}
		}

		public float DescentLength3D
		{
			get
			{
				return this.MeasureSegments(delegate(Vector3 seg) { return seg.y <= 0 ? seg.magnitude : 0; });
			}
		}

		public TimeSpan AscentTime
		{
			get
			{
				// Each interval between consecutive point times goes to ascent or descent by the
				// sign of its segment, so AscentTime plus DescentTime equals the last point's time
				// minus the first.
				return this.MeasureSegments(delegate(Vector3 seg, TimeSpan timespan) { return seg.y > 0 ? timespan : new TimeSpan(0); });
			}
		}

		public TimeSpan DescentTime
		{
			get
			{
				return this.MeasureSegments(delegate(Vector3 seg, TimeSpan timespan) { return seg.y <= 0 ? timespan : new TimeSpan(0); });
			}
		}

		public TimeSpan Duration
		{
			get
			{
				return this.EndTime - this.StartTime;
			}
		}

		public float MaxSpeedDescent
		{
			get
			{
				return this.GetMaxSpeed();
			}
		}

		public float MaxSpeedCorrectedDescent
		{
			get
			{
				return this.GetMaxSpeedCorrected();
			}
		}

		public float AverageSpeedDescent
		{
			get
			{
				// Descent distance divided by descent seconds, in units per second; for example
				// 600 over 60 s gives 10. With no descent time the result is 0 rather than a
				// division by zero.
				return this.DescentTime.TotalSeconds > 0 ? this.DescentLength3D / (float)this.DescentTime.TotalSeconds : 0;
			}
		}

		public float AverageSpeedAscent
		{
			get
			{
				return this.AscentTime.TotalSeconds > 0 ? this.AscentLength3D / (float)this.AscentTime.TotalSeconds : 0;
			}
		}

		public float MaxGradientDescent
		{
			get
			{
				// Fewer than two points returns 0 without calling Geometry.
				return this.UnityPoints.Count <= 1 ? 0 : Geometry.GetMaxInterpolatedGradient(this.UnityPoints.ToArray(), 30f);
			}
		}

		public float AverageGradientDescent
		{
			get
			{
				// Overall descent angle in degrees: with TotalDescent 4 and DescentLength2D 3,
				// atan(4/3) gives about 53.1.
				return this.DescentLength2D > 0 ? (float)(Math.Atan(this.TotalDescent / this.DescentLength2D) * RadiansToDegrees) : 0;
			}
		}

		public float MaxAltitude
		{
			get
			{
				return this.GetMaxAltitude();
			}
		}

		public float MinAltitude
		{
			get
			{
				return this.GetMinAltitude();
			}
		}

		public int MaxGradientIndex
		{
			get
			{
				// Index of the first point of the steepest segment by absolute slope. A segment
				// with no horizontal movement but a height change gives atan(infinity), which is
				// 90 degrees.
				return this.GetMaxIndex(delegate(Vector3 seg) { return (float)(Math.Atan((Mathf.Abs(seg.y) / new Vector2(seg.x, seg.z).magnitude)) * RadiansToDegrees); });
			}
		}
		#endregion
		
		// Display convenience functions.
		// =========================================
		#region Display_Functions
		public string Display_StartDate { get { return this.StartTime.ToString("dd.MM.yyyy"); } }

		public string Display_EndDate { get { return this.EndTime.ToString("dd.MM.yyyy"); } }

		public string Display_Day { get { return this.StartTime.ToString("dd"); } }
		public string Display_Month { get { return this.StartTime.ToString("MMM"); } }
		public string Display_Year { get { return this.StartTime.ToString("yyyy"); } }

		public string Display_StartTime { get { return this.StartTime.ToString("HH:mm:ss"); } }
		public string Display_EndTime { get { return this.EndTime.ToString("HH:mm:ss"); } }

		/// <summary>
		/// These four properties index the first and last points, so they need a non-empty Points
		/// list.
		/// </summary>
		public string Display_StartLatitude { get { return new Degree(this.Points[0].Latitude).ToString(isLatitude: true, decimalPlaces: 2); } }
		public string Display_EndLatitude { get { return new Degree(this.Points[this.Points.Count - 1].Latitude).ToString(isLatitude: true, decimalPlaces: 2); } }
		public string Display_StartLongitude { get { return new Degree(this.Points[0].Longitude).ToString(isLatitude: false, decimalPlaces: 2); } }
		public string Display_EndLongitude { get { return new Degree(this.Points[this.Points.Count - 1].Longitude).ToString(isLatitude: false, decimalPlaces: 2); } }

		public string GetDisplay_StartAltitude(bool appendUnits, bool appendSpace = false){ return UnitConverter.ConvertToString(this.Points[0].y, appendUnits, appendSpace); }
		public string GetDisplay_EndAltitude(bool appendUnits, bool appendSpace = false){ return UnitConverter.ConvertToString(this.Points[this.Points.Count - 1].y, appendUnits, appendSpace); }

		public string Display_Duration { get { return this.GetTimespanFormattedDisplay(this.Duration); } }

		public string GetDisplay_TotalLength(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.Length3D, UnitConverter.LengthUnits.km_mi, "0.0", appendUnits, appendSpace); }
		public string GetDisplay_AscentLength(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.AscentLength3D, UnitConverter.LengthUnits.km_mi, "0.0", appendUnits, appendSpace); }
		public string GetDisplay_DescentLength(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.DescentLength3D, UnitConverter.LengthUnits.km_mi, "0.0", appendUnits, appendSpace); }

		public string GetDisplay_VerticalAscent(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.TotalAscent, appendUnits, appendSpace); }
		public string GetDisplay_VerticalDescent(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.TotalDescent, appendUnits, appendSpace); }
		public string GetDisplay_VerticalTotal(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.TotalAscent + this.TotalDescent, appendUnits, appendSpace); }

		// Default to not appending spaces as these get too large for the screen.
		public string GetDisplay_HorizontalTotal(bool appendUnits) { return UnitConverter.ConvertToString(this.AscentLength3D + this.DescentLength3D, UnitConverter.LengthUnits.km_mi, "0", appendUnits, appendSpaces: false); }

		public string GetDisplay_MaxSpeed(bool appendUnits) { return UnitConverter.ConvertToString(this.MaxSpeedDescent, UnitConverter.SpeedUnits.km_mi_perHour, "0.0", appendUnits, appendSpaces: false); }
		public string GetDisplay_MaxSpeedCorrected(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.MaxSpeedCorrectedDescent, UnitConverter.SpeedUnits.km_mi_perHour, "0.0", appendUnits, appendSpace); }
		public string GetDisplay_MaxGradient(bool appendUnits) { return this.MaxGradientDescent.ToString("F0") + (appendUnits ? " °" : string.Empty); }

		public string GetDisplay_AverageSpeed(bool appendUnits, bool appendSpace = false) { return UnitConverter.ConvertToString(this.AverageSpeedDescent, UnitConverter.SpeedUnits.km_mi_perHour, "0.0", appendUnits, appendSpace); }
		public string GetDisplay_AverageGradient(bool appendUnits) { return this.AverageGradientDescent.ToString("F0") + (appendUnits ? " °" : string.Empty); }

		/// <summary>
		/// The empty check is needed because GetMinAltitude reads Points[0] directly.
		/// </summary>
		public string GetDisplay_MaxAltitude(bool appendUnits, bool appendSpace = false) { return this.Points.Count < 1 ? string.Empty : UnitConverter.ConvertToString(this.MaxAltitude, appendUnits, appendSpace); }
		public string GetDisplay_MinAltitude(bool appendUnits, bool appendSpace = false) { return this.Points.Count < 1 ? string.Empty : UnitConverter.ConvertToString(this.MinAltitude, appendUnits, appendSpace); }
		#endregion

		private delegate float SegmentFunction(Vector3 distance);
		private delegate TimeSpan SegmentTimeFunction(Vector3 distance, TimeSpan elapsedTime);

		public TrackData ()
		{
			this.Points = new List<PointData>();
		}

		public TrackData(GPX1_1.gpxType gpx)
		{
			// Only the first track and its first segment are read. If there is no track or
			// segment, the first route is used, and with neither an exception is thrown.
			if (gpx.trk != null && gpx.trk[0].trkseg != null)
			{
				GPX1_1.trkType trk = gpx.trk[0];
				this.Name = trk.name;
				GPX1_1.trksegType trkSeg = trk.trkseg[0];
				if (trkSeg.trkpt != null)
				{
					this.Points = new List<PointData>();
					foreach (GPX1_1.wptType pt in trkSeg.trkpt)
					{
						// Latitude, longitude and elevation are cast to float, so precision beyond
						// float is lost.
						PointData point = new PointData((float)pt.lat, (float)pt.lon, (float)pt.ele, pt.time, true);
						this.Points.Add(point);
					}
				}
				else
				{
					Debug.LogWarning("No points found in track");
				}
			}
			else if (gpx.rte != null)
			{
				GPX1_1.rteType rte = gpx.rte[0];
				this.Points = new List<PointData>();
				foreach (GPX1_1.wptType pt in rte.rtept)
				{							
					PointData point = new PointData((float)pt.lat, (float)pt.lon, (float)pt.ele, pt.time, true);
					this.Points.Add(point);
				}
			}
			else
			{
				throw new Exception("No track data found");
			}
				
			// Writing the field directly pins the end time to the last point, so EndTime stops
			// falling back to the current time.
			this.StartTime = this.Points[0].Time;
			this.endTime = this.Points[this.Points.Count - 1].Time;
		}

		public TrackData(GPX1_0.gpx gpx)
		{
			// Same precedence as the GPX 1.1 constructor: first track's first segment, else first
			// route, else throw.
			if (gpx.trk != null && gpx.trk[0].trkseg != null)
			{
				GPX1_0.gpxTrk trk = gpx.trk[0];
				this.Name = trk.name;
				GPX1_0.gpxTrk.gpxTrkTrkseg trkSeg = trk.trkseg[0];
				this.Points = new List<PointData>();
				
				foreach (GPX1_0.gpxTrkTrksegTrkpt pt in trkSeg.trkpnt)
				{
					PointData point = new PointData((float)pt.lat, (float)pt.lon, (float)pt.ele, pt.time, true);
					this.Points.Add(point);
				}
			}
			else if (gpx.rte != null)
			{
				GPX1_0.gpxRte rte = gpx.rte[0];
				this.Points = new List<PointData>();

				foreach (GPX1_0.gpxRteRtept pt in rte.rtept)
				{
					PointData point = new PointData((float)pt.lat, (float)pt.lon, (float)pt.ele, pt.time, true);
					this.Points.Add(point);
				}
			}
			else
			{
				throw new Exception("No track data found");
			}
			
			this.StartTime = this.Points[0].Time;
			this.endTime = this.Points[this.Points.Count - 1].Time;
		}

		public TrackData(StreamReader csvFile, string name)
		{
			this.Name = name;
			this.Points = new List<PointData>();

			string line;
			// Each line is one point; the text after each "Lat:", "Lon:", "Alt:", "Acc:" and
			// "Time:" tag is taken as that value.
			while ((line = csvFile.ReadLine()) != null)
			{
				string[] items = line.Split(',');
				string latStr = items[0].Substring(items[0].IndexOf("Lat:") + 4);
				string lonStr;
				string altStr;
				string accStr;
				DateTime time = DateTime.Now;

				if (items.Length == 7)
				{
					int lonIndex = items[1].IndexOf("Lon:");
					int altIndex = items[1].IndexOf("Alt:");
					// In seven-field lines, longitude and altitude share the second field. For
					// "Lon:12.5 Alt:300", lonIndex is 0 and altIndex is 9, so the length is 9 - 0
					// - 5 = 4, which yields "12.5" and drops the separator before "Alt:".
					lonStr = items[1].Substring(lonIndex + 4, altIndex - lonIndex - 5);
					altStr = items[1].Substring(altIndex + 4);
					accStr = items[5].Substring(items[5].IndexOf("Acc:") + 4);
					time = DateTime.Parse(items[6].Substring(items[6].IndexOf("Time:") + 5));
				}
				else
				{
					// Lines with other field counts keep longitude, altitude, accuracy and time in
					// fields 1, 2, 6 and 7, so they need at least eight fields.
					lonStr = items[1].Substring(items[1].IndexOf("Lon:") + 4);
					altStr = items[2].Substring(items[2].IndexOf("Alt:") + 4);
					accStr = items[6].Substring(items[6].IndexOf("Acc:") + 4);
					time = DateTime.Parse(items[7].Substring(items[7].IndexOf("Time:") + 5));
				}
					
				// float.Parse and DateTime.Parse use the current culture, so the decimal separator
				// in the file must match it.
				PointData point = new PointData(
					float.Parse(latStr), 
					float.Parse(lonStr), 
					float.Parse(altStr), time, 
					float.Parse(accStr),
					true);
				
				this.Points.Add(point);
			}

			// Requires at least one parsed line; with none, indexing Points throws.
			this.StartTime = this.Points[0].Time;
			this.endTime = this.Points[this.Points.Count - 1].Time;
		}

		// Display
		// =========================================
		/// <summary>
		/// Measures the segments according to the delegate given.
		/// </summary>
		/// <returns>The segments.</returns>
		/// <param name="fun">Fun.</param>
		private float MeasureSegments(SegmentFunction fun)
		{
			// Applies fun to each difference between consecutive cached positions and sums the
			// results; fewer than two points gives 0.
			float dist = 0;
			for (int i = 1; i < this.UnityPoints.Count; ++i)
			{
				dist += fun(this.UnityPoints[i] - this.UnityPoints[i - 1]);
			}
			
			return dist;
		}
		
		private TimeSpan MeasureSegments(SegmentTimeFunction fun)
		{
			TimeSpan elapsedTime = new TimeSpan (0);
			// Loops over Points but indexes UnityPoints with the same i, relying on both lists
			// having equal length.
			for (int i = 1; i < this.Points.Count; ++i)
			{
				elapsedTime += fun(this.UnityPoints[i] - this.UnityPoints[i - 1], this.Points[i].Time - this.Points[i - 1].Time);
			}
			
			return elapsedTime;
		}

		private float GetMax(SegmentFunction func)
		{
			float max = 0;
			for (int i = 1; i < this.UnityPoints.Count; ++i)
			{
				max = Mathf.Max(max, func(this.UnityPoints[i] - this.UnityPoints[i - 1]));
			}
			
			return max;
		}
		
		private int GetMaxIndex(SegmentFunction func)
		{
			// The strict comparison keeps the earliest segment on ties; if no value exceeds 0,
			// index 0 is returned.
			float max = 0;
			int index = 0;
			for (int i = 1; i < this.UnityPoints.Count; ++i)
			{
				float val = func(this.UnityPoints[i] - this.UnityPoints[i - 1]);
				if (val > max)
				{
					max = val;
					index = i - 1;
				}
			}
			
			return index;
		}
		
		private float GetMaxSpeed()
		{
			float max = 0;
			for (int i = 1; i < this.Points.Count; ++i)
			{
				float mag = (this.UnityPoints[i] - this.UnityPoints[i - 1]).magnitude;
				float time = (float)(this.Points[i].Time - this.Points[i - 1].Time).TotalSeconds;
				float speed = mag / time;
				if (speed > max)
				{
					max = speed;
				}
			}
			
			return max;
		}
		
		/// <summary>
		/// Based on accuracy measurements
		/// </summary>
		/// <returns>The max speed corrected.</returns>
		private float GetMaxSpeedCorrected()
		{
			float max = 0;

			// The strict 15 pass starts from the result of the 50 pass, so it can only raise the
			// maximum, and the final value is never below the average descent speed.
			max = this.GetMaxCorrectedSpeedWithErrorThreshold(max, 50);
			max = this.GetMaxCorrectedSpeedWithErrorThreshold(max, 15);

			return Mathf.Max(max, this.AverageSpeedDescent);
		}

		/// <summary>
		/// According to the data I've observed, Samsung reports an accuracy of 5 - 25m generally, 
		/// however, it can often be recorded as 70 or even as 324467.
		/// </summary>
		/// <returns>The corrected speed with error threshold.</returns>
		/// <param name="max">Max.</param>
		/// <param name="threshold">Threshold.</param>
		private float GetMaxCorrectedSpeedWithErrorThreshold(float max, float threshold)
		{
			// Walks the points, keeping a reference point (prev and lastPointIndex) that moves
			// forward only when a new maximum is found.
			if (this.Points.Count <= 1)
			{
				return max;
			}

			PointData prev = this.Points[0];
			int lastPointIndex = 0;
			for (int i = 1; i < this.Points.Count; ++i)
			{
				PointData cur = this.Points[i];

				// A pair is used only if the two points' combined accuracy is below the threshold
				// and more time has passed than combined error / 5. For accuracies 5 and 5,
				// combined 10 passes the 15 threshold and the cutoff is 2 s; 40 units over 4 s
				// then gives speed 10.
				float combinedError = prev.HorizontalAccuracy + cur.HorizontalAccuracy;
				if (combinedError < threshold)
				{
					// We don't want to compare points that are too close
					// No acceptable accuracy can be guarenteed at this proximity.
					float cutoff = combinedError / 5.0f; 
					float elapsed = (float)(cur.Time - prev.Time).TotalSeconds;
					if (elapsed > cutoff)
					{
						float speed = (this.UnityPoints[i] - this.UnityPoints[lastPointIndex]).magnitude / elapsed;
						if (speed > max)
						{
							max = speed;
							prev = cur;
							lastPointIndex = i;
						}
					}
				}
			}
			
			return max;
		}
		
		private float GetMaxAltitude()
		{
			// Starts from 0, so the result is never below 0.
			float max = 0;
			for (int i = 0; i < this.Points.Count; ++i)
			{
				max = Mathf.Max(max, this.Points[i].y);
			}

			return max;
		}
		
		private float GetMinAltitude()
		{
			// Reads Points[0] first, so an empty list throws; the display getters check for this.
			float min = this.Points[0].y;
			for (int i = 0; i < this.Points.Count; ++i)
			{
				min = Mathf.Min(min, this.Points[i].y);
			}
			
			return min;
		}

		private void LoadUnityPoints()
		{
			// Copies each point's x, y and z in list order, keeping cache indexes aligned with
			// Points.
			this.unityPoints = new List<Vector3>();
			foreach (PointData pt in this.Points)
			{
				this.unityPoints.Add(new Vector3(pt.x, pt.y, pt.z));
			}
		}

		private string GetTimespanFormattedDisplay(TimeSpan timespan)
		{
			string tmStr = string.Format("{0:00}:{1:00}.{2}", timespan.Minutes, timespan.Seconds, (timespan.Milliseconds / 1000.0f).ToString("F1").Substring(2));

			if (timespan.Minutes > 60)
			{
				tmStr = string.Format("{0:00}:{1:00}:{2:00}", timespan.Hours, timespan.Minutes, timespan.Seconds);
			}

			// The returned text is hours, minutes and seconds of the span as two-digit fields;
			// whole days are not included.
			tmStr = string.Format("{0:00}:{1:00}:{2:00}", timespan.Hours, timespan.Minutes, timespan.Seconds);

			return tmStr;
		}

		/// <summary>
		/// Sends an email with a subject.
		/// </summary>
		/// <param name="to">To.</param>
		/// <param name="subject">Subject.</param>
		/// <param name="body">Body.</param>
		private void SendEmail(string to, string subject, string body)
		{
			// Opens a mailto URL, which hands the message to whatever mail handler the platform
			// provides.
			Application.OpenURL(string.Format( "mailto:{0}?subject={1}&body={2}", to, EscapeUrl(body), EscapeUrl(subject)));
		}
		
		private string EscapeUrl(string url)
		{
			return WWW.EscapeURL(url).Replace("+","%20");
		}

		public void AddPoint(PointData point)
		{
			// The cache is built before the point is added, so the point goes into it once.
			if (this.unityPoints == null)
			{
				this.LoadUnityPoints();
			}
			this.Points.Add(point);

			this.unityPoints.Add(point.Point);
		}

		public string DumpDisplayData()
		{
			// Needs a non-empty Points list because the latitude and longitude entries index the
			// first and last point.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(string.Format("Display_StartDate: {0}", Display_StartDate));
			sb.AppendLine(string.Format("Display_EndDate: {0}", Display_EndDate));
			sb.AppendLine(string.Format("Display_Day: {0}", Display_Day));
			sb.AppendLine(string.Format("Display_Month: {0}", Display_Month));
			sb.AppendLine(string.Format("Display_Year: {0}", Display_Year));
			sb.AppendLine(string.Format("Display_StartTime: {0}", Display_StartTime));
			sb.AppendLine(string.Format("Display_EndTime: {0}", Display_EndTime));
			sb.AppendLine(string.Format("Display_StartLatitude: {0}", Display_StartLatitude));
			sb.AppendLine(string.Format("Display_EndLatitude: {0}", Display_EndLatitude));
			sb.AppendLine(string.Format("Display_StartLongitude: {0}", Display_StartLongitude));
			sb.AppendLine(string.Format("Display_EndLongitude: {0}", Display_EndLongitude));
			sb.AppendLine(string.Format("Display_StartAltitude: {0}", GetDisplay_StartAltitude(false, false)));
			sb.AppendLine(string.Format("Display_EndAltitude: {0}", GetDisplay_EndAltitude(false, false)));
			sb.AppendLine(string.Format("Display_Duration: {0}", Display_Duration));
			sb.AppendLine(string.Format("Display_TotalLength: {0}", GetDisplay_TotalLength(false, false)));
			sb.AppendLine(string.Format("Display_AscentLength: {0}", GetDisplay_AscentLength(false, false)));
			sb.AppendLine(string.Format("Display_DescentLength: {0}", GetDisplay_DescentLength(false, false)));
			sb.AppendLine(string.Format("Display_VerticalAscent: {0}", GetDisplay_VerticalAscent(false, false)));
			sb.AppendLine(string.Format("Display_VerticalDescent: {0}", GetDisplay_VerticalDescent(false, false)));
			sb.AppendLine(string.Format("Display_MaxSpeed: {0}", GetDisplay_MaxSpeed(false)));
			sb.AppendLine(string.Format("Display_MaxGradient: {0}", GetDisplay_MaxGradient(false)));
			sb.AppendLine(string.Format("Display_AverageSpeed: {0}", GetDisplay_AverageSpeed(false, false)));
			sb.AppendLine(string.Format("Display_AverageGradient: {0}", GetDisplay_AverageGradient(false)));
			sb.AppendLine(string.Format("Display_MaxAltitude: {0}", GetDisplay_MaxAltitude(false, false)));
			sb.AppendLine(string.Format("Display_MinAltitude: {0}", GetDisplay_MinAltitude(false, false)));
			return sb.ToString();
		}

		public void DumpTrackData()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(string.Format("Name: {0}", this.Name));

			// Writes one line per point with its index, coordinates, accuracy and time, then sends
			// the text through SendEmail.
			for (int i = 0; i < this.Points.Count; ++i)
			{
				sb.AppendLine(string.Format("{8} - Lat: {0:F6}, Lon: {1:F6} Alt: {2:F1}, X: {3:F1}, Y: {4:F1}, Z: {5:F1}, Acc: {6}, Time: {7}", 
				                   Points[i].Latitude, Points[i].Longitude, Points[i].Altitude, Points[i].x, Points[i].z, Points[i].y, Points[i].HorizontalAccuracy, 
				                   Points[i].Time.ToString("HH:mm:ss"), i)
				              );
			}

			this.SendEmail("track.data@mail.example", sb.ToString(), "GPS Track Data");
		}

		public List<LineSegment3D> GetLineSegments()
		{
			List<LineSegment3D> segments = new List<LineSegment3D>();

			// Each segment is built from the current point and then the previous one, so there is
			// one fewer segment than there are points.
			for (int i = 1; i < this.UnityPoints.Count; ++i)
			{
				LineSegment3D seg = new LineSegment3D(this.UnityPoints[i], this.UnityPoints[i-1]);
				segments.Add(seg);
			}

			return segments;
		}

		public string GenerateGPX1_1()
		{
			// Builds the GPX 1.1 document by string concatenation; the track name is XML-escaped
			// and all points go into a single track segment.
			string finalGpx = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\" ?>\n";
			finalGpx += "<gpx creator=\"DALVOLIX\" version=\"1.1\"\n ";
			finalGpx += "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n ";
			finalGpx += "xmlns=\"http://www.topografix.com/GPX/1/1\"\n ";
			finalGpx += "xsi:schemaLocation=\"http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd\">\n";
			finalGpx += "<trk>\n";
			finalGpx += "<name>" + System.Security.SecurityElement.Escape(Name) + "</name>\n";
			finalGpx += "<trkseg>\n";
			
			foreach (var point in Points)
			{
				// Invariant culture keeps the decimal separator as '.' regardless of device
				// locale.
				finalGpx += "<trkpt lat=\"" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "\" lon=\"" + point.Longitude.ToString(CultureInfo.InvariantCulture) + "\">\n";
				finalGpx += "<ele>" + point.Altitude.ToString(CultureInfo.InvariantCulture) + "</ele>\n";
				// Points without a time are written as the minimum DateTimeOffset. Otherwise the
				// offset comes from the DateTime's Kind: local and unspecified times use the local
				// offset, and UTC times use zero.
				if (point.Time == DateTime.MinValue)
				{
					finalGpx += "<time>" + DateTimeOffset.MinValue.ToString("O") + "</time>\n";
				}
				else
				{
					finalGpx += "<time>" + (new DateTimeOffset(point.Time)).ToString("O") + "</time>\n";
				}
				finalGpx += "</trkpt>\n";
			}
			
			finalGpx += "</trkseg>\n";
			finalGpx += "</trk>\n";
			finalGpx += "</gpx>\n";

			Debug.Log("========= Generated GPX: \n" + finalGpx);

			return finalGpx;
		}
	}
}
