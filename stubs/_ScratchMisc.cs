// Temporary engine declarations until h-unity lands (deleted before the final commit).
namespace UnityEngine
{
	public class Object { public string name; public static void DontDestroyOnLoad(Object o) { } public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b); public static bool operator !=(Object a, Object b) => !ReferenceEquals(a, b); public override bool Equals(object o) => ReferenceEquals(this, o); public override int GetHashCode() => 0; public static implicit operator bool(Object o) => o is not null; }
	public class Component : Object { public GameObject gameObject; public Transform transform; }
	public class Behaviour : Component { public bool enabled; }
	public class MonoBehaviour : Behaviour { }
	public class GameObject : Object { public Transform transform; public GameObject(string n) { } public T AddComponent<T>() where T : Component, new() => new T(); }
	public class Transform : Component { public Transform parent; public int childCount; public Transform GetChild(int i) => null; }
	public class TextAsset : Object { public byte[] bytes; public string text; }
	public static class Application { public static string persistentDataPath = System.IO.Path.GetTempPath(); }
	public static class Debug { public static void Log(object m) { } public static void LogWarning(object m) { } public static void LogError(object m) { } }
}
