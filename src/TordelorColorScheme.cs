using System;
using UnityEngine;

/// <summary>
/// This class holds colors that are liked by the product designer. App colors are not intended to be externalized this way,
/// and we want the flexibility to explode this class, giving each control it's own inspector customization.
/// But for now, we use a shared color scheme (associating label colors with the containing FlowLayout)
/// </summary>
public class TordelorColorScheme : AppColorBase
{
    public Color buttonNormal = Color.white;
    public Color buttonPressed = Color.white;

    public Color statusOpen = Color.green;
    public Color statusClosed = Color.red;
    public Color statusNotAvailable = Color.white;

    #region enum support

    // child override
    public override Color GetColor(int color)
    {
        // Logs an error and returns white.
        Debug.LogError("NOT IMPLEMENTED");
        return Color.white;
    }

    // child override
    public override Type GetColorEnumType()
    {
        // Logs an error and returns null, so callers must handle a null type.
        Debug.LogError("NOT IMPLEMENTED");
        return null;
    }

    #endregion
}
