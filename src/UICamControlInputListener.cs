using UnityEngine;

public class UICamControlInputListener : MonoBehaviour
{
	public static UICamControlInputListener instance;

	void Awake ()
	{
		instance = this;
	}

	void OnDestroy ()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// The map is shown: the camera controls take input again.
	/// </summary>
	public void OnEnterMap ()
	{
		enabled = true;
		gameObject.SetActive (true);
	}
}
