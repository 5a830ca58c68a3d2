/*
 * Enumerations describing map content and app settings: piste grades, lift kinds, map object and
 * symbol types, route ratings, path and label kinds, season, activity, sharing targets, map
 * layers, region and scene. Most values are implicit and count up from zero; where a member is
 * given a number, later implicit members continue from it.
 */
namespace AssemblyCSharp
{
	public enum PisteType
	{
		/// <summary>
		/// Unknown is zero, so an unset PisteType field reads as Unknown.
		/// </summary>
		Unknown = 0,
        Green,
        Blue,
        Red,
        Black,
        Itinerary,
        OffPiste,
        DoubleBlack,
        Extreme
	}

	public enum LiftType
	{
		/// <summary>
		/// LiftType has no zero fallback member, so default(LiftType) is Carpet.
		/// </summary>
		Carpet,
		Button,
		TBar,
		Chair,
		Drag,
		ExpressChair,
		Gondola,
		CableCar,
		Funicular,
        Rope,
        DragDifficult,
        Funitel,
        Cage
	}

    public enum MapObjectType
    {
        Piste,
        OffPiste,
        Restaurant,
        Cafe,
        Bar,
        Route
    }

    public enum ServiceType
    {
        BarSnack,
        SelfService,
        TableService,
        OutdoorSeating,
        Alcohol,
        HotFood
    }

    public enum Platform
    {
        iOS,
        Android,
        CrossPlatform
    }

    public enum RouteGrade
    {
        Unknown = 0,

        /// <summary>
        /// Grades step by 100 from Easy=100 to Extreme=500, leaving Unknown at 0.
        /// </summary>
        Easy = 100,
        Moderate = 200,
        Difficult = 300,
        Severe = 400,
        Extreme = 500
    }

    public enum RouteFinding
    {
        Unknown = 0,
        Easy,
        SomeDifficulty,
        Complex,
        VeryComplex
    }

    public enum SkiSeriousness
    {
        Unknown = 0,
        NotSerious,
        QuiteSerious,
        Serious,
        VerySerious
    }

    public enum SkiDifficulty
    {
        Unknown = 0,
        Easy,
        Medium,
        Difficult,
        VeryDifficult,
        Extreme
    }

    public enum PathType
    {
        Unknown = 0,
        /// <summary>
        /// Value 2 has no member; TrunkRoad is 3 and later members continue from it, so Railway is
        /// 8.
        /// </summary>
        Motorway = 1,
        TrunkRoad = 3,
        SecondaryRoad,
        MinorRoad,
        Track,
        FootPath,
        Railway
    }

    public enum SymbolType
    {
        /// <summary>
        /// Implicit numbering runs from Restaurant=0 to TrailHead=19, so default(SymbolType) is
        /// Restaurant.
        /// </summary>
        Restaurant,
        Cafe,
        Bar,
        FirstAid,
        Information,
        CarPark,
        ViewPoint,
        BusStop,
        Toilets,
        FunPark,
        Slalom,
        TransceiverPractice,
        JumpZone,
        SkierCross,
        WebCam,
        Danger,
		ComfortStation,
		Hut,
        ResortLink,
        TrailHead
    }

    public enum MapLabelType
    {
        Unknown = 0,
        Summit,
        SpotHeight,
        Building,
        Place,
        Hamlet,
        Village,
        Town,
        City,
        Glacier,
        River,
        Lake,
        Sea,
        TopographicalFeature
    }


    public enum MapSeason
    {
        Winter,
        Summer
    }

    public enum MapActivity
    {
        Ski,
        Hike,
        Bike,
        Climb,
        SkiTour
    }

    public enum MapType
    {
        /// <summary>
        /// Destination is zero, the default MapType.
        /// </summary>
        Destination = 0,
        Journey
    }

    public enum SharingToPlatform
    {
        Facebook,
        Twitter,
        Email,
        Youtube
    }
    public enum SharingFromPlatform
    {
        MapObject,
        Stats
    }

    public enum LayerType
    {
        /// <summary>
        /// None is zero, so an unset LayerType means no layer.
        /// </summary>
        None = 0,
        Topography,
        Altitude,
        Gradient,
        Aspect,
        AvalancheRisk,
        Insolation,
        InSun,
        Flats
    }

    public enum Region
    {
        Europe,
        USA
    }

    public enum SceneType
    {
        None = 0,
        Map,
        DownloadData
    }
}
