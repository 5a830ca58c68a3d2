/*
 * Fixed settings for one app: the language follows the system, map downloads are allowed, winter
 * is the season, and restaurant items show at full length. Streaming, off-piste lines, the
 * what's-new screen and the mountain and heart piste filters are all turned off.
 */
using UnityEngine;
using AssemblyCSharp;

public class PrisaZoDynamicInfo : FMDynamicInfo
{
    /// <summary>
    /// Any system language other than French returns English and ignores defaultLanguage.
    /// </summary>
    public override string GetLanguage(string defaultLanguage)
    {
        // Use French if the user's system language is french
        return Application.systemLanguage == SystemLanguage.French ? "French" : "English";
    }

    public override bool CanDownloadMaps()
    {
        // Always return true since it's a small downloaded amount
        return true;
    }

    public override bool StreamingEnabled()
    {
        return false;
    }

    public override bool ShowOffPisteLines()
    {
        return false;
    }

    public override bool ShowWhatsNew()
    {
        return false;
    }

    public override MapSeason CurrentSeason
    {
        get { return MapSeason.Winter; }
    }

    public override bool ShowRestaurantListItemFullLength { get { return true; } }

    public override bool ShowPisteFilterMountain { get { return false; } }
    public override bool ShowPisteFilterHeart { get { return false; } }
}
