// The user's taps in the map (--tap) and the walk the device's GPS reports (--gps), for runs that press the map's own parts.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// --tap takes comma-separated steps in turn once the map is shown: NAME (or a path such as PAGE/Panel/NAME) clicks
	/// the shown object of that name as NGUI sends a click, NAME=TEXT types TEXT into that input and submits it, and a
	/// number waits that many seconds. A step waits until its object is shown. --gps FILE gives the location service the
	/// track points of a GPX file: the first as its fix, the others replayed one a second while the GPS runs.
	/// </summary>
	public class UserTaps
	{
		readonly Queue<string> steps;
		float waitUntil;

		public UserTaps(Options options)
		{
			steps = new Queue<string>(options.Tap == null ? new string[0] : options.Tap.Split(','));
			if (options.Gps == null) return;
			var fixes = XDocument.Load(options.Gps).Descendants().Where(e => e.Name.LocalName == "trkpt").Select(Fix).ToList();
			Input.location.SetFix(fixes[0]);
			Input.location.QueueFixes(fixes.Skip(1));
			Scenes.Log("gps: " + fixes.Count + " fixes of " + options.Gps);
		}

		/// <summary>A track point as the device reports it (5 m accurate), timed by the file or a second after the last.</summary>
		static LocationInfo Fix(XElement point, int index)
		{
			var time = point.Elements().FirstOrDefault(e => e.Name.LocalName == "time");
			var ele = point.Elements().FirstOrDefault(e => e.Name.LocalName == "ele");
			double seconds = time != null ? (System.DateTime.Parse(time.Value, CultureInfo.InvariantCulture).ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds : 1700000000 + index;
			return new LocationInfo(float.Parse(point.Attribute("lat").Value, CultureInfo.InvariantCulture), float.Parse(point.Attribute("lon").Value, CultureInfo.InvariantCulture),
				ele != null ? float.Parse(ele.Value, CultureInfo.InvariantCulture) : 0f, 5f, 5f, seconds);
		}

		public void Act()
		{
			if (steps.Count == 0 || Time.time < waitUntil || !MapShown()) return;
			string step = steps.Peek();
			float seconds;
			if (float.TryParse(step, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				waitUntil = Time.time + seconds;
				steps.Dequeue();
				return;
			}
			int equals = step.IndexOf('=');
			GameObject target = GameObject.Find(equals < 0 ? step : step.Substring(0, equals));
			if (target == null) return;
			steps.Dequeue();
			Scenes.Log("tap: " + step + " at frame " + Time.frameCount);
			if (equals < 0)
			{
				target.SendMessage("OnClick");
				return;
			}
			var input = target.GetComponent<UIInput>();
			input.isSelected = true;
			input.value = "";
			input.Insert(step.Substring(equals + 1));
			input.RemoveFocus();
			input.Submit();
		}

		static bool MapShown()
		{
			return Object.FindObjectOfType<FMMapUIController>() != null && TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady()
				&& !SceneLoader.Instance.IsLaunchingScenes();
		}
	}
}
