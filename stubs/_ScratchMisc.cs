// Temporary engine declarations until h-unity lands (deleted before the final commit).
namespace UnityEngine
{
	public class Object { public string name; }
	public class Component : Object { public GameObject gameObject; public Transform transform; }
	public class Behaviour : Component { public bool enabled; }
	public class MonoBehaviour : Behaviour { }
	public class GameObject : Object { public Transform transform; }
	public class Transform : Component { }
	public class TextAsset : Object { public byte[] bytes; public string text; }
	public static class Application { public static string persistentDataPath = System.IO.Path.GetTempPath(); }
	public static class Debug { public static void Log(object m) { } public static void LogWarning(object m) { } public static void LogError(object m) { } }
}
