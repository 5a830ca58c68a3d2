// Stand-in for the Unity engine: the frame loop, the scene and prefab registry, and the host's controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>What the engine itself does between the scripts: the host and the tests drive it.</summary>
	public static class Engine
	{
		// ---- state ----
		internal static bool s_BuildingAsset;
		internal static int s_CurrentSceneIndex;
		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<Transform> s_Roots = new List<Transform>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();
		static int s_DeferDepth;
		static readonly List<GameObject> s_Deferred = new List<GameObject>();
		static bool s_InTick;
		static bool s_QuitSent;

		static readonly List<string> s_SceneNames = new List<string>();
		static readonly Dictionary<string, Action> s_SceneBuilds = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<GameObject>> s_PrefabBuilds = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		class PendingLoad
		{
			public int index;
			public bool additive;
			public AsyncOperation op;
		}

		/// <summary>Where Debug writes (the console by default; null for silence).</summary>
		public static TextWriter Log = Console.Out;

		/// <summary>Set by Application.Quit: the host stops its loop.</summary>
		public static bool QuitRequested { get; set; }

		/// <summary>The name of the scene loaded last (not additively).</summary>
		public static string LoadedSceneName { get; private set; } = "";
		public static int LoadedSceneIndex { get; private set; } = -1;

		/// <summary>Raised after a scene was built (name, index, additive).</summary>
		public static event Action<string, int, bool> SceneLoaded;

		// ---- registry ----

		/// <summary>A scene: its index is the order of registration; build creates its objects.</summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!s_SceneBuilds.ContainsKey(name)) s_SceneNames.Add(name);
			s_SceneBuilds[name] = build;
		}

		/// <summary>A prefab that Resources.Load gives for this path; built once, inactive, out of the scene.</summary>
		public static void RegisterPrefab(string resourcesPath, Func<GameObject> create)
		{
			s_PrefabBuilds[Normalize(resourcesPath)] = create;
			s_Prefabs.Remove(Normalize(resourcesPath));
		}

		static string Normalize(string path) { return path.Replace('\\', '/').Trim('/'); }

		internal static bool HasPrefab(string path) { return s_PrefabBuilds.ContainsKey(Normalize(path)); }

		internal static GameObject GetPrefab(string path)
		{
			path = Normalize(path);
			GameObject go;
			if (s_Prefabs.TryGetValue(path, out go) && go != null) return go;
			Func<GameObject> create;
			if (!s_PrefabBuilds.TryGetValue(path, out create)) return null;
			bool was = s_BuildingAsset;
			s_BuildingAsset = true;
			try
			{
				go = create();
			}
			finally
			{
				s_BuildingAsset = was;
			}
			if (go != null) MarkAsset(go);
			s_Prefabs[path] = go;
			return go;
		}

		static void MarkAsset(GameObject go)
		{
			if (!go.m_IsAsset && go.transform.parent == null) s_Roots.Remove(go.transform);
			go.m_IsAsset = true;
			foreach (Transform c in go.transform.m_Children) MarkAsset(c.gameObject);
		}

		/// <summary>Forgets every registered scene and prefab.</summary>
		public static void ClearRegistry()
		{
			s_SceneNames.Clear();
			s_SceneBuilds.Clear();
			s_PrefabBuilds.Clear();
			s_Prefabs.Clear();
		}

		/// <summary>Destroys every object and clears pending work and time (for tests); the registry stays.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
			s_GameObjects.Clear();
			s_Roots.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroys.Clear();
			s_PendingLoads.Clear();
			s_Deferred.Clear();
			s_Prefabs.Clear();
			s_DeferDepth = 0;
			s_LoadDepth = 0;
			s_InTick = false;
			s_QuitSent = false;
			s_BuildingAsset = false;
			s_CurrentSceneIndex = 0;
			QuitRequested = false;
			LoadedSceneName = "";
			LoadedSceneIndex = -1;
			Time.Reset();
			Input.Reset();
			GUI.Reset();
		}

		// ---- objects ----

		internal static void RegisterGameObject(GameObject go)
		{
			s_GameObjects.Add(go);
			if (!go.m_IsAsset) s_Roots.Add(go.transform);
			if (s_DeferDepth > 0) s_Deferred.Add(go);
		}

		internal static void RootRemoved(GameObject go)
		{
			int i = s_Roots.LastIndexOf(go.transform);
			if (i >= 0) s_Roots.RemoveAt(i);
		}

		internal static void RootAdded(GameObject go) { if (!go.m_IsAsset && !go.m_Destroyed) s_Roots.Add(go.transform); }

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
				if (!go.m_Destroyed && !go.m_IsAsset) yield return go;
		}

		internal static IEnumerable<Object> LiveObjectsOfType(Type type, bool all)
		{
			if (!typeof(Object).IsAssignableFrom(type) && !type.IsInterface) yield break;
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed) continue;
				if (!all && !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) { yield return go; continue; }
				foreach (Component c in go.m_Components.ToArray())
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static Component CreateComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException("AddComponent: '" + type + "' is not a component type");
			foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
			{
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && go.GetComponent(req) == null) go.AddComponent(req);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			return c;
		}

		internal static void ComponentAdded(Component c, bool lifecycle)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			s_Behaviours.Add(mb);
			if (!lifecycle) return;
			if (s_DeferDepth > 0) { s_Deferred.Add(c.gameObject); return; }
			if (c.gameObject.activeInHierarchy) AwakeAndEnable(mb);
		}

		static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Call(mb, "Awake");
			}
			if (mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
			if (mb.m_Enabled && !mb.m_EnableCalled)
			{
				mb.m_EnableCalled = true;
				Messages.Call(mb, "OnEnable");
			}
		}

		/// <summary>The object became active in the hierarchy: Awake (once) and OnEnable down the tree.</summary>
		internal static void Activate(GameObject go)
		{
			if (s_DeferDepth > 0) { s_Deferred.Add(go); return; }
			ActivateTree(go);
		}

		static void ActivateTree(GameObject go)
		{
			if (go.m_Destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb) AwakeAndEnable(mb);
				if (!go.activeInHierarchy) return;
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				ActivateTree(child.gameObject);
		}

		/// <summary>The object became inactive: OnDisable down the tree, coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb)) continue;
				StopCoroutines(mb, x => true);
				if (mb.m_EnableCalled)
				{
					mb.m_EnableCalled = false;
					Messages.Call(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				Deactivate(child.gameObject);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_Destroyed || mb.m_GameObject == null) return;
			if (s_DeferDepth > 0) { s_Deferred.Add(mb.m_GameObject); return; }
			if (!mb.m_GameObject.activeInHierarchy || !mb.m_Awoken) return;
			if (mb.m_Enabled && !mb.m_EnableCalled)
			{
				mb.m_EnableCalled = true;
				Messages.Call(mb, "OnEnable");
			}
			else if (!mb.m_Enabled && mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				Messages.Call(mb, "OnDisable");
			}
		}

		internal static void BeginDefer() { s_DeferDepth++; }

		internal static void DeferActivation(GameObject go) { s_Deferred.Add(go); }

		internal static void EndDefer()
		{
			if (--s_DeferDepth > 0) return;
			while (s_Deferred.Count > 0 && s_DeferDepth == 0)
			{
				GameObject[] list = s_Deferred.ToArray();
				s_Deferred.Clear();
				foreach (GameObject go in list) ActivateTree(go);
			}
		}

		/// <summary>Runs build with Awake/OnEnable held back until it returns, as a scene load does
		/// (so the fields it sets are in place before Awake).</summary>
		public static void Build(Action build)
		{
			BeginDefer();
			try
			{
				build();
			}
			finally
			{
				EndDefer();
			}
		}

		// ---- destroying ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				SendDestroy(go);
				RemoveTree(go);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				s_DestroyedSinceCompact++;
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
				return;
			}
			if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb, x => true);
					CancelInvokes(mb, null);
					if (mb.m_EnableCalled)
					{
						mb.m_EnableCalled = false;
						Messages.Call(mb, "OnDisable");
					}
					if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
					s_DestroyedSinceCompact++;
				}
				if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
				c.OnDestroyInternal();
				return;
			}
			if (obj is ScriptableObject) Messages.Call(obj, "OnDestroy");
			obj.OnDestroyInternal();
		}

		static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
					Messages.Call(mb, "OnDestroy");
			foreach (Transform child in go.transform.m_Children.ToArray())
				SendDestroy(child.gameObject);
		}

		static void RemoveTree(GameObject go)
		{
			foreach (Transform child in go.transform.m_Children.ToArray())
				RemoveTree(child.gameObject);
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb, x => true);
					CancelInvokes(mb, null);
				}
				c.OnDestroyInternal();
			}
			go.OnDestroyInternal();
		}

		static int s_DestroyedSinceCompact;

		/// <summary>Drops destroyed objects from the engine's lists (done in bulk: destroying is frequent).</summary>
		static void Compact()
		{
			if (s_DestroyedSinceCompact == 0) return;
			s_DestroyedSinceCompact = 0;
			s_GameObjects.RemoveAll(go => go.m_Destroyed);
			s_Roots.RemoveAll(t => t.m_Destroyed);
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
		}

		static void ProcessDestroys()
		{
			if (s_PendingDestroys.Count == 0) return;
			List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
			for (int i = 0; i < s_PendingDestroys.Count; i++)
			{
				if (s_PendingDestroys[i].Value <= Time.time)
				{
					due.Add(s_PendingDestroys[i]);
					s_PendingDestroys.RemoveAt(i);
					i--;
				}
			}
			foreach (var d in due) DestroyNow(d.Key);
		}

		// ---- coroutines and invokes ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(owner, routine, methodName);
			s_Coroutines.Add(c);
			c.Step();
			if (c.m_Done) s_Coroutines.Remove(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			for (int i = s_Coroutines.Count - 1; i >= 0; i--)
			{
				Coroutine c = s_Coroutines[i];
				if (ReferenceEquals(c.m_Owner, owner) && match(c))
				{
					c.m_Done = true;
					s_Coroutines.RemoveAt(i);
				}
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				if (c.m_Owner.m_Destroyed || c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.activeInHierarchy)
				{
					c.m_Done = true;
					continue;
				}
				if (c.Ready(endOfFrame)) c.Step();
			}
			// a coroutine waiting on one that finished in this pass goes on in the same frame
			for (int pass = 0; pass < 8; pass++)
			{
				bool any = false;
				foreach (Coroutine c in s_Coroutines.ToArray())
				{
					if (c.WaitsOnFinishedCoroutine && c.Ready(endOfFrame))
					{
						c.Step();
						any = true;
					}
				}
				if (!any) break;
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e)) continue;
				if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
				if (e.time > Time.time) continue;
				if (e.repeat < 0f) s_Invokes.Remove(e);
				else e.time += Mathf.Max(e.repeat, 0.0001f);
				MethodInfo m = Messages.FindMethod(e.owner.GetType(), e.method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
					s_Invokes.Remove(e);
					continue;
				}
				object r = Messages.Invoke(m, e.owner, null);
				if (r is IEnumerator en && e.owner.isActiveAndEnabled) StartCoroutine(e.owner, en, e.method);
			}
		}

		// ---- the frame ----

		static void RunStarts()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || mb.m_Destroyed || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					any = true;
					object r = Messages.Call(mb, "Start");
					if (r is IEnumerator e && !mb.m_Destroyed && mb.isActiveAndEnabled) StartCoroutine(mb, e, "Start");
				}
				if (!any) break;
			}
		}

		static void CallAll(string method)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
				MethodInfo m = Messages.FindMethod(mb.GetType(), method, 0);
				if (m != null) Messages.Invoke(m, mb, null);
			}
		}

		/// <summary>Sends a message to every active script (e.g. OnApplicationPause, OnApplicationFocus).</summary>
		public static void SendToAll(string method, object arg)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
				if (arg == null) Messages.Call(mb, method);
				else Messages.Call(mb, method, arg);
			}
		}

		public static void SendApplicationQuit()
		{
			if (s_QuitSent) return;
			s_QuitSent = true;
			SendToAll("OnApplicationQuit", null);
		}

		/// <summary>Raised each frame before the scripts' Update, after the engine's mouse events (for stand-ins that work per frame, as NGUI's input does).</summary>
		public static event Action FrameStarted;

		/// <summary>Raised at the end of each frame, after destroys and scene loads.</summary>
		public static event Action FrameEnded;

		/// <summary>Runs one frame of deltaTime seconds (real time; game time is scaled by Time.timeScale).</summary>
		public static void Tick(float deltaTime)
		{
			s_InTick = true;
			try
			{
				Time.Advance(deltaTime);
				Input.BeginFrame();
				ProcessLoads();
				RunStarts();
				// FixedUpdate runs exactly once per tick here, unlike Unity, which calls it zero
				// or more times a frame to keep pace with Time.fixedDeltaTime.
				CallAll("FixedUpdate");
				SendMouseEvents.DoSendMouseEvents();
				if (FrameStarted != null) FrameStarted();
				CallAll("Update");
				RunInvokes();
				RunCoroutines(false);
				CallAll("LateUpdate");
				GUI.BeginFrame();
				// OnGUI is called once per frame in this stub, whereas Unity calls it once for
				// each GUI event, so at least for a layout and a repaint pass.
				CallAll("OnGUI");
				GUI.EndFrame();
				RunCoroutines(true);
				ProcessDestroys();
				ProcessLoads();
				Compact();
				if (FrameEnded != null) FrameEnded();
				Input.EndFrame();
			}
			finally
			{
				s_InTick = false;
			}
			if (QuitRequested) SendApplicationQuit();
		}

		/// <summary>Runs frames of deltaTime until seconds have passed or quit is requested.</summary>
		public static void Run(float seconds, float deltaTime)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end && !QuitRequested)
				Tick(deltaTime);
		}

		internal static void Quit()
		{
			QuitRequested = true;
			if (!s_InTick) SendApplicationQuit();
		}

		// ---- scenes ----

		public static void LoadScene(int index, bool additive)
		{
			if (index < 0 || index >= s_SceneNames.Count)
			{
				Debug.LogError("Scene with build index " + index + " couldn't be loaded because it is not registered");
				return;
			}
			string name = s_SceneNames[index];
			bool first = LoadedSceneIndex < 0;
			if (!additive)
			{
				foreach (Transform root in s_Roots.ToArray())
					if (!root.m_Destroyed && !root.gameObject.m_DontDestroyOnLoad) DestroyNow(root.gameObject);
				for (int i = s_PendingDestroys.Count - 1; i >= 0; i--)
					if (Object.IsNull(s_PendingDestroys[i].Key)) s_PendingDestroys.RemoveAt(i);
				LoadedSceneName = name;
				LoadedSceneIndex = index;
			}
			int previous = s_CurrentSceneIndex;
			s_CurrentSceneIndex = index;
			s_LoadDepth++;
			try
			{
				Build(s_SceneBuilds[name]);
				Compact();
				// Not for the player's first scene: only a scene loaded after another one is "a new level".
				if (!additive && !first) SendToAll("OnLevelWasLoaded", index);
				if (SceneLoaded != null) SceneLoaded(name, index, additive);
			}
			finally
			{
				s_LoadDepth--;
				if (additive) s_CurrentSceneIndex = previous;
			}
		}

		static int s_LoadDepth;

		static int SceneIndexOrThrow(string name)
		{
			int i = s_SceneNames.IndexOf(name);
			if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it is not registered");
			return i;
		}

		internal static AsyncOperation RequestLoad(string name, bool additive, bool async)
		{
			return RequestLoad(SceneIndexOrThrow(name), additive, async);
		}

		/// <summary>A load asked by the scripts: done at the end of the frame (now if no frame, build or load is running).</summary>
		internal static AsyncOperation RequestLoad(int index, bool additive, bool async)
		{
			if (index < 0 || index >= s_SceneNames.Count)
			{
				if (index >= 0) Debug.LogError("Scene with build index " + index + " couldn't be loaded because it is not registered");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			// A non-async load asked outside a frame, build or load is done at once here, unlike
			// Unity, where SceneManager.LoadScene completes only in the next frame; one asked
			// during a frame is done by ProcessLoads at the end of that frame.
			if (!async && !s_InTick && s_DeferDepth == 0 && s_LoadDepth == 0)
			{
				LoadScene(index, additive);
				op.Finish();
				return op;
			}
			s_PendingLoads.Add(new PendingLoad { index = index, additive = additive, op = op });
			return op;
		}

		static void ProcessLoads()
		{
			foreach (PendingLoad p in s_PendingLoads.ToArray())
			{
				if (!p.op.allowSceneActivation)
				{
					p.op.m_Progress = 0.9f;
					continue;
				}
				s_PendingLoads.Remove(p);
				LoadScene(p.index, p.additive);
				p.op.Finish();
			}
		}
	}
}
