/*
 * Serializable route records: a base class with grade, description, directions and rating, and
 * sealed subclasses for hiking, biking and climbing that each add their own fields. The virtual
 * Type property tells the kinds apart without type checks and returns Unknown for a plain
 * RouteContent.
 */
using System;
using AssemblyCSharp;
using System.Xml.Serialization;

[Serializable]
public class RouteContent : DalvolixContent, IHasGrade
{
    public virtual RouteType Type { get { return RouteType.Unknown; } }

    public RouteGrade Grade { get; set; }

    public string Description { get; set; }

    public string Directions { get; set; }

    public int? Rating { get; set; }

    /// <summary>
    /// LevelCount is excluded from XML by XmlIgnore and marked Obsolete, so uses of it produce
    /// compiler warnings.
    /// </summary>
    [DoNotSerialize]
    [XmlIgnore]
    [Obsolete]
    public int LevelCount;
}

[Serializable]
public sealed class HikeRoute : RouteContent
{
    public override RouteType Type { get { return RouteType.Hike; } }

    public string PublicTransport { get; set; }

    public string Terrain { get; set; }

    public string NearestTown { get; set; }

    public string SeasonalVariations { get; set; }

    public string[] Equipment { get; set; }
}

[Serializable]
public sealed class BikeRoute : RouteContent
{
    public override RouteType Type { get { return RouteType.Bike; } }

    public string Terrain { get; set; }

    public string TrackCharacter { get; set; }
}

[Serializable]
public sealed class ClimbRoute : RouteContent
{
    public override RouteType Type { get { return RouteType.Climb; } }

    public string LocalGrade { get; set; }

    public string TimeRequired { get; set; }

    public MountaineeringRouteType ClimbType { get; set; }

    public string Aspect { get; set; }

    public string Access { get; set; }

    public string Season { get; set; }
}
