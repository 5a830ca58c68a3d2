/*
 * Wraps one map symbol: its content record, its world location and the scene GameObject that draws
 * it. LoadSymbol must run first. It attaches the GameObject and components and sets the loaded
 * flag, which the visibility, activation, location and icon members rely on. Whether a symbol
 * shows is taken from the per-type global user setting, not from per-object state. The same object
 * also produces share text, pop-ups, display strings and proximity hits for search, reading the
 * chosen area from UIMainController and URLs from SocialManager.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleSQL;


namespace AssemblyCSharp
{
	public class SymbolManagedObject : ISelectableObject, IShareableObject, IHasLocation, IHasContent<SymbolContent>, IShow, IEditableObject
	{
		/// <summary>
		/// Set only by LoadSymbol. Until then it is null, and the members that read it would throw,
		/// except IsDataValid.
		/// </summary>
		private SymbolContent content;

		private Vector3 location;

		private GameObject goSymbol;
		/// <summary>
		/// Gives the terrain-occlusion state that the Visible property reads once the symbol is
		/// loaded.
		/// </summary>
		private HideIfBehindTerrain symbolVisibility;

		/// <summary>
		/// Set true at the end of LoadSymbol. Activation calls are ignored before then, and an
		/// unloaded symbol counts as visible.
		/// </summary>
		private bool loaded;
		private ScaleRelativeToCamera scaleScript; 

		private float distance;

		public SymbolContent Content{ get { return content; } }

		public Vector3 Location
		{
			get { return location;  }
			// The setter also moves the GameObject, so it needs LoadSymbol to have attached
			// goSymbol.
			set
			{
				location = value;
				goSymbol.transform.position = location;
			}
		}

		public void Show(bool on=true)
		{
			Enabled = on;
		}

		/// <summary>
		/// The getter reads the global enabled setting for this symbol type, so all symbols of one
		/// type share it. The setter logs an error when the value disagrees with that setting but
		/// still applies the given value to the GameObject.
		/// </summary>
		public bool Enabled
		{ 
			private get 
			{ 
				return UserSettings.GetSymbolEnabled (content.SymbolType); 
			} 
			set 
			{

				if (value != UserSettings.GetSymbolEnabled (content.SymbolType)) 
				{
					Debug.LogError ("Value that you're trying to set on symbol (" + value + ") doen't match global setting (" + UserSettings.GetSymbolEnabled (content.SymbolType) + ") for symbol type: " + content.SymbolType);
				}

				ActivateGameObject (value); 
			} 
		}

		private void ActivateGameObject(bool active)
		{
			if (loaded) 
			{
				goSymbol.SetActive (active);
			}
		}

		private bool Visible
		{
			get
			{
				// Before loading this is true, so only a loaded symbol that is hidden behind
				// terrain counts as invisible.
				return !loaded || symbolVisibility.Visible;
			}
		}

		public bool Highlighted{ get; set; }

		/// <summary>
		/// Stored in user settings under the symbol type name plus the content Filename, so it is
		/// shared by any object with the same type and file.
		/// </summary>
		public bool LovedIt
		{
			get
			{
				return UserSettings.GetLovedIt(content.SymbolType.ToString(), content.Filename);
			}
			set 
			{
				UserSettings.SetLovedIt (content.SymbolType.ToString (), content.Filename, value);
			}
		}

		public string Display_Capacity
		{ 
			get 
			{ 
				switch (content.SymbolType) 
				{
					default:
						return string.Empty;
				}
			}
		}

		public string Display_Location
		{
			get{ return CoordinateGeometry.GetPointDisplayLocation(location); }
		}

		public string Display_CompoundLocation
		{
			// Combines the horizontal position text with the height (location.y) converted to
			// display units by UnitConverter.
			get{ return string.Format ("{0} | {1}", Display_Location, UnitConverter.ConvertToString(location.y)); }
		}

		public string Display_Price
		{
			get{ return GetSymbolDisplayPrice (); }
		}

		public List<DisplayProperty>  DetailsPageOptionalDisplayProperties
		{
			get { return GetDetailsPageOptionalDisplayProperties(); }
		}

		public float Distance
		{
			get { return distance; }
			set { this.distance = value; }
		}

		public string GetShareName()
		{
			return content.Name;
		}

		public string GetShareType()
		{
			return "Symbol";
		}

		public string GetShareSubType()
		{
			return content.SymbolType.ToString ();
		}

		/// <summary>
		/// Share text is produced only when the origin is MapObject; any other origin logs an error
		/// and returns an empty string. Bar, Cafe and Restaurant each pick their own
		/// platform-specific message, and other types log an error and return empty.
		/// </summary>
		public string GetShareCopy(SharingFromPlatform shareFromPlatform, SharingToPlatform shareToPlatform)
		{
			if(shareFromPlatform != SharingFromPlatform.MapObject)
			{
				Debug.LogError ("There is no share copy functionality for this sharing origin");
				return string.Empty;
			}

			switch (content.SymbolType) 
			{
				case SymbolType.Bar:
					return GetBarCopy (shareToPlatform);


				case SymbolType.Cafe:
					return GetCafeCopy (shareToPlatform);


				case SymbolType.Restaurant:
					return GetRestaurantCopy (shareToPlatform);


				default:
					Debug.LogError ("Whatever your getting copy for does not exist for this object");
					return string.Empty;
			}
		}

		/// <summary>
		/// The shareFromPlatform argument is not used. The subject depends only on the symbol type
		/// and the chosen area's display name. Bar and Cafe share the same wording.
		/// </summary>
		public string GetEmailSubject(SharingFromPlatform shareFromPlatform)
		{
			switch (content.SymbolType) 
			{
			case SymbolType.Bar:

				return "Best place to grab a drink in " + UIMainController.instance.chosenArea.DisplayName;


			case SymbolType.Cafe:
				return "Best place to grab a drink in " + UIMainController.instance.chosenArea.DisplayName;


			case SymbolType.Restaurant:
				return "Best restaurant in " + UIMainController.instance.chosenArea.DisplayName;

			case SymbolType.Hut:
				return "Best hut in " + UIMainController.instance.chosenArea.DisplayName;


			default:
				Debug.LogError ("Whatever your getting copy for does not exist for this object");
				return string.Empty;
			}

		}

		/// <summary>
		/// Each platform message ends with a link that SocialManager builds from the chosen area
		/// code, the symbol type name and the content Filename. Platforms other than Facebook,
		/// Twitter and Email log an error and return empty.
		/// </summary>
		private string GetRestaurantCopy(SharingToPlatform sharingToPlatform)
		{
			switch (sharingToPlatform) 
			{

			case SharingToPlatform.Facebook:
				return ("Just had some great food at " + GetShareName() + " in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using DALVOLIX.com! Check it out - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));


			case SharingToPlatform.Twitter:
				return ("Just had some great food at " + GetShareName() + " in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using @fatmapski ! Check it out - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));


			case SharingToPlatform.Email:
				return ("Had some great food at " + GetShareName() + " whilst out skiing in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using DALVOLIX Ski. If you're ever in the area, check it out. Here's the details - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));			

			default:
				Debug.LogError ("Whatever your getting copy for does not exist for this object");
				return string.Empty;
			}

		}

		private string GetBarCopy(SharingToPlatform sharingToPlatform)
		{
			switch (sharingToPlatform) 
			{

			case SharingToPlatform.Facebook:
				return ("Enjoying an apres drink at " + GetShareName() + " after skiing in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using DALVOLIX.com! Check it out - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));


			case SharingToPlatform.Twitter:
				return ("Enjoying an apres drink at " + GetShareName() + " after skiing in " + UIMainController.instance.chosenArea.DisplayName + " with @fatmapski ! Check it out - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));


			case SharingToPlatform.Email:
				return ("Enjoying an apres drink at " + GetShareName() + " whilst out skiing in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using DALVOLIX Ski. If you're ever in the area, check it out. Here's the details - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));		

			default:
				Debug.LogError ("Whatever your getting copy for does not exist for this object");
				return string.Empty;
			}

		}

		private string GetCafeCopy(SharingToPlatform sharingToPlatform)
		{
			switch (sharingToPlatform) 
			{

			case SharingToPlatform.Facebook:
				return ("Enjoying an apres drink at " + GetShareName() + " after skiing in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using DALVOLIX.com! Check it out - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));


			case SharingToPlatform.Twitter:
				return ("Enjoying an apres drink at " + GetShareName() + " after skiing in " + UIMainController.instance.chosenArea.DisplayName + " with @fatmapski ! Check it out - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));


			case SharingToPlatform.Email:
				return ("Enjoying an apres drink at " + GetShareName() + " whilst out skiing in " + UIMainController.instance.chosenArea.DisplayName + ". Found it using DALVOLIX Ski. If you're ever in the area, check it out. Here's the details - " + SocialManager.Instance.GetMapObjectUrl (UIMainController.instance.chosenArea.Code, content.SymbolType.ToString (), content.Filename));		

			default:
				Debug.LogError ("Whatever your getting copy for does not exist for this object");
				return string.Empty;
			}

		}
		// search functionality
		public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float distance)
		{
			if (!Visible || !Enabled)
			{
				distance = 1000000.0f;
				return false;
			}
				
			distance = 0.0f;
			bool retVal = false;

			Vector2 target2D = new Vector2(target.x, target.z);
			Vector2 thisObject2D = new Vector2(location.x, location.z);

			float d = Vector2.Distance(thisObject2D, target2D);
			if(d < thresholdDistance)
			{
				retVal = true;
				distance = 0.0f;
				this.distance = d;
			}

			return retVal; 
		}

		// --------------- general access
		public void Highlight(bool on)
		{
			// The flag is set before the component call. If the component lookup throws,
			// Highlighted still reflects the request.
			Highlighted = on;

			// The selection component is looked up on goSymbol itself, so it needs LoadSymbol to
			// have run first.
			goSymbol.GetComponent<MapSymbolControllerSelectableSymbol> ().SetSelected (on);
		}

		public IPopUp GetPopUp()
		{
			Debug.Log ("SYMBOL FORMAT POPUP");

			IPopUp popUp;
			ApplicationType appType = CurrentApplicationInfo.GetApplicationType ();

			// TordeLor apps reuse their UI controller's single pop-up. Other apps choose the
			// webcam pop-up for WebCam symbols and the general symbol pop-up otherwise, and record
			// it on the SymbolManager.
			if (appType == ApplicationType.TordeLor) 
			{
				popUp = MonoBehaviourSingleton<TordeLorMapUIController>.Instance.popup;
			} 
			else 
			{
				popUp = Content.SymbolType == SymbolType.WebCam ? FMMapUIController.instance.mapSummary_MapSymbolWebCam : FMMapUIController.instance.mapSummary_MapSymbol;

				Terrascope.Instance.SymbolManager.PopUp = popUp;
			}

			// The chosen pop-up is initialised with this object before it is returned, so callers
			// get it already filled in.
			popUp.Init (this);
			return popUp;
		}


		public string GetName()
		{
			return content.Name;
		}

		public bool IsDataValid (bool alsoCheckId = false)
		{
			bool isValid = true;

			if (this == null) 
			{
				Debug.LogWarning ("NO VALID ManagedObject: managedObject is null !!!");

				isValid = false;
			} 
			else if (content == null) 
			{
				Debug.LogWarning ("NO VALID ManagedObject Content !!!");

				isValid = false;
			} 
			else if (content.Id == string.Empty || content.Id == null) 
			{
				if (alsoCheckId) 
				{
					Debug.LogWarning ("NO VALID ManagedObject Id !!!");

					isValid = false;
				}
			}

			return isValid;
		}

		public void SnapToStandardView()
		{
			CameraController.instance.SnapToStandardView (goSymbol.transform.position);
		}

		// ---------------------------------- loading and unloading
		public void LoadSymbol(SymbolContent content, GameObject gameObject, Vector3 location, bool active, float objectScale)
		{
			this.location = location;
			this.goSymbol = gameObject;

			// A missing HideIfBehindTerrain only logs an error. Loading continues, but Visible
			// will later read through a null reference.
			this.symbolVisibility = goSymbol.GetComponent<HideIfBehindTerrain>();
			if(symbolVisibility == null)
			{
				Debug.LogError("Failed to find HideIfBehindTerrain component on symbol GO " + goSymbol.name, goSymbol);
			}

			this.content = content;
			MapSymbolControllerSelectableSymbol selectableSymbolScript = goSymbol.GetComponentInChildren<MapSymbolControllerSelectableSymbol> ();
			// The selection script is searched for on children too, and it is given a
			// back-reference so that selecting it can reach this object.
			if (selectableSymbolScript) 
			{
				selectableSymbolScript.mySymbolManagedObject = this;
			}

			scaleScript = goSymbol.GetComponent<ScaleRelativeToCamera> ();
			scaleScript.objectScale = objectScale;

			RefreshIcon ();
			loaded = true;
			ActivateGameObject(Enabled);
		}

		public void RefreshIcon()
		{
			// The icon texture comes from the application settings for this symbol type. It is set
			// on the selection component found on goSymbol itself.
			goSymbol.GetComponent<MapSymbolControllerSelectableSymbol> ().SetTexture (CurrentApplicationInfo.GetGO ().settings.GetSymbolIcon (Content.SymbolType));
		}

		public void UnloadSymbol()
		{
			// Only the GameObject is destroyed. The loaded flag and the references stay as they
			// were.
			MonoBehaviour.Destroy(goSymbol);
		}

		private string GetSymbolDisplayPrice()
		{
			string str = string.Empty;
			string sign = "£";
			// The currency symbol from FPManager replaces the initial value before the loop, so
			// only it is ever repeated.
			sign = FPManager.Instance.GetCurrencySymbol;

			// The symbol is repeated Price times. For example, a Price of 3 with "€" gives "€€€",
			// and a Price of 0 or less gives an empty string.
			for(int i=0; i < Content.Price; i++)
			{
				str = str + sign;
			}
			return str;
		}

		private string GetCapacityDisplayText()
		{
			switch (Content.SymbolType)
			{
				default:
					return string.Empty;
			}
		}

		private List<DisplayProperty> GetDetailsPageOptionalDisplayProperties()
		{
			List<DisplayProperty> newProperties = new List<DisplayProperty> ();

			// Capacity and website rows are added only for symbol types that SymbolPopUp marks as
			// having listed places. Other types get an empty list.
			if (SymbolPopUp.HasListedPlaces (Content.SymbolType)) 
			{
				if (Content.Capacity != null) 
				{
					// Capacity is nullable and is shown only when it has a value.
					newProperties.Add(new DisplayProperty(LocalizationUtils.LabelCapacity, Content.Capacity.Value.ToString(), DisplayProperty.PropType.SingleLine));
				}

				if (!string.IsNullOrEmpty (Content.Url)) 
				{
					// The URL is wrapped in url markup for the details page. For example, "a.org"
					// becomes "[url=a.org]a.org[/url]".
					string urlDisplayString = string.Format ("[url={0}]{0}[/url]", Content.Url);
					newProperties.Add(new DisplayProperty(LocalizationUtils.LabelWebsite, urlDisplayString, DisplayProperty.PropType.SingleLine));
				}
			}

			return newProperties;
		}

	}

}
