/// <summary>
/// Contains PropStrings that may be used by many classes.
/// </summary>
public class ManagedObjectUIProxyPropStrings
{
    /// <summary>
    /// Shared markup tokens so every proxy builds text with the same tags.
    /// </summary>
    public const string kStrNewLine = "\n";
    public const string kStrBoldOpen = "[b]";
    public const string kStrBoldClose = "[/b]";
}
