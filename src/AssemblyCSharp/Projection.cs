/*
 * Converts between latitude/longitude in degrees and planar metres with the orthographic
 * projection centred on a map's projection origin, using the map's EarthRadius. It also gives the
 * WGS 84 ellipsoid radius at a given latitude.
 */
using System;
using UnityEngine;


namespace AssemblyCSharp
{
    public static class Projection
    {
        // earth radii in meters (from WGS 84)
        public const double kEquatorialRadius = 6378137f;
        public const double kPolarRadius = 6356752.31424518;
        public const double kAverageRadius = 6367444.65712259;

        /// <summary>
        /// Inverse orthographic projection: c is the planar distance from the origin and asin(c/R)
        /// the angular distance, so c above EarthRadius gives NaN. At c = 0, oneOverC is 0 and
        /// atan2(0, 0) is 0, so the origin maps back exactly to the origin latitude and longitude.
        /// </summary>
        public static WorldPoint ConvertOrthographicToGeographic(Vector2 position, MapMetaData mapMetaData)
        {
            // convert origin in geographic coordinates to radians
            double originLatitudeRad = (Math.PI / 180.0) * mapMetaData.ProjectionOriginLatitude;       // p_1 [rad]
            double originLongitudeRad = (Math.PI / 180.0) * mapMetaData.ProjectionOriginLongitude;     // rho_0 [rad]

            // A zero radius is only logged; the computation still runs.
            if (mapMetaData.EarthRadius == 0)
            {
                Debug.LogError("Earth radius is 0");
            }

            // compute from the orthographic point back to geographic coordinates
            double x = position.x;
            double y = position.y;
            double c = Math.Sqrt(x * x + y * y);     // distance from the origin
            double distanceRad = Math.Asin(c / mapMetaData.EarthRadius);     // angular distance [rad]
            double oneOverC = (c == 0.0) ? 0.0 : 1.0 / c;

            double latitudeRad = Math.Asin(Math.Cos(distanceRad) * Math.Sin(originLatitudeRad) + ((y * Math.Sin(distanceRad) * Math.Cos(originLatitudeRad))) * oneOverC);     // latitude [rad]
            double longitudeRad = originLongitudeRad + Math.Atan2(x * Math.Sin(distanceRad), (c * Math.Cos(originLatitudeRad) * Math.Cos(distanceRad) - y * Math.Sin(originLatitudeRad) * Math.Sin(distanceRad)));   // longitude

            double latitudeDeg = (180.0 / Math.PI) * latitudeRad;       // latitude [degrees]
            double longitudeDeg = (180.0 / Math.PI) * longitudeRad;     // longitude [degrees]

            return new WorldPoint(latitudeDeg, longitudeDeg);
        }

        /// <summary>
        /// Treats x and z as the ground plane and passes height y through as the WorldPoint's third
        /// value.
        /// </summary>
        public static WorldPoint ConvertOrthographicToGeographic(Vector3 position, MapMetaData mapMetaData)
        {
            var w = ConvertOrthographicToGeographic(new Vector2(position.x, position.z), mapMetaData);
            return new WorldPoint(w.Latitude, w.Longitude, position.y);
        }

        /// <summary>
        /// Forward orthographic projection; x grows eastward from the origin longitude and y
        /// northward. Example: the origin itself gives (0, 0).
        /// </summary>
        public static Vector2 ConvertGeographicToOrthographic(double lat, double lon, MapMetaData mapMetaData)
        {
            // convert geographic coordinates to radians
            double latitudeRad = (Math.PI / 180.0) * lat;               // phi [rad]
            double longitudeRad = (Math.PI / 180.0) * lon;              // lambda [rad]
            double originLatitudeRad = (Math.PI / 180.0) * mapMetaData.ProjectionOriginLatitude;       // p_1 [rad]
            double originLongitudeRad = (Math.PI / 180.0) * mapMetaData.ProjectionOriginLongitude;     // rho_0 [rad]

            // compute orthographic projection
            double x = mapMetaData.EarthRadius  * Math.Cos(latitudeRad) * Math.Sin(longitudeRad - originLongitudeRad);
            double y = mapMetaData.EarthRadius * (Math.Cos(originLatitudeRad) * Math.Sin(latitudeRad) - Math.Sin(originLatitudeRad) * Math.Cos(latitudeRad) * Math.Cos(longitudeRad - originLongitudeRad));

            return new Vector2((float)x, (float)y);
        }

        /// <summary>
        /// Geocentric radius of the WGS 84 ellipsoid: the square root of ((a²cosφ)² + (b²sinφ)²)
        /// over ((a cosφ)² + (b sinφ)²). It gives the equatorial radius at 0 degrees and the polar
        /// radius at 90.
        /// </summary>
        public static double GetEarthRadiusAtSpecifiedLatitude(double latDegrees)
        {
            double latRadians = (Math.PI / 180.0) * latDegrees;
            double equatorialRadius = kEquatorialRadius;
            double polarRadius = kPolarRadius;
            return Math.Sqrt((Math.Pow(equatorialRadius * equatorialRadius * Math.Cos(latRadians), 2) + Math.Pow(polarRadius * polarRadius * Math.Sin(latRadians), 2)) / (Math.Pow(equatorialRadius * Math.Cos(latRadians), 2) + Math.Pow(polarRadius * Math.Sin(latRadians), 2)));
        }
    }
}
