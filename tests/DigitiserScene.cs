// What the digitiser tests do in the host's dev map (their input and clicks), and a small in-process Atlas server answering it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AssemblyCSharp;
using LitJson;
using UnityEngine;

/// <summary>
/// The digitiser in the host's dev map (Host.SceneDigitiser, --digitiser), opened from the program's start over the
/// downloaded sample, and what a test does with it: the login typed into its dialog, its buttons and lists, clicks on
/// the map (the host's map touch, UserPresses.TouchMap, over the ground at a model point).
/// </summary>
public static class DigitiserScene
{
	static string s_Atlas;

	/// <summary>The app started with the digitiser and the sample's map opened in the season; atlasAddress is what the login dialog is given.</summary>
	public static ObjectDigitiser Load(TestWorld world, string atlasAddress, MapSeason season = MapSeason.Winter)
	{
		s_Atlas = atlasAddress.TrimEnd('/');
		MapApp.Start(world, new Host.Options { Downloaded = true, Digitiser = true });
		var area = MapApp.Area();
		area.Season = season;
		if (!MapApp.Open(area)) throw new Exception("the map did not open");
		return ObjectDigitiser.Instance;
	}

	/// <summary>Turns edit mode on and logs in through the dialog; the digitiser then loads the map from Atlas.</summary>
	public static void EditAndLogIn(ObjectDigitiser d)
	{
		d.EditModeToggle.value = true;
		LogIn(d);
	}

	/// <summary>Fills in (the Atlas and its path segment service under binnacle/) and confirms the login dialog once it shows.</summary>
	public static void LogIn(ObjectDigitiser d)
	{
		if (!MapScene.RunUntil(() => d.loginDialog.gameObject.activeSelf)) throw new Exception("no login dialog");
		Host.UserPresses.Type(d.loginDialog.atlasServerInput.gameObject, s_Atlas);
		Host.UserPresses.Type(d.loginDialog.binnacleServerInput.gameObject, s_Atlas + "/binnacle/");
		Host.UserPresses.Type(d.loginDialog.usernameInput.gameObject, "editor@example.org");
		Host.UserPresses.Type(d.loginDialog.passwordInput.gameObject, "secret");
		EventDelegate.Execute(d.loginDialog.okButton.onClick);
	}

	/// <summary>Presses one of the digitiser's buttons (New, Delete, Enter, Cancel, LoginToAtlas, LoadFromAtlas, SaveToAtlas, ExportGPX, SaveToDisk).</summary>
	public static void Press(ObjectDigitiser d, string button)
	{
		EventDelegate.Execute(d.GetComponentsInChildren<UIButton>(true).First(b => b.name == button).onClick);
	}

	/// <summary>Chooses feature and object type in the menu, as the user picks them from the lists.</summary>
	public static void Choose(ObjectDigitiser d, string feature, string type)
	{
		Host.UserPresses.Type(d.FeatureTypePopupList.gameObject, feature);
		Host.UserPresses.Type(d.ObjectTypePopupList.gameObject, type);
	}

	/// <summary>The name list entry of an object (its formatted name), for selecting it as the user does.</summary>
	public static void Select(ObjectDigitiser d, string name)
	{
		Host.UserPresses.Type(d.FeatureNamePopupList.gameObject, d.FeatureNamePopupList.items.First(i => i.Contains(name)));
	}

	/// <summary>A click on the map at a model point: the mouse pressed over it and released, as NGUI sends it to the map.</summary>
	public static void ClickAt(Vector3 model, bool shift = false)
	{
		DragFrom(model, shift);
		Release();
	}

	/// <summary>The mouse pressed over the ground at a model point and held.</summary>
	public static void DragFrom(Vector3 model, bool shift = false)
	{
		Input.SetKey(KeyCode.LeftShift, shift);
		Host.UserPresses.TouchMap(true, model.x, model.z);
		Engine.Tick(1f / 30f);
	}

	/// <summary>The held mouse moved over another model point.</summary>
	public static void DragTo(Vector3 model)
	{
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(model));
		Engine.Tick(1f / 30f);
	}

	public static void Release()
	{
		Host.UserPresses.TouchMap(false);
		Engine.Tick(1f / 30f);
		Input.SetKey(KeyCode.LeftShift, false);
	}

	/// <summary>Clicks the action button with this text among the selected object's actions.</summary>
	public static void Action(ObjectDigitiser d, string text)
	{
		var button = d.ActionButton.transform.parent.GetComponentsInChildren<UIButton>(true)
			.First(b => b != d.ActionButton && b.name == "Action-" + text);
		EventDelegate.Execute(button.onClick);
		Engine.Tick(1f / 30f);
	}

	/// <summary>A line drawn with "New line": the map clicked at each point, then "New line" again to end it.</summary>
	public static void DrawLine(ObjectDigitiser d, params Vector3[] points)
	{
		Action(d, "New line (L)");
		foreach (var point in points) ClickAt(point);
		Action(d, "New line (L)");
	}

	/// <summary>Types into (or picks in) the edit field of the row showing that name, as the user does (--press NAME=VALUE).</summary>
	public static void Field(string name, string value)
	{
		Host.UserPresses.Type(Host.UserPresses.Field(name).gameObject, value);
	}

	/// <summary>The digitiser's newest popup, or null.</summary>
	public static Popup LastPopup(ObjectDigitiser d)
	{
		var popups = d.PopupParent.GetComponentsInChildren<Popup>(true);
		return popups.Length == 0 ? null : popups[popups.Length - 1];
	}

	public static bool Popped(ObjectDigitiser d, string title)
	{
		var popup = LastPopup(d);
		return popup != null && popup.titleLabel.text == title;
	}

	public static Vector2 XZ(Vector3 p)
	{
		return new Vector2(p.x, p.z);
	}

	/// <summary>A point on the ground of the sample area.</summary>
	public static Vector3 Ground(float x, float z)
	{
		return new Vector3(x, TerrainFacade.Instance.GetAltitude(x, z), z);
	}

	/// <summary>[longitude, latitude, altitude] of a model point, as Atlas sends coordinates (always with a decimal point).</summary>
	public static string Coordinates(params Vector3[] model)
	{
		return "[" + string.Join(",", model.Select(p =>
		{
			var w = CoordinateGeometry.ModelToWorld(p);
			return "[" + D(w.Longitude) + "," + D(w.Latitude) + "," + D(w.Altitude) + "]";
		})) + "]";
	}

	static string D(double v)
	{
		string s = v.ToString("R", CultureInfo.InvariantCulture);
		return s.Contains('.') || s.Contains('E') ? s : s + ".0";
	}

	public const string kModeration = "\"moderation\":{\"content_moderation\":{\"state\":\"approved\",\"moderator\":{\"email\":\"m@example.org\"}},\"content_proofreading\":{\"state\":\"approved\",\"moderator\":{\"email\":\"m@example.org\"}}}";
}

/// <summary>
/// A small Atlas: POST sessions gives a token, GET maps lists the sample map, GET maps/7/KIND lists the
/// objects of a kind, POST KIND adds one (answering its new id), PUT KIND/ID replaces one and DELETE removes
/// it. What is stored is listed back as Atlas lists it: with its id, area, an approving moderator and the
/// lists the server keeps (contributors, tags, lifts). Every body received is kept by request line.
/// </summary>
public sealed class AtlasServer : IDisposable
{
	public const int kMapId = 7;
	public readonly Dictionary<string, string> Lists = new Dictionary<string, string>();
	public readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();
	/// <summary>A status to refuse a request line with (e.g. "PUT /api/v1/pistes/21"), or 0 to answer it.</summary>
	public Func<string, int> Refuse = line => 0;
	readonly LocalHttpServer server;
	int nextId = 500;

	public AtlasServer()
	{
		foreach (var kind in new[] { "zones", "labels", "points_of_interest", "lifts", "freerides", "pistes", "bikes", "hikes", "path_segments" })
			Lists[kind] = "[]";
		server = new LocalHttpServer(Handle);
	}

	public string Address { get { return server.Address; } }
	public List<string> Requests { get { return server.Requests; } }

	int Handle(string method, string path, string body, out string json, IDictionary<string, string> headers)
	{
		lock (Received) Received.Add(new KeyValuePair<string, string>(method + " " + path, body));
		json = "{}";
		int refused = Refuse(method + " " + path);
		if (refused != 0) return refused;
		if (!path.StartsWith("/api/v1/")) { json = "[]"; return 200; }
		string rest = path.Substring("/api/v1/".Length);
		if (method == "POST" && rest == "sessions") { json = "{\"token\":\"T0K3N\"}"; return 200; }
		if (method == "GET" && rest == "maps")
		{
			json = "[{\"id\":3,\"parse_id\":\"other\"},{\"id\":" + kMapId + ",\"parse_id\":\"" + Host.SampleArea.AreaId + "\",\"areas\":[{\"id\":11,\"name\":\"SampleValley\"}],\"area_of_interest\":{\"type\":\"Polygon\",\"coordinates\":[[[7.98,46.49],[8.06,46.49],[8.06,46.55],[7.98,46.55],[7.98,46.49]]]}}]";
			return 200;
		}
		string prefix = "maps/" + kMapId + "/";
		lock (Lists)
		{
			if (method == "GET" && rest.StartsWith(prefix))
			{
				string list;
				if (!Lists.TryGetValue(rest.Substring(prefix.Length), out list)) return 404;
				json = list;
				return 200;
			}
			string[] parts = rest.Split('/');
			if (!Lists.ContainsKey(parts[0])) return 404;
			if (method == "POST")
			{
				int id = nextId++;
				Store(parts[0], body, id);
				json = "{\"id\":" + id + "}";
				return 200;
			}
			if (method == "PUT") { Store(parts[0], body, int.Parse(parts[1])); return 200; }
			if (method == "DELETE") { Remove(parts[0], int.Parse(parts[1])); return 204; }
		}
		return 404;
	}

	void Store(string kind, string body, int id)
	{
		Remove(kind, id);
		var o = JsonMapper.ToObject(body);
		o["id"] = id;
		if (o.Keys.Contains("area_id")) o["area"] = JsonMapper.ToObject("{\"id\":" + (int)o["area_id"] + "}");
		else if (!o.Keys.Contains("area")) o["area"] = null;
		o["moderation"] = JsonMapper.ToObject("{" + DigitiserScene.kModeration + "}")["moderation"];
		foreach (var key in new[] { "contributors", "tags", "lifts" })
			if (!o.Keys.Contains(key)) o[key] = JsonMapper.ToObject("[]");
		foreach (var key in new[] { "geo_data", "topology_data" })
			if (!o.Keys.Contains(key)) o[key] = null;
		var list = JsonMapper.ToObject(Lists[kind]);
		list.Add(o);
		Lists[kind] = list.ToJson();
	}

	void Remove(string kind, int id)
	{
		var list = JsonMapper.ToObject(Lists[kind]);
		var kept = JsonMapper.ToObject("[]");
		for (int i = 0; i < list.Count; i++)
			if (!list[i].Keys.Contains("id") || !list[i]["id"].IsInt || (int)list[i]["id"] != id) kept.Add(list[i]);
		Lists[kind] = kept.ToJson();
	}

	/// <summary>The bodies received for a request line, e.g. "POST /api/v1/pistes".</summary>
	public List<string> Bodies(string requestLine)
	{
		lock (Received) return Received.Where(r => r.Key == requestLine).Select(r => r.Value).ToList();
	}

	public void Dispose()
	{
		server.Dispose();
	}
}
