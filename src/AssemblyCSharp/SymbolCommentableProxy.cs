/*
 * Presents a SymbolManagedObject through the ICommentableObject interface. Id and Name are read
 * from the symbol's content and the menu colour from the app skin. The symbol type is translated
 * into a MapObjectType, and highlighting is handed to Terrascope without opening a pop-up.
 */
using AssemblyCSharp;
using UnityEngine;

namespace AssemblyCSharp
{
	public class SymbolCommentableProxy : ICommentableObject
	{
		SymbolManagedObject managedObject;
		public SymbolCommentableProxy (SymbolManagedObject managedObject_)
		{
			managedObject = managedObject_;
		}
		#region ICommentableObject implementation

		public string Id
		{
			get { return managedObject.Content.Id; }
		}

		public string Name
		{
			get { return managedObject.Content.Name; }
		}

		public Color MenuColor
		{
			get { return CurrentApplicationInfo.GetAppSkin().SymbolColorForMenus; }
		}

		public MapObjectType MapObjectType
		{
			get 
			{ 
				// Restaurant, Cafe and Bar map to the map object type of the same name. Any other
				// symbol type logs an error and is reported as Restaurant, so callers always
				// receive a value.
				switch (managedObject.Content.SymbolType) 
				{
					case SymbolType.Restaurant:
						return MapObjectType.Restaurant;


					case SymbolType.Cafe:
						return MapObjectType.Cafe;


					case SymbolType.Bar:
						return MapObjectType.Bar;


					default:
						Debug.LogError ("Unsupported type: " + managedObject.Content.SymbolType);
						return MapObjectType.Restaurant;

				}
			}
		}

		public void HighlightWithoutPopUp()
		{
			Terrascope.Instance.HighlightSymbolWithoutPopUp (managedObject);
		}

		#endregion
	}
}
