/*
 * Null checks for UI proxies and managed objects. Each check logs a warning and returns false at
 * the first failure, and returns true otherwise.
 */
using UnityEngine;

using AssemblyCSharp;

public static class DataValidation
{
    /// <summary>
    /// Fails on a null object. A null or empty Id fails only when alsoCheckId is true.
    /// </summary>
    public static bool IsValidData(IManagedObjectUIProxy managedObject, bool alsoCheckId = false)
    {
        bool result = true;

        if (managedObject == null)
        {
            Debug.LogWarning("NO VALID ManagedObject: managedObject is null !!!");
            result = false;
        }
        else if (string.IsNullOrEmpty(managedObject.Id) && alsoCheckId)
        {
            Debug.LogWarning("NO VALID ManagedObject Id !!!");
            result = false;
        }

        return result;
    }
	
    /// <summary>
    /// Checks the object, then its Content, and then, only when alsoCheckId is true, a null or
    /// empty Content.Id. Without alsoCheckId, a missing Id still passes.
    /// </summary>
    public static bool IsValidPisteData(PisteManagedObject managedObject, bool alsoCheckId = false)
    {
        bool result = true;

        if (managedObject == null)
        {
            Debug.LogWarning("NO VALID ManagedObject !!!");
            result = false;
        }
        else if (managedObject.Content == null)
        {
            Debug.LogWarning("NO VALID ManagedObject Content !!!");
            result = false;
        }
        else if (managedObject.Content.Id == string.Empty || managedObject.Content.Id == null )
        {	
			if(alsoCheckId)
			{
	            Debug.LogWarning("NO VALID ManagedObject Id !!!");
	            result = false;
			}
        }

        return result;
    }

    /// <summary>
    /// Checks only that the object and its Track are non-null; alsoCheckId does not change the
    /// result.
    /// </summary>
    public static bool IsValidTrackData(TrackManagedObject trackManagedObject, bool alsoCheckId = false)
    {
        bool result = true;

        if (trackManagedObject == null)
        {
            Debug.LogWarning("NO VALID ManagedObject !!!");
            result = false;
        }
        else if (trackManagedObject.Track == null)
        {
            Debug.LogWarning("NO VALID ManagedObject Content !!!");
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Applies the same checks as IsValidPisteData to a symbol's Content.
    /// </summary>
    public static bool IsValidSymbolData(SymbolManagedObject symbolManagedObject, bool alsoCheckId = false)
    {
        bool result = true;

        if (symbolManagedObject == null)
        {
            Debug.LogWarning("NO VALID ManagedObject !!!");
            result = false;
        }
        else if (symbolManagedObject.Content == null)
        {
            Debug.LogWarning("NO VALID ManagedObject Content !!!");
            result = false;
        }
        else if (symbolManagedObject.Content.Id == string.Empty || symbolManagedObject.Content.Id == null)
        {
            if (alsoCheckId)
            {
                Debug.LogWarning("NO VALID ManagedObject Id !!!");
                result = false;
            }
        }

        return result;
    }
}
