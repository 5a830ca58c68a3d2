using UnityEngine;

public class TouchscreenTapHandler : MonoBehaviour
{
	public static TouchscreenTapHandler instance;

	/// <summary>
	/// Longest time in seconds between the two taps of a double tap; a single tap is acted on only
	/// after it has passed.
	/// </summary>
	public float doubleTapTime = 0.3f;

	void Awake ()
	{
		instance = this;
	}

	void OnDestroy ()
	{
		if (instance == this)
			instance = null;
	}
}
