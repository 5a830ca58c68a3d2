// Stand-in for the Unity engine: SceneManager and Scene, over the engine's scene registry.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager()
		{
			Engine.SceneLoaded += (name, index, additive) =>
			{
				if (sceneLoaded != null) sceneLoaded(new Scene(index), additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			};
		}

		public static int sceneCount { get { return 1; } }
		public static int sceneCountInBuildSettings { get { return Engine.SceneNames.Length; } }

		public static Scene GetActiveScene() { return new Scene(Engine.LoadedSceneIndex); }
		public static Scene GetSceneByName(string name) { return new Scene(Engine.SceneIndex(name)); }
		public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(buildIndex); }

		public static void LoadScene(string sceneName) { Engine.RequestLoad(sceneName, false, false); }
		public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoad(sceneBuildIndex, false, false); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, mode == LoadSceneMode.Additive, false); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.RequestLoad(sceneBuildIndex, mode == LoadSceneMode.Additive, false); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestLoad(sceneName, false, true); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.RequestLoad(sceneBuildIndex, false, true); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.RequestLoad(sceneName, mode == LoadSceneMode.Additive, true); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Engine.RequestLoad(sceneBuildIndex, mode == LoadSceneMode.Additive, true); }
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>A registered scene, by its build index.</summary>
	public struct Scene
	{
		readonly int m_Index;

		internal Scene(int index) { m_Index = index; }

		public int buildIndex { get { return m_Index; } }
		public string name { get { string[] n = Engine.SceneNames; return m_Index >= 0 && m_Index < n.Length ? n[m_Index] : ""; } }
		public string path { get { return "Assets/Scenes/" + name + ".unity"; } }
		public bool isLoaded { get { return m_Index >= 0 && m_Index == Engine.LoadedSceneIndex; } }
		public bool IsValid() { return m_Index >= 0; }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Engine.RootObjects())
				if (go.m_SceneIndex == m_Index) list.Add(go);
			return list.ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a.m_Index == b.m_Index; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Index != b.m_Index; }
		public override bool Equals(object other) { return other is Scene s && s.m_Index == m_Index; }
		public override int GetHashCode() { return m_Index; }
	}
}

