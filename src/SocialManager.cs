/*
 * Component that builds sharing and store links. The Instance getter finds the scene's
 * SocialManager on first access and caches it. The URL helpers append an area path or the static
 * store identifiers to fixed base addresses, and the Facebook state always reports not
 * initialized.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SocialManager : MonoBehaviour 
{
	protected static SocialManager _instance;
	
	public static SocialManager Instance 
	{
		get {
			// if _instance wasn't set in Awake, try to find the object in the scene.
			// no need to call this in Awake, because it would get called even if you never use the class
			if (_instance == null ) {
				// FindObjectOfType returns only active objects, so an inactive SocialManager is
				// not found. The getter then keeps returning null and logs on each access.
				_instance = FindObjectOfType(typeof(SocialManager)) as SocialManager;
			
				// we still can't find it? log a warning.
				if(_instance == null) {
					Debug.Log("Warning: there should always be an instance of SocialManager in the scene.");				
				}
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Appended to both iTunes links as the app id.
	/// </summary>
	static string appleAppId = "YOUR_APPLE_APP_ID";	
	/// <summary>
	/// Appended to the Play Store details link as the package id.
	/// </summary>
	static string playStoreId = "YOUR_PLAY_STORE_PACKAGE_ID";

	string FacebookPageUrl = string.Empty;

	enum SharingPlatform
	{
		Twitter,
		Facebook,
		Instagram,
		Email,
		All,
	}


	void Start()
	{
			
	}



	public string GetMapObjectUrl(string areaCode, string type, string fileName)
	{
		// Lowercases the area code and the type but keeps fileName's case, and ends with a slash;
		// a null areaCode or type throws on ToLower.
		return "http://social.mapsapp.example/" + areaCode.ToLower() + "/" + type.ToLower() + "/" + fileName + "/";
	}
	
	public string GetItunesBrowserUrl()
	{
		return "http://itunes.apple.com/app/id" + appleAppId;
	}
	
	public string GetItunesDirectUrl()
	{
		// Uses the same app id as the browser link, but with the itms scheme instead of http.
		return "itms://itunes.apple.com/app/id" + appleAppId;
	}

	public string GetPlayStoreUrl()
	{
		return "https://play.google.com/store/apps/details?id=" + playStoreId;
	}



	#region sharing with all platforms installed on the device

	public void ShareToAll(string caption, string message)
	{
	}

	public void ShareToAllWithImage(string caption, string message, Texture2D tex) 
	{
	}

	public void ShareToAllWithScreenShot(string caption, string message, Texture2D tex) 
	{
	}

	void ShareToAllScreenShotCaptured(string message, Texture2D tex) 
	{
	}

	#endregion  // sharing with all platforms installed on the device

	#region Email
	
	public void Email(string subject, string body) 
	{
	}
	
	public void EmailWithImage(string subject, string body, Texture2D tex) 
	{
	}
	
	public void EmailScreenShot(string subject, string body) 
	{
	}
	
	void EmailScreenShotCaptured(string message, Texture2D tex) 
	{
	}
	
	public void InstagramPostImage(Texture2D imageToShare) 
	{
	}

	public void InstagramPostImageWithCaption(string message, Texture2D imageToShare) 

	{
	}




	public void InstagramPostScreenShot(string message) 
	{
	}


	
	#endregion Email
	
	#region Facebook

	/// <summary>
	/// are we initialized, and user logged in
	/// </summary>
	public bool IsFacebookInitialized() {
		// Constant false, so any caller branching on it takes the not-initialized path.
		return false;
	}

	public void FacebookPostMessage(string message) {
	}

	public void FacebookPostWithImage(string message, Texture2D imageToShare) {
	}

	public void FacebookPostWithScreenshot(string message) {
	}

	public void FacebookLikePage() {
		
	}

	#endregion Facebook

	#region Twitter

	public void TwitterPostMessage(string message) {
	}

	public void TwitterPostWithImage(string message, Texture2D imageToShare) {
	}

	public void TwitterPostWithScreenshot(string message) {
	}

	#endregion Twitter

	IEnumerator PostScreenShot(string message, SharingPlatform platform) {
		// Resumes after the current frame has finished rendering, the point at which a screen
		// capture sees the complete frame.
		yield return new WaitForEndOfFrame();
	}

}
