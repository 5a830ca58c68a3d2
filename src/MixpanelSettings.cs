/// <summary>
/// Holds the Mixpanel token and key deserialized from the XML settings asset.
/// </summary>
public class MixpanelSettings
{
    public string AppToken { get; set; }
    public string AppKey { get; set; }

}
