// The scenes and Resources prefabs the code loads by name, each built in code from the project's own components.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The registry: scene names as the ApplicationInfo prefab lists them (Prefabs.ApplicationInfo), each a
	/// function of one of the Scene*.cs files.
	/// </summary>
	public static class Scenes
	{
		/// <summary>The first scene: the one that holds SceneLoader and ApplicationController (sharedScenes[0]).</summary>
		public const string First = "Startup";
		public const string Shared = "Shared";
		public const string DownloadData = "DownloadData";
		public const string DownloadDataUI = "DownloadDataUI";
		public const string Map = "Map";
		public const string MapUI = "MapUI";

		static bool s_Logging;

		public static void Register(Options options)
		{
			// The first scene is also the download-data main scene the code takes as loaded at app start
			// (SceneLoader.LaunchDownloadDataScenes(appStart: true) loads only downloadDataScenes[1..]).
			Engine.RegisterScene(First, () => { SceneStartup.Build(options); SceneDownloadData.BuildMain(options); });
			Engine.RegisterScene(Shared, () => SceneShared.Build(options));
			Engine.RegisterScene(DownloadData, () => SceneDownloadData.BuildMain(options));
			Engine.RegisterScene(DownloadDataUI, () => SceneDownloadData.BuildUI(options));
			Engine.RegisterScene(Map, () => SceneMap.Build(options));
			Engine.RegisterScene(MapUI, () => SceneMap.BuildUI(options));
			SceneViewer.Register(options);
			SceneHarness.Register(options);
			Prefabs.Register(options);
			// The engine keeps its handlers for the process: a second run in it (a test's) logs through the first one's.
			if (s_Logging) return;
			s_Logging = true;
			Engine.SceneLoaded += (name, index, additive) =>
				Log("scene " + name + (additive ? " loaded additively" : " loaded") + " at frame " + Time.frameCount
					+ " (" + Time.realtimeSinceStartup.ToString("0.0", CultureInfo.InvariantCulture) + " s)");
		}

		public static void Log(string text)
		{
			Console.WriteLine("host: " + text);
		}
	}

	/// <summary>Small helpers to put GameObjects and widgets together as a scene file would.</summary>
	public static class Make
	{
		public static GameObject Go(string name, GameObject parent = null)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>A child object carrying one component.</summary>
		public static T Child<T>(GameObject parent, string name) where T : Component
		{
			return Go(name, parent).AddComponent<T>();
		}

		public static UILabel Label(GameObject parent, string name) { return Child<UILabel>(parent, name); }
		public static UISprite Sprite(GameObject parent, string name) { return Child<UISprite>(parent, name); }
		public static UIWidget Widget(GameObject parent, string name) { return Child<UIWidget>(parent, name); }
		public static UIPanel Panel(GameObject parent, string name) { return Child<UIPanel>(parent, name); }
		public static UIButton Button(GameObject parent, string name) { return Child<UIButton>(parent, name); }

		/// <summary>A UIButton on an object the scene already holds, its click calling the target's handler as NGUI does.</summary>
		public static void OnClick(GameObject button, MonoBehaviour target, string handler)
		{
			button.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, handler));
		}
		public static UIInput Input(GameObject parent, string name)
		{
			var input = Child<UIInput>(parent, name);
			input.label = Label(input.gameObject, "Label");
			return input;
		}

		/// <summary>
		/// A page: the controller on the object, its panel in a child "Panel" (MainMenuPanelGO, hidden until the
		/// page is shown) with a "Background" widget, as MenuControllerBase looks for them.
		/// </summary>
		public static T Menu<T>(GameObject parent, string name) where T : MenuControllerBase
		{
			return (T)Menu(typeof(T), parent, name);
		}

		public static MenuControllerBase Menu(Type type, GameObject parent, string name)
		{
			var go = Go(name, parent);
			var panel = Panel(go, "Panel");
			var background = Widget(panel.gameObject, "Background");
			panel.gameObject.SetActive(false);
			var menu = (MenuControllerBase)go.AddComponent(type);
			menu.MainMenuPanelGO = panel.gameObject;
			menu.canvasAreaSprite = background;
			var controller = menu as MenuController;
			if (controller != null) controller.mainPanel = panel;
			return menu;
		}

		/// <summary>The object under a page's panel where its widgets go.</summary>
		public static GameObject Content(MenuControllerBase menu) { return menu.MainMenuPanelGO; }

		/// <summary>
		/// Sets every inspector reference of c that the scene code left empty, as the scene file would have:
		/// a child object (GameObject, Transform), a child with the component, a page for a menu type, blank
		/// materials and textures. Fields hidden from the inspector are left to the code. Pages and the
		/// project's components made here are wired in turn while depth > 0.
		/// </summary>
		public static void Wire(Component c, int depth)
		{
			var holder = c is MenuControllerBase page ? page.MainMenuPanelGO : c.gameObject;
			for (Type t = c.GetType(); t != null && t != typeof(MenuController) && t != typeof(MenuControllerBase) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.GetCustomAttribute<HideInInspector>() != null) continue;
					if (f.GetValue(c) as UnityEngine.Object != null) continue;
					Type ft = f.FieldType;
					object value = null;
					Component made = null;
					if (ft == typeof(GameObject)) value = Go(f.Name, holder);
					else if (ft == typeof(Transform)) value = Go(f.Name, holder).transform;
					else if (ft == typeof(Material)) value = Material(f.Name);
					else if (ft == typeof(Texture) || ft == typeof(Texture2D)) value = Blank(f.Name);
					else if (ft.IsAbstract || !typeof(Component).IsAssignableFrom(ft)) continue;
					else if (typeof(MenuControllerBase).IsAssignableFrom(ft)) value = made = Menu(ft, c.gameObject, f.Name);
					else value = made = Go(f.Name, holder).AddComponent(ft);
					f.SetValue(c, value);
					if (made != null && depth > 0 && made.GetType().Assembly == typeof(CurrentApplicationInfo).Assembly) Wire(made, depth - 1);
				}
			}
		}

		/// <summary>Blank materials and textures for every empty material or texture slot of the component.</summary>
		public static void Art(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.GetCustomAttribute<HideInInspector>() != null || f.GetValue(c) as UnityEngine.Object != null) continue;
				if (f.FieldType == typeof(Material)) f.SetValue(c, Material(f.Name));
				else if (f.FieldType == typeof(Texture) || f.FieldType == typeof(Texture2D)) f.SetValue(c, Blank(f.Name));
			}
		}

		/// <summary>A flat mesh object with a renderer and a blank material (the primitives have no mesh here).</summary>
		public static GameObject Quad(string name, GameObject parent = null)
		{
			var go = Go(name, parent);
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
			go.AddComponent<MeshRenderer>().sharedMaterial = Material(name);
			return go;
		}

		/// <summary>A blank texture standing for missing art.</summary>
		public static Texture2D Blank(string name)
		{
			var t = new Texture2D(4, 4);
			t.name = name;
			return t;
		}

		/// <summary>A material standing for one of the project's (named for the log; the shader is a blank).</summary>
		public static Material Material(string name)
		{
			var m = new Material(Shader.Find("Unlit/Texture"));
			m.name = name;
			return m;
		}
	}
}
