/*
 * Holds one geographic position as latitude, longitude, altitude and horizontal accuracy, together
 * with its model-space point from CoordinateGeometry. Each constructor first fixes the model
 * point, then calls SetLocation, which stores the values as floats and builds the Degree objects
 * that the display properties format. The constructors differ mainly in where altitude comes from:
 * the model point's y, a supplied value, or the source point.
 */
using UnityEngine;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AssemblyCSharp
{
    public class WorldLocation
    {
        public WorldLocation(float lat, float lon)
        {
            this.modelLocation = CoordinateGeometry.WorldToModel((double)lat, (double)lon);
            // Altitude is taken from the model point's y, and accuracy is zero, so
            // DisplayHorizontalAccuracy yields an empty string.
            this.SetLocation(lat, lon, this.modelLocation.y, 0.0f);
        }

        public WorldLocation(float lat, float lon, float alt, float hAccuracy, bool useModelAltitude)
        {
            this.modelLocation = CoordinateGeometry.WorldToModel((double)lat, (double)lon);

            // The model point keeps its own y only when useModelAltitude is true; the stored
            // Altitude is alt in both cases, so the two can differ.
            if(!useModelAltitude)
            {
                this.modelLocation.y = alt;
            }

            this.SetLocation(lat, lon, alt, hAccuracy);
        }

        public WorldLocation(LocationInfo locationInfo)
        {
            this.modelLocation = CoordinateGeometry.WorldToModel((double)locationInfo.latitude, (double)locationInfo.longitude);
            // The device's horizontal accuracy is kept, but altitude is taken from the model point
            // rather than from the location data.
            this.SetLocation(locationInfo.latitude, locationInfo.longitude, this.modelLocation.y, locationInfo.horizontalAccuracy);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyCSharp.WorldLocation"/> class.
        /// Calculates we and model latitude and longitude from the points in the model however the
        /// altitude remains that of the model point.
        /// </summary>
        /// <param name="modelPoint">Model vector point.</param>
        public WorldLocation(Vector3 modelPoint)
        {
            this.modelLocation = modelPoint;
            // Latitude, longitude and altitude all come from converting the given model point back
            // to world coordinates, while the point itself is kept as ModelLocation.
            WorldPoint wp = CoordinateGeometry.ModelToWorld(modelPoint);
            this.SetLocation((float)wp.Latitude, (float)wp.Longitude, wp.Altitude, 0.0f);
        }

        public WorldLocation(WorldPoint worldPoint, bool useModelAltitude)
        {
            this.modelLocation = CoordinateGeometry.WorldToModel(worldPoint.Latitude, worldPoint.Longitude);

            if(!useModelAltitude)
            {
                this.modelLocation.y = worldPoint.Altitude;
            }

            // Unlike the float constructor, Altitude is passed from the model point's y after any
            // override, so the stored Altitude and ModelLocation.y agree here.
            this.SetLocation((float)worldPoint.Latitude, (float)worldPoint.Longitude, this.modelLocation.y, 0.0f);
        }

        /// <summary>
        /// Model-space counterpart of the position, set before SetLocation in every constructor and
        /// exposed read-only.
        /// </summary>
        private Vector3 modelLocation;

        #region WorldLocation private instance variables

        private float latitude;
        private float longitude;
        private float altitude;
        private float horizontalAccuracy;

        private Degree latitudeDegrees;
        private Degree longitudeDegrees;

        #endregion

        #region WorldLocation Properties

        public Vector3 ModelLocation
        {
            get
            {
                return modelLocation;
            }
        }

        public float Latitude
        {
            get
            {
                return this.latitude;
            }
        }

        public float Longitude
        {
            get
            {
                return this.longitude;
            }
        }

        public float Altitude
        {
            get
            {
                return this.altitude;
            }
        }

        public float HorizontalAccuracy
        {
            get
            {
                return this.horizontalAccuracy;
            }
        }

        public string DisplayLatitude
        {
            get
            {
                return this.latitudeDegrees.ToString(true, 1);
            }
        }

        public string DisplayLongitude
        {
            get
            {
                return this.longitudeDegrees.ToString(false, 1);
            }
        }

        public string DisplayAltitude
        {
            get
            {
                return UnitConverter.ConvertToString(this.altitude);
            }
        }

        public string DisplayHorizontalAccuracy
        {
            get
            {
                // Rounded to whole metres, e.g. 4.6 gives "+/-5m"; zero or negative accuracy shows
                // nothing.
                return (this.horizontalAccuracy > 0.0f) ? string.Format("+/-{0:0}m", (object)this.horizontalAccuracy) : string.Empty;
            }
        }

        #endregion

        #region WorldLocation methods

        /// <summary>
        /// All constructors funnel through here; the Degree objects are rebuilt from the float
        /// values, so the display text matches Latitude and Longitude.
        /// </summary>
        private void SetLocation(float lat, float lon, float alt, float hAccuracy)
        {
            this.latitude = lat;
            this.longitude = lon;
            this.altitude = alt;
            this.horizontalAccuracy = hAccuracy;

            this.latitudeDegrees = new Degree((double)this.latitude);
            this.longitudeDegrees = new Degree((double)this.longitude);
        }

        /// <summary>
        /// Recomputes from latitude and longitude alone, so it ignores the stored ModelLocation and
        /// any altitude override applied to it.
        /// </summary>
        public Vector3 GetPosition()
        {
            return CoordinateGeometry.WorldToModel((double)this.latitude, (double)this.longitude);
        }
        #endregion
    }
}
