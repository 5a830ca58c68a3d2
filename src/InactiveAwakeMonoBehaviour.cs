using UnityEngine;


////////////////////////////////////////////////////////////////////
// InactiveAwake
//
// If a MonoBehaviour is activated via a game object activation
// Unity only invokes the Awake function but does not enable the MonoBehaviour class.
// With the built in Unity messasges (e.g. Update, LateUpdate) only active MonoBehaviour
// classes will be updated.
// The InactiveAwakeController and InactiveAwakeMonoBehaviour call the Awake function of
// all InactiveAwakeMonoBehaviour classes if the game object in which they are located
// is Awaken. Note: this will not enable the MonoBehaviour and no update messages are received.

// Base class for classes that should receive the Awake messages on inactive game object activation.
public abstract class InactiveAwakeMonoBehaviour : MonoBehaviour
{
	////////////////////////////////////////////////////////////////////
	// public methods
	public void ExecuteInactiveAwake()
	{
		// The flag is set before the call, so a later real Awake on this component does not run
		// InactiveAwake a second time.
		if (inactiveAwakeCalled)
		{
			return;
		}
		inactiveAwakeCalled = true;
		this.InactiveAwake();
	}


	////////////////////////////////////////////////////////////////////
	// protected methods
	protected abstract void InactiveAwake();

	// Forwards the Awake call. If the base class is missing a complaint is written to the log.
	protected virtual void Awake()
	{
		// Reaching this point without the flag means no controller above reached this component
		// first. The error is logged and InactiveAwake still runs once, here.
		if (!inactiveAwakeCalled)
		{
			Debug.LogError("InactiveAwake was not called");
			inactiveAwakeCalled = true;
			this.InactiveAwake();
		}
	}


	////////////////////////////////////////////////////////////////////
	// private variables
	bool inactiveAwakeCalled = false;
}
