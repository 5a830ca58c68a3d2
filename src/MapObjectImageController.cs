/*
 * Shows an image for a piste or symbol map object, falling back to a coloured placeholder icon
 * when no image is loaded. Each Init overload first calls Reset, which clears both object
 * references and hides the image and every placeholder. It then validates the data and stores the
 * folder and name used to look the image up. GetImage asks the asset manager for that image; on a
 * miss it picks an icon from whichever object reference is set and shows it with the dashed
 * background. After a successful Init exactly one of the two object fields is non-null, and the
 * fallback logic depends on that.
 */
using UnityEngine;
using AssemblyCSharp;

public class MapObjectImageController : MonoBehaviour {

	public UITexture mapObjectTexture;
	public UITexture placeholderDashedBg;
	public UITexture placeholderSkierIcon;
	public UITexture placeholderFreerideIcon;
	public UITexture placeholderRestaurantIcon;
	public UITexture placeholderCafeIcon;
	public UITexture placeholderBarIcon;
	public UITexture placeholderHutIcon;
	/// <summary>
	/// Placeholder icon chosen by SelectTargetPlaceholderIcon. Reset does not clear it, and it is
	/// null until the first image miss, so SetPlaceholderEnabled checks it before toggling.
	/// </summary>
	UITexture targetIconTexture;

	PisteManagedObject myPisteManagedObject;
	SymbolManagedObject mySymbolManagedObject;

	Color targetPlaceholderBgColor;
	Color targetPlaceholderIconColor;

	string assetTypeFolderName = string.Empty;
	string assetName = string.Empty;

    public void Init(PisteManagedObject managedObject)
    {
		// Reset runs before validation, so a rejected object still leaves the view hidden and both
		// object fields null.
		Reset();

		//check data
		bool isValidData = DataValidation.IsValidPisteData(managedObject);
		if (!isValidData)
		{
			Debug.LogWarning("MapObjectImageController: No valid data for item!!!! Check Data side!");
			return;
		}

		myPisteManagedObject = managedObject;
		assetTypeFolderName = Terrascope.Instance.PisteManager.GetFolder(myPisteManagedObject);
		assetName = myPisteManagedObject.GetName();
		GetImage ();
    }


	public void Init(SymbolManagedObject managedObject)
	{
		Reset();

		//check data
		bool isValidData = DataValidation.IsValidSymbolData(managedObject);
		if (!isValidData)
		{
			Debug.LogWarning("MapObjectImageController: No valid data for item!!!! Check Data side!");
			return;
		}

		mySymbolManagedObject = managedObject;
		assetTypeFolderName = Terrascope.Instance.SymbolManager.GetFolder(mySymbolManagedObject);
		assetName = mySymbolManagedObject.GetName();
		GetImage ();
	}

	void GetImage()
	{
		
		Texture2D tex;
		bool held = AssetManager.Instance.LoadMapObjectImage(assetTypeFolderName, assetName, out tex);
		if(held)
		{
			mapObjectTexture.gameObject.SetActive (true);
			mapObjectTexture.mainTexture = tex;
		}
		else
		{
			Debug.Log("no image available in AssetManager");
			// The icon must be selected before SetPlaceholderEnabled runs, because that method
			// shows only the current targetIconTexture and hides every other icon.
			SelectTargetPlaceholderIcon();
			SetPlaceholderEnabled(true);

			//set icon colors
			if(myPisteManagedObject!=null)
			{
				targetIconTexture.color = myPisteManagedObject.GetMenuColor();
				placeholderDashedBg.color = myPisteManagedObject.GetMenuColorLight();
			}
			else
			{
				placeholderDashedBg.color = CurrentApplicationInfo.GetColorScheme<FMColorSchemeBase>().GetPrimaryLight();
			}
		}
	}


	void Reset()
	{
		myPisteManagedObject = null;
		mySymbolManagedObject = null;
		mapObjectTexture.gameObject.SetActive (false);

		SetPlaceholderEnabled (false);
	}

	void SetPlaceholderEnabled(bool shouldBeEnabled)
	{
		placeholderFreerideIcon.gameObject.SetActive (false);
		placeholderSkierIcon.gameObject.SetActive (false);

		placeholderRestaurantIcon.gameObject.SetActive (false);
		placeholderCafeIcon.gameObject.SetActive (false);
		placeholderBarIcon.gameObject.SetActive (false);
		placeholderHutIcon.gameObject.SetActive (false);

		if(targetIconTexture!=null)
			targetIconTexture.gameObject.SetActive (shouldBeEnabled);

		placeholderDashedBg.gameObject.SetActive (shouldBeEnabled);
	}


	void SelectTargetPlaceholderIcon()
	{
		targetIconTexture = placeholderSkierIcon;

		if (myPisteManagedObject != null)
		{
		 	targetIconTexture = placeholderSkierIcon;
		}
		else
		{
			// This branch runs only when the piste field is null, so the symbol field is the one
			// set by Init. Symbol types without a case keep the skier icon assigned above.
			switch (mySymbolManagedObject.Content.SymbolType)
			{
			case SymbolType.Restaurant:
				targetIconTexture = placeholderRestaurantIcon;
				break;
				
			case  SymbolType.Cafe:
				targetIconTexture = placeholderCafeIcon;
				break;

			case SymbolType.Bar:
				targetIconTexture = placeholderBarIcon;
				break;

			case SymbolType.Hut:
				targetIconTexture = placeholderHutIcon;
				break;
			}
		}
	}

}
