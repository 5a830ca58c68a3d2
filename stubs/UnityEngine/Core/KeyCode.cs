// Stand-in for the Unity engine: KeyCode.
namespace UnityEngine
{
	public enum KeyCode
	{
		Backspace = 8,
		C = 99,
		I = 105,
		J = 106,
		L = 108,
		N = 110,
		R = 114,
		T = 116,
		U = 117,
		Delete = 127,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306
	}
}
