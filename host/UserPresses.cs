// The user's presses (--press: buttons of the OnGUI screens, objects shown, inputs, taps on the map), the walk the device's GPS reports (--gps) and the link the native app sends (--link).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The steps of --press (comma-separated; the option may be repeated) in turn, each once its target is there and a
	/// second (of real time) after the last, as a person would: NAME presses the button an OnGUI screen drew with that
	/// text, or clicks the shown object of that name (of a page shown first) as NGUI sends it; NAME=TEXT types TEXT into
	/// that input and submits it, or picks TEXT in that popup list, where NAME is an object's name or the text of the label
	/// shown in the input's row; map:X:Z taps the map at model X, Z (pressed over the ground there, released a frame
	/// later); a number waits that many seconds. --gps FILE: see Walk. With --link METHOD[:ARG] the app it is
	/// embedded in sends that deep link to TordeLorNative once it is up.
	/// </summary>
	public class UserPresses
	{
		readonly Queue<string> steps;
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		long lastAt;
		float waitUntil;
		bool tapping;
		string link;

		public UserPresses(Options options)
		{
			steps = new Queue<string>(options.Press.SelectMany(p => p.Split(',')));
			link = options.Link;
		}

		/// <summary>
		/// --gps: the device walks the track points of a GPX file (at the host's start): the first is its fix, the others are
		/// replayed as far apart as the file's times are (on average; a second without times), each fix reported at the
		/// clock's time.
		/// </summary>
		public static void Walk(string gpx)
		{
			var fixes = XDocument.Load(gpx).Descendants().Where(e => e.Name.LocalName == "trkpt").Select(Fix).ToList();
			Input.location.SetFix(fixes[0].latitude, fixes[0].longitude, fixes[0].altitude, fixes[0].horizontalAccuracy);
			Input.location.QueueFixes(fixes.Skip(1));
			if (fixes.Count > 1) Input.location.ReplayInterval = (float)(fixes[fixes.Count - 1].timestamp - fixes[0].timestamp) / (fixes.Count - 1);
			Scenes.Log("gps: " + fixes.Count + " fixes of " + gpx + ", one every " + Input.location.ReplayInterval + " s");
		}

		/// <summary>A track point as the device takes it (5 m accurate), timed by the file or a second after the last.</summary>
		static LocationInfo Fix(XElement point, int index)
		{
			var time = point.Elements().FirstOrDefault(e => e.Name.LocalName == "time");
			var ele = point.Elements().FirstOrDefault(e => e.Name.LocalName == "ele");
			double seconds = time != null ? (System.DateTime.Parse(time.Value, CultureInfo.InvariantCulture).ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds : 1700000000 + index;
			return new LocationInfo(float.Parse(point.Attribute("lat").Value, CultureInfo.InvariantCulture), float.Parse(point.Attribute("lon").Value, CultureInfo.InvariantCulture),
				ele != null ? float.Parse(ele.Value, CultureInfo.InvariantCulture) : 0f, 5f, 5f, seconds);
		}

		public void Act(IEnumerable<MenuControllerBase> shown)
		{
			var native = Object.FindObjectOfType<TordeLorNative>();
			if (link != null && native != null)
			{
				string[] parts = link.Split(':');
				Scenes.Log("native app: sending " + link + " at frame " + Time.frameCount);
				if (parts.Length > 1) native.SendMessage(parts[0], parts[1]);
				else native.SendMessage(parts[0]);
				link = null;
			}
			if (tapping)
			{
				TouchMap(false);
				tapping = false;
			}
			if (steps.Count == 0 || Time.time < waitUntil || clock.ElapsedMilliseconds - lastAt < 1000 || SceneLoader.Instance == null || SceneLoader.Instance.IsLaunchingScenes()) return;
			string step = steps.Peek();
			float seconds;
			if (float.TryParse(step, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				waitUntil = Time.time + seconds;
				steps.Dequeue();
				return;
			}
			if (step.StartsWith("map:"))
			{
				if (Terrascope.Instance == null || !TerrainFacade.Instance.IsHeightmapReady()) return;
				string[] xz = step.Substring(4).Split(':');
				float x = float.Parse(xz[0], CultureInfo.InvariantCulture), z = float.Parse(xz[1], CultureInfo.InvariantCulture);
				TouchMap(true, x, z);
				tapping = true;
				Pressed("tapping the map at " + x + ", " + z);
				return;
			}
			int equals = step.IndexOf('=');
			string name = equals < 0 ? step : step.Substring(0, equals);
			if (equals < 0 && GUI.Controls.Exists(c => c.kind == "Button" && c.text == name))
			{
				Pressed("pressing " + name);
				GUI.Press(name);
				return;
			}
			if (equals > 0 && GUI.Controls.Exists(c => c.kind == "Button" && c.text == name))
			{
				Pressed("typing beside " + step);
				TypeBeside(name, step.Substring(equals + 1));
				return;
			}
			// An object of a page shown first (the recorder's settings button is not the main menu's).
			var target = shown.SelectMany(p => p.MainMenuPanelGO.GetComponentsInChildren<Transform>()).Concat(Object.FindObjectsOfType<Transform>())
				.FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);
			if (target == null && equals > 0) target = Field(name);
			if (target == null) return;
			Pressed((equals < 0 ? "clicking " : "typing into ") + step);
			if (equals < 0)
			{
				User.Click(target.gameObject);
				return;
			}
			Type(target.gameObject, step.Substring(equals + 1));
		}

		/// <summary>The input or popup list of the shown row whose label shows this text (the digitiser's edit fields), or null.</summary>
		public static Transform Field(string label)
		{
			foreach (UILabel shown in Object.FindObjectsOfType<UILabel>())
			{
				if (shown.text != label || shown.transform.parent == null) continue;
				Component field = (Component)shown.transform.parent.GetComponentInChildren<UIInput>() ?? shown.transform.parent.GetComponentInChildren<UIPopupList>();
				if (field != null) return field.transform;
			}
			return null;
		}

		/// <summary>TEXT typed into the input and submitted, or picked in the popup list as the user picks it (its onChange runs).</summary>
		public static void Type(GameObject target, string text)
		{
			var list = target.GetComponent<UIPopupList>();
			if (list != null)
			{
				list.value = text;
				return;
			}
			var input = target.GetComponent<UIInput>();
			User.Type(input, text);
			input.Submit();
		}

		/// <summary>Types the text into the OnGUI text field on the row of the button of that text (the texts, split at ';', into its fields in the order drawn).</summary>
		public static void TypeBeside(string button, string text)
		{
			float y = GUI.Controls.Find(c => c.kind == "Button" && c.text == button).position.y;
			string[] texts = text.Split(';');
			var row = Enumerable.Range(0, GUI.Controls.Count).Where(i => GUI.Controls[i].kind == "TextField" && GUI.Controls[i].position.y == y).ToList();
			for (int i = 0; i < row.Count && i < texts.Length; i++) GUI.Type(row[i], texts[i]);
		}

		/// <summary>
		/// The finger put down on the map's ground at model x, z, or lifted: the mouse as the device reports it, the press as
		/// NGUI sends it to the map in the next frame, after the engine's mouse events (a symbol's collider under the finger
		/// takes the press first).
		/// </summary>
		public static void TouchMap(bool down, float x = 0f, float z = 0f)
		{
			if (down) Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, TerrainFacade.Instance.GetAltitude(x, z), z)));
			Input.SetMouseButton(0, down);
			System.Action press = null;
			press = () =>
			{
				Engine.FrameStarted -= press;
				Terrascope.Instance.SendMessage("OnPress", down);
			};
			Engine.FrameStarted += press;
		}

		void Pressed(string what)
		{
			steps.Dequeue();
			lastAt = clock.ElapsedMilliseconds;
			Scenes.Log("user: " + what + " at frame " + Time.frameCount);
		}
	}
}
