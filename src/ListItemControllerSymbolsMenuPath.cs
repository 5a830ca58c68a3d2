/*
 * Shows one path-type row and ties its eye toggle to the road manager's visibility for that type.
 * InitItem copies the current visibility into the toggle before setting isInitialized, so that
 * initial change is not written back.
 */
using AssemblyCSharp;
using UnityEngine;

public class ListItemControllerSymbolsMenuPath : MonoBehaviour
{
	private PathType pathType;
	public UILabel labelName;
	public UIToggle eyeToggle;
	public UITexture pathTexture;

	private bool isInitialized = false;
	
	public void InitItem(PathType pathType_)
	{
		pathType = pathType_;
		string pathName = LocalizationUtils.PathTypeText(pathType);
		name = pathName;
		labelName.text = UIMainController.AbbreviateTextAsNeeded(pathName.ToUpper());
		
		eyeToggle.value = Terrascope.Instance.RoadManager.Visibility.IsTypeVisible(pathType);
		// The row texture is the symbol texture from the path color entry for this type.
		pathTexture.mainTexture = CurrentApplicationInfo.GetPathColors().GetPathColor(pathType).symbolTexture; 

		isInitialized = true;
	}

	public void HandleEyeTogglePress () 
	{
		if( isInitialized == false){ // OnPress event also sent when InitItem() sets item's original check state, disregard that event
			return;
		}
		
		Terrascope.Instance.RoadManager.Visibility.SetTypeVisible(pathType, UIToggle.current.value);
		
	}
}
