using System;
using UnityEngine;

/// <summary>
/// One scheme per app sits on the ApplicationInfo prefab; CurrentApplicationInfo hands it out.
/// </summary>
public abstract class AppFontScheme : MonoBehaviour
{
	/// <summary>
	/// The font for a value of the scheme's font enum, given as int.
	/// </summary>
	public abstract UnityEngine.Font GetFont(int font);
}

/// <summary>
/// Turns the int of GetFont into the scheme's enum T (an int-based enum).
/// </summary>
public abstract class AppFontScheme<T> : AppFontScheme where T : IConvertible
{
	public override UnityEngine.Font GetFont(int font)
	{
		return GetFontInternal((T)(object)font);
	}

	protected abstract UnityEngine.Font GetFontInternal(T font);
}
