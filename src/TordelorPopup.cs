/*
 * A small map popup that shows a name and type for a piste, symbol or lift. When tapped, it passes
 * that object's id to the native host bridge. Init must run before Show, Hide or OnClick, because
 * they act on the stored object. Symbols are also highlighted while the popup is shown.
 */
using UnityEngine;
using AssemblyCSharp;

public class TordelorPopup : MenuController, IPopUp
{
	#region Inspector variables
	[Header("TordelorPopup variables")]
	public UILabel labelTitle;
	public UILabel labelType;
	#endregion

	#region Private variable
	object _object;
	#endregion

	#region IPopUp implementation
	public bool IsActive { 
		// Reports the popup's own active flag, regardless of whether its parents are active.
		get { return gameObject.activeSelf;} 
	}

	public void Init(System.Object dataObject)
	{
		_object = dataObject;

		// The three type checks are independent, so an object of none of these types leaves the
		// labels as they were.
		if (dataObject is PisteManagedObject) {
			labelTitle.text = (string)((PisteManagedObject)dataObject).Content.Name;
			labelType.text = LocalizationUtils.PopupPisteType;
		}
		if (dataObject is SymbolManagedObject) {
			var content = ((SymbolManagedObject)dataObject).Content;
			labelTitle.text = (string)content.Name;
			labelType.text = LocalizationUtils.SymbolTypeText(content.SymbolType, false);
		}
		if (dataObject is LiftManagedObject) {
			labelTitle.text = (string)((LiftManagedObject)dataObject).Content.Name;
			labelType.text = LocalizationUtils.PopupLiftType;
		}
	}

	public override void Show ()
	{
		base.Show ();
		if(_object is SymbolManagedObject) 
			((SymbolManagedObject)_object).Highlight(true);
	}

	public override void Hide ()
	{
		base.Hide ();
		if(_object is SymbolManagedObject) 
			((SymbolManagedObject)_object).Highlight(false);
	}

	public void Format(Vector3 modelPoint, System.Object dataObject)
	{
		Debug.LogError("TODO. TordelorPopup.Format() is not yet implemented.");
	}

	public float screenEdgeOffsetX { get;set; }
	public float screenEdgeOffsetY { get;set; }
	#endregion

	#region Functions
	public void OnClick()
	{
		// The id stays empty when the stored object is none of the three types, and the empty id
		// is still sent.
		string id = string.Empty;
		if (_object is PisteManagedObject) {
			id = ((PisteManagedObject)_object).Content.Id;
		}else if (_object is SymbolManagedObject) {
			id = ((SymbolManagedObject)_object).Content.Id;
		} else if(_object is LiftManagedObject) {
			id = ((LiftManagedObject)_object).Content.Id;
		}
		MonoBehaviourSingleton<TordeLorNative>.Instance.OnClickPOIPopup(id);
	}
	#endregion
}
