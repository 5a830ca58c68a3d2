/*
 * Lets a tapped map symbol become selected. The selected state is drawn either through a shader
 * float on a single renderer or by swapping Selected and Unselected child objects. In the
 * two-child mode, Awake looks up the children and registers as the listener of the
 * HideIfBehindTerrain component, so visibility and selection are combined whenever children are
 * toggled. A tap is ignored during multi-touch, UI presses, editing or camera movement. Otherwise
 * selection is delayed past the double-tap window and rechecked against camera movement before the
 * symbol is highlighted.
 */
using UnityEngine;

public class MapSymbolControllerSelectableSymbol : MonoBehaviour,
	HideIfBehindTerrain.VisibilityListener {
	
	public AssemblyCSharp.SymbolManagedObject mySymbolManagedObject;

	bool selected;
	GameObject goSelected, goUnselected;
	public bool singleMeshRenderer=true;

	void Awake()
	{
		if (singleMeshRenderer == false) {

			goSelected = transform.FindChild ("Selected").gameObject;
			goUnselected = transform.FindChild ("Unselected").gameObject;

			SetSelected (selected);
			GetComponent<HideIfBehindTerrain>().listener=this;
		}
	}
	
	public void SetSelected(bool selected_) {
		selected = selected_;
		if (singleMeshRenderer) {
			GetComponent<Renderer> ().material.SetFloat ("_Selected", selected ? 1 : 0);
		} else {
			goSelected.SetActive(selected);
			goUnselected.SetActive(!selected);
		}
	}
	
	public void SetVisible(bool visible) {
		if (singleMeshRenderer) {
			GetComponent<Renderer> ().enabled = visible;
		} else {
			// Each child shows only when the symbol is visible and the child matches the
			// selection; for example, visible with selected false shows just Unselected.
			goSelected.SetActive(visible && selected);
			goUnselected.SetActive(visible && !selected);
		}
	}

	public void SetTexture(Texture tex) {
		if (singleMeshRenderer) {
			GetComponent<Renderer> ().material.mainTexture = tex;
		} else {
			goSelected.GetComponent<Renderer>().material.mainTexture=tex;
			goUnselected.GetComponent<Renderer>().material.mainTexture=tex;
		}
	}

	

	void OnMouseDown()
	{
		if (!ObjectDigitiser.IsEditing)
		{
			Terrascope.Instance.OnSymbolColliderPressed ();
		}
	}


	void OnMouseUpAsButton()
	{
		if(UnityEngine.Input.touchCount > 1)
		{
			Debug.Log("more than one touch");
			return;
		}

		//check ui wasn't pressed before triggering
		if(UIMainController.instance.WasPressStartedOnOverlayUI())
		{
			Debug.Log("MapSymbolControllerSelectableSymbol() : pressed ui");
			return;
		}

		if (ObjectDigitiser.IsEditing)
		{
			return;
		}



		if (CameraController.instance.IsMoving == false)
		{
			float timeOffset = 0.05f;
			
			//this will still work with doubletap. Instead of selecting it, we'll move to it.
			float timeBeforeSelectingSymbol = TouchscreenTapHandler.instance.doubleTapTime + timeOffset;
			
			//stop clicking anything after this.
			Terrascope.Instance.inputAlreadyUsedBySymbolColliderClick =true;

		
			CancelInvoke ("TriggerSelectingSymbol");
			// Restarting the delayed call means a second tap within doubleTapTime plus 0.05 s
			// replaces the pending selection rather than queuing another one.
			Invoke ("TriggerSelectingSymbol",timeBeforeSelectingSymbol);

		}
	}

	void TriggerSelectingSymbol()
	{
		if(!CameraController.instance.IsMoving)
		{
			mySymbolManagedObject.Distance = 0.0f;
			Terrascope.Instance.HighlightObject(mySymbolManagedObject, true);
		}
	}
}
