using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Sits on a person marker (or a child of it) beside its collider. PeopleManager sets the person
/// when it makes the marker.
/// </summary>
public class PersonMarkerControllerSelectableSymbol : MonoBehaviour
{
	[HideInInspector]
	public Person mySymbolManagedObject;

	void OnMouseDown()
	{
		if (!ObjectDigitiser.IsEditing)
		{
			Terrascope.Instance.OnSymbolColliderPressed ();
		}
	}

	void OnMouseUpAsButton()
	{
		// Multi-touch gestures such as pinch zoom must not select a person.
		if (UnityEngine.Input.touchCount > 1)
		{
			return;
		}

		if (UIMainController.instance.WasPressStartedOnOverlayUI())
		{
			return;
		}

		if (ObjectDigitiser.IsEditing || mySymbolManagedObject == null)
		{
			return;
		}

		// As for symbols: the selection waits past the double-tap window, so a double tap moves
		// the camera instead.
		if (CameraController.instance.IsMoving == false)
		{
			float timeBeforeSelecting = TouchscreenTapHandler.instance.doubleTapTime + 0.05f;

			Terrascope.Instance.inputAlreadyUsedBySymbolColliderClick = true;

			CancelInvoke ("TriggerSelectingPerson");
			Invoke ("TriggerSelectingPerson", timeBeforeSelecting);
		}
	}

	void TriggerSelectingPerson()
	{
		if (!CameraController.instance.IsMoving && mySymbolManagedObject != null)
		{
			mySymbolManagedObject.Distance = 0.0f;
			Terrascope.Instance.HighlightObject(mySymbolManagedObject, true);
		}
	}
}
