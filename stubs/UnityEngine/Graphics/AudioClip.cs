// Stand-in for the Unity engine: AudioClip (a named sound asset; nothing is played).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}
}
