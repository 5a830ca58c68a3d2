using System;
using System.Collections.Generic;

public abstract class BaseItemTypeVisibilityController<TEnum> where TEnum : IComparable
{
	/// <summary>
	/// Returns the list of types that are actually used. This
	/// could be just a subset of the whole enum
	/// </summary>
	public abstract List<TEnum> GetUsedTypes();

	/// <summary>
	/// Is this type enabled for display currently?
	/// </summary>
	public abstract bool IsTypeVisible(TEnum type);
    
	/// <summary>
	/// Sets whether this type is displayed or not
	/// </summary>
	public abstract void SetTypeVisible(TEnum type, bool show);

	/// <summary>
	/// Only the used types are checked, so an enum value outside GetUsedTypes never counts; an
	/// empty list gives false.
	/// </summary>
	public bool IsAnyTypeVisible()
	{
		foreach (TEnum type in GetUsedTypes())
		{
			if (IsTypeVisible(type))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Sets all types as being visible or not
	/// </summary>
	public void SetAllTypesVisibile(bool show)
	{
		// Unlike IsAnyTypeVisible, this walks every enum value, not just the used subset, so
		// SetTypeVisible must accept unused types.
		foreach (TEnum val in Enum.GetValues(typeof(TEnum)))
		{
			SetTypeVisible(val, show);
		}
	}
}
