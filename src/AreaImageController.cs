/*
 * Shows an area's type icon and main photo. The locally stored image is loaded at once unless a
 * download for that area is running. The photo is then downloaded, and the image is reloaded once
 * no image tasks remain for the area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using AssemblyCSharp;

public class AreaImageController : MonoBehaviour 
{
	public UISprite spriteType;
	public UITexture photoArea;
	public Texture2D photoWinterDefault;
	public Texture2D photoSummerDefault;
	
	public void Init(FPArea area)
	{
		spriteType.spriteName = "icon_"+area.Type;
		
		if(MonoBehaviourSingleton<ModelDataManager>.Instance.AnyImageDownloadTasks(area))
		{
			Debug.Log("Cant show image, since tasks are running");
		}
		else
		{
			UpdateMainImage(area);
		}
		
		StartCoroutine(DownloadMainImage(area));
	}

	void UpdateMainImage(FPArea area)
	{
		AssetManager assetManager = new AssetManager();
		assetManager.SelectedCountry = area.Country;
		assetManager.SelectedArea = area.Name;
		// The season's default texture is passed to LoadAreaImage as the fallback image.
		Texture2D defaultImage = area.Season == MapSeason.Winter ? photoWinterDefault : photoSummerDefault;
		photoArea.mainTexture = assetManager.LoadAreaImage(defaultImage);
	}
	
	IEnumerator DownloadMainImage(FPArea area)
	{
		yield return StartCoroutine(MonoBehaviourSingleton<ModelDataManager>.Instance.DownloadMainImage(area));
		while(MonoBehaviourSingleton<ModelDataManager>.Instance.AnyImageDownloadTasks(area))
		{
			yield return null;
		}
		
		UpdateMainImage(area);
	}
}
