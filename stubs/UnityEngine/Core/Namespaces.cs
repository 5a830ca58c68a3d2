// Stand-in for the Unity engine: marks the UnityEngine.UI and UnityEngine.Rendering namespaces, which src names in usings.
namespace UnityEngine.UI
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.Rendering
{
	internal static class NamespaceMarker { }
}
