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

// Main class which must be assigned to the game object who's children needs to receive the
// InactiveAwakeMonoBehaviour messages.
public class InactiveAwakeController : MonoBehaviour
{
	////////////////////////////////////////////////////////////////////
	// private methods
	void Awake()
	{
		// Passing true includes components on inactive children, which are exactly the ones that
		// receive no Awake of their own.
		InactiveAwakeMonoBehaviour[] inactiveAwakeMonoBehaviours = this.GetComponentsInChildren<InactiveAwakeMonoBehaviour>(true);

		foreach (InactiveAwakeMonoBehaviour inactiveAwakeMonoBehaviour in inactiveAwakeMonoBehaviours)
		{
			// A component destroyed during an earlier InactiveAwake call in this loop compares
			// equal to null and is skipped.
			if (inactiveAwakeMonoBehaviour != null)
			{
				inactiveAwakeMonoBehaviour.ExecuteInactiveAwake();
			}
		}
	}
}
