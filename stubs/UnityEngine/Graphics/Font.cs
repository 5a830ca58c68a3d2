// Stand-in for the Unity engine: Font (a named font asset; no glyphs).
namespace UnityEngine
{
	public sealed class Font : Object
	{
	}
}
