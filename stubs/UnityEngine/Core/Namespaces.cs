// Stand-in for the Unity engine: marks the UnityEngine.UI, UnityEngine.Rendering and UnityEngine.SceneManagement namespaces, which src names in usings.
namespace UnityEngine.UI
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.Rendering
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.SceneManagement
{
	internal static class NamespaceMarker { }
}
