/// <summary>
/// Holds Parse connection values deserialized from XML; the constructor supplies a default Uri,
/// which any Uri in the XML replaces.
/// </summary>
public class ParseSettings
{
    public ParseSettings()
    {
        Uri = "https://api.dev.mapsapp.example/v1/";
    }

    public string Uri { get; set; }
    public string ApplicationId { get; set; }
    public string DotnetKey { get; set; }
    public string AppTypeId { get; set; }
}
