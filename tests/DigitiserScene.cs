// The digitiser's part of the map scene for the digitiser tests, and a small in-process Atlas server answering it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AssemblyCSharp;
using Host;
using LitJson;
using UnityEngine;

/// <summary>
/// The ObjectDigitiser as the map scene holds it: its menu (edit toggle, feature/object/name lists, New and
/// Delete), the Atlas login dialog, the edit field and action button panels with their hidden row templates,
/// the popup prefab and the loading screen. Clicks on the map reach it through Terrascope's OnPress, as NGUI
/// sends them; a test points the mouse at a model point first.
/// </summary>
public static class DigitiserScene
{
	public const string kAreaId = "SampleAreaId";

	/// <summary>The map scene over the sample area with its objects, the digitiser, the chosen area and the Atlas address in the settings.</summary>
	public static ObjectDigitiser Load(TestWorld world, string atlasAddress, MapSeason season = MapSeason.Winter)
	{
		PlayerPrefs.SetString("AtlasLoginDialog.AtlasServer", atlasAddress.TrimEnd('/'));
		PlayerPrefs.SetString("AtlasLoginDialog.BinnacleServer", atlasAddress + "binnacle/");
		ObjectDigitiser digitiser = null;
		MapScene.Load(world, () =>
		{
			var managers = new GameObject("Managers");
			managers.AddComponent<FPManager>();
			managers.AddComponent<DisplayManager>();
			managers.AddComponent<PlatformSettings>();
			var main = managers.AddComponent<UIMainController>();
			main.chosenArea = new FPArea { Id = kAreaId, Country = "Sampleland", Name = "SampleValley", Season = season };
			UnityEngine.Object.FindObjectOfType<PeopleManager>().CreateGPSMarker = true;
			digitiser = Build();
		});
		// The editor's own data folder ("DALVOLIX Data" two levels above the project's Assets) in the test's folder.
		Application.dataPath = System.IO.Path.Combine(world.Folder, "project", "Assets");
		AssetManager.Instance.ResetLocalPath();
		// The editor starts once the map has built its objects.
		if (!MapScene.RunUntil(() => Terrascope.Instance.LabelManager.ManagedLabels.Count > 0 && Terrascope.Instance.LiftManager.Lifts.Any()))
			throw new Exception("the map objects did not load");
		return digitiser;
	}

	static ObjectDigitiser Build()
	{
		var root = Make.Go("ObjectDigitiser");
		var popups = Make.Go("Popups", root);
		var popupPrefab = Make.Go("PopupPrefab", root);
		popupPrefab.AddComponent<UIPanel>();
		var popup = popupPrefab.AddComponent<Popup>();
		popup.titleLabel = Make.Label(popupPrefab, "Title");
		popup.label = Make.Label(popupPrefab, "Text");
		popupPrefab.SetActive(false);

		var menu = Make.Go("Menu", root);
		var login = Make.Child<AtlasLoginDialog>(root, "AtlasLoginDialog");
		login.atlasServerInput = Make.Input(login.gameObject, "AtlasServer");
		login.binnacleServerInput = Make.Input(login.gameObject, "BinnacleServer");
		login.usernameInput = Make.Input(login.gameObject, "Username");
		login.passwordInput = Make.Input(login.gameObject, "Password");
		login.okButton = Make.Button(login.gameObject, "OK");
		login.cancelButton = Make.Button(login.gameObject, "Cancel");
		login.statusLabel = Make.Label(login.gameObject, "Status");
		login.gameObject.SetActive(false);

		var d = root.AddComponent<ObjectDigitiser>();
		d.LineMaterial = Make.Material("DigitiserLine");
		d.EditModeToggle = Make.Child<UIToggle>(root, "EditMode");
		d.MenuContainer = menu;
		d.FeatureTypePopupList = Make.Child<UIPopupList>(menu, "FeatureType");
		d.FeatureTypePopupList.items = new List<string> { "-", "Point", "Line", "Area" };
		d.ObjectTypePopupList = Make.Child<UIPopupList>(menu, "ObjectType");
		d.FeatureNamePopupList = Make.Child<UIScrollablePopupList>(menu, "FeatureName");
		d.SelectedObjectPanel = Make.Go("SelectedObject", menu);
		d.NewButton = Make.Button(menu, "New");
		d.DeleteButton = Make.Button(d.SelectedObjectPanel, "Delete");
		d.LoadingScreen = Make.Go("Loading", root);
		d.LoadingScreenLabel = Make.Label(d.LoadingScreen, "Label");
		d.loginDialog = login;
		d.ImportToAtlasButton = Make.Go("ImportToAtlas", menu);
		d.saveToDiskButton = Make.Go("SaveToDisk", menu);
		d.PointMarkerPrefab = Make.Quad("PointMarker", root);
		d.PointMarkerPrefab.SetActive(false);
		d.GoPointMarkers = Make.Go("PointMarkers");
		d.PopupPrefab = popupPrefab;
		d.PopupParent = popups.transform;

		d.EditFields = Panel(d.SelectedObjectPanel, "EditFields");
		var fields = d.EditFields.table.gameObject;
		d.InputText = Row(fields, "InputText", r => r.TextInput = Make.Input(r.gameObject, "Input"));
		d.InputToggle = Row(fields, "InputToggle", r => r.ToggleInput = Make.Child<UIToggle>(r.gameObject, "Input"));
		d.InputList = Row(fields, "InputList", r => r.ListInput = Make.Child<UIPopupList>(r.gameObject, "Input"));
		d.ActionButtons = Panel(d.SelectedObjectPanel, "ActionButtons");
		d.ActionButton = Make.Button(d.ActionButtons.table.gameObject, "ActionButton");
		Make.Label(d.ActionButton.gameObject, "Label");
		d.ActionButton.gameObject.SetActive(false);
		Serialized.Fill(root);
		return d;
	}

	static AutoSizeDialog Panel(GameObject parent, string name)
	{
		var dialog = Make.Child<AutoSizeDialog>(parent, name);
		dialog.background = Make.Widget(dialog.gameObject, "Background");
		dialog.table = Make.Child<UITable>(dialog.gameObject, "Table");
		return dialog;
	}

	static DigitiserInput Row(GameObject table, string name, Action<DigitiserInput> input)
	{
		var row = Make.Child<DigitiserInput>(table, name);
		row.Label = Make.Label(row.gameObject, "Label");
		input(row);
		row.gameObject.SetActive(false);
		return row;
	}

	/// <summary>Turns edit mode on and logs in through the dialog; the digitiser then loads the map from Atlas.</summary>
	public static void EditAndLogIn(ObjectDigitiser d)
	{
		d.EditModeToggle.value = true;
		LogIn(d);
	}

	/// <summary>Fills in and confirms the login dialog once it shows.</summary>
	public static void LogIn(ObjectDigitiser d)
	{
		if (!MapScene.RunUntil(() => d.loginDialog.gameObject.activeSelf)) throw new Exception("no login dialog");
		d.loginDialog.usernameInput.value = "editor@example.org";
		d.loginDialog.passwordInput.value = "secret";
		EventDelegate.Execute(d.loginDialog.okButton.onClick);
	}

	/// <summary>Chooses feature and object type in the menu, as the user picks them from the lists.</summary>
	public static void Choose(ObjectDigitiser d, string feature, string type)
	{
		d.FeatureTypePopupList.value = feature;
		d.ObjectTypePopupList.value = type;
	}

	/// <summary>The name list entry of an object (its formatted name), for selecting it as the user does.</summary>
	public static void Select(ObjectDigitiser d, string name)
	{
		d.FeatureNamePopupList.value = d.FeatureNamePopupList.items.First(i => i.Contains(name));
	}

	/// <summary>A click on the map at a model point: the mouse pressed over it and released, as NGUI sends it to the map.</summary>
	public static void ClickAt(Vector3 model, bool shift = false)
	{
		DragFrom(model, shift);
		Release();
	}

	/// <summary>The mouse pressed over a model point and held.</summary>
	public static void DragFrom(Vector3 model, bool shift = false)
	{
		Input.SetKey(KeyCode.LeftShift, shift);
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(model));
		Input.SetMouseButton(0, true);
		Terrascope.Instance.SendMessage("OnPress", true);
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
		Input.SetMouseButton(0, false);
		Terrascope.Instance.SendMessage("OnPress", false);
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

	/// <summary>Sets an edit field's input, as typed into the panel.</summary>
	public static void Field(ObjectDigitiser d, string name, string value)
	{
		var field = d.SelectedObjectData.First(f => f.Name == name);
		if (field.Input.TextInput != null) field.Input.TextInput.value = value;
		else field.Input.ListInput.value = value;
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
			json = "[{\"id\":3,\"parse_id\":\"other\"},{\"id\":" + kMapId + ",\"parse_id\":\"" + DigitiserScene.kAreaId + "\",\"areas\":[{\"id\":11,\"name\":\"SampleValley\"}],\"area_of_interest\":{\"type\":\"Polygon\",\"coordinates\":[[[7.98,46.49],[8.06,46.49],[8.06,46.55],[7.98,46.55],[7.98,46.49]]]}}]";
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
