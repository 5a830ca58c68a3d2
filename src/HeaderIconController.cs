using AssemblyCSharp;
using UnityEngine;

public class HeaderIconController : MonoBehaviour
{
	public UISprite icon;
	public UISprite background;

	/// <summary>
	/// A piste, route or lift proxy: its own icon on its menu colour.
	/// </summary>
	public void Init(IManagedObjectUIProxy managedObject)
	{
		if (managedObject == null)
		{
			return;
		}
		SetIcon(managedObject.Icon, managedObject.MenuColor);
	}

	/// <summary>
	/// A symbol: the icon of its type on the skin's symbol colour.
	/// </summary>
	public void Init(SymbolManagedObject managedSymbol)
	{
		if (managedSymbol == null || managedSymbol.Content == null)
		{
			return;
		}
		SetIcon(ListItemControllerSymbolsMenu.GetSymbolSpriteName(managedSymbol.Content.SymbolType),
			CurrentApplicationInfo.GetAppSkin().SymbolColorForMenus);
	}

	private void SetIcon(string spriteName, Color color)
	{
		if (icon != null && !string.IsNullOrEmpty(spriteName))
		{
			icon.spriteName = spriteName;
		}
		if (background != null)
		{
			background.color = color;
		}
	}
}
