/// <summary>
/// Changes only the language choice.
/// </summary>
public class JaldarelDynamicInfo : FMDynamicInfo
{
    public override string GetLanguage(string defaultLanguage)
    {
        // Always English, which is the default
        return defaultLanguage;
    }
}
