/*
 * Base enums classifying routes, map zones and mountaineering route types.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    #region Base Types

    public enum RouteType
    {
        /// <summary>
        /// Unknown is zero, so an unset RouteType reads as Unknown.
        /// </summary>
        Unknown = 0,
        Hike,
        Bike,
        Climb
    }

    public enum ZoneType
    {
        /// <summary>
        /// None is zero, the default for an unset ZoneType.
        /// </summary>
        None = 0,
        Moguls,
        Crevasses,
        OutOfBounds,
        Cliffs,
        OffPiste,
        FunPark,
        ImpenetrableForest,
        AvalancheHotSpot,
        Flats,
        Aspect,
        Beginners,
        Gradient,
        Altitude,
        UnreliableData,
        SkiAreaBoundary,
        ProhibitedArea
    }

    public enum MountaineeringRouteType
    {
        Rock,
        Ice,
        Mixed
    }

    #endregion
}
