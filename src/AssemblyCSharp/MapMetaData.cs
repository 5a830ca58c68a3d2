namespace AssemblyCSharp {
    using System;
    using System.Linq;
    using UnityEngine;
    using System.Xml.Serialization;

    /// <summary>
    /// Meta data object for the map containing the properties such as name, region,
    /// origins etc
    /// </summary>
    [System.Serializable()]
    public class MapMetaData {
        private double mapOriginLatitude;
        private double mapOriginLongitude;

        /// <summary>
        /// Radius of the Earth (an approximation)
        /// </summary>
        private double earthRadius;

        /// <summary>
        /// Settings for ambient lighting in format (max, min, alpha)
        /// </summary>
        private Vector3 ambientLightSettings = new Vector3(100f, 250f, 0.3f);

        /// <summary>
        /// The reference lighting used by GetSatelliteTextureAmbient; it equals the field default,
        /// so an untouched map returns 0.
        /// </summary>
        public static readonly Vector3 kDefaultOldAmbientSettings = new Vector3(100f, 250f, 0.3f);

        // Satellite textures that have already been updated with baked-in
        // ambient lighting don't used the same tint as before - instead we
        // now use pure photographic colour with more controlled ambient lighting
        private Color satelliteTextureColor = Color.white;

        /// <summary>
        /// Remove from runtime, FM-1738
        /// </summary>
        [Obsolete("Remove from runtime, FM-1738", true)]
        private bool useProceduralTextures = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapMetaData"/> class.
        /// </summary>
        public MapMetaData() {
        }

        /// <summary>
        /// Gets or sets the name of the map (e.g. Three Peaks)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the map
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the caption of the map i.e. name and description
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>
        /// The region.
        /// </value>
        public Region Region { get; set; }

        /// <summary>
        /// Gets or sets the projection origin latitude.
        /// </summary>
        /// <value>
        /// The projection origin latitude.
        /// </value>
        public double ProjectionOriginLatitude { get; set; }

        /// <summary>
        /// Gets or sets the projection origin longitude.
        /// </summary>
        /// <value>
        /// The projection origin longitude.
        /// </value>
        public double ProjectionOriginLongitude { get; set; }

        /// <summary>
        /// Gets or sets the size of the latitude equal to 1 degree.
        /// </summary>
        /// <value>
        /// The size of the latitude.
        /// </value>
        public float LatitudeDegreeSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the logitude equal to 1 degree.
        /// </summary>
        /// <value>
        /// The size of the logitude.
        /// </value>
        public float LongitudeDegreeSize { get; set; }

        /// <summary>
        /// Gets or sets the map origin z offset.
        /// </summary>
        /// <value>
        /// The map origin z offset.
        /// </value>
        public float MapOriginZOffset { get; set; }

        /// <summary>
        /// Gets or sets the map origin x offset.
        /// </summary>
        /// <value>
        /// The map origin x offset.
        /// </value>
        public float MapOriginXOffset { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use file encryption].
		/// </summary>
		/// <value>
		/// <c>true</c> if [use file encryption]; otherwise, <c>false</c>.
		/// </value>
		[Obsolete("Remove from runtime, FM-1738")]
		public bool UseFileEncryption { get; set; }

        /// <summary>
        /// Gets or sets the default camera position.
        /// </summary>
        /// <value>
        /// The default camera position.
        /// </value>
        public Vector3 DefaultCameraPosition { get; set; }

        /// <summary>
        /// Gets or sets the default camera rotation.
        /// </summary>
        /// <value>
        /// The default camera rotation.
        /// </value>
        public Vector3 DefaultCameraRotation { get; set; }

        /// <summary>
        /// Gets or sets the default light rotation.
        /// </summary>
        /// <value>
        /// The default light rotation.
        /// </value>
        public Vector3 DefaultLightRotation { get; set; }

        /// <summary>
        /// Gets or sets the default light settings to be applied in format (intensity, softness, shadow strength).
        /// </summary>
        /// <value>
        /// The default light settings.
        /// </value>
        public Vector3 DefaultLightSettings { get; set; }

        /// <summary>
        /// Gets or sets the fill light settings.
        /// </summary>
        /// <value>
        /// The fill light settings.
        /// </value>
        public Vector3 FillLightSettings { get; set; }

        /// <summary>
        /// Gets or sets the ambient light settings.
        /// </summary>
        /// <value>
        /// The ambient light settings.
        /// </value>
        public Vector3 AmbientLightSettings
        {
	        get { return this.ambientLightSettings; }
	        set { this.ambientLightSettings = value; }
        }

        /// <summary>
        /// Gets the amount to lerp between 100-250:0.3 and the newly assigned AmbientLightSettings
        /// i.e. when this is combined with the Lambert lighting formula in the shader, we can place baked lighting
        /// in the new satellite textures which introduces more directional lighting.
        /// In short: If we have new values that amount to a brighter atmosphere, we return a number greater than
        /// 0 to be passed into the shader.
        /// </summary>
        /// <returns>Y value which has hard-coded things in it: (Lerp(AmbientLightSettings.x, AmbientLightSettings.y, AmbientLightSettings.z) - Lerp(100, 250, 0.3)) / 255f</returns>
        public float GetSatelliteTextureAmbient()
        {
            // EG: With the old settings (between x 100 to y 250 with lerp value z 0.3 becomes 145), When we have
            // new ambient lighting values of from x 100 to y 250 with the exact same lerp - 0.3:
            // if we use the old values of x 100 to y 250 we get a brighter scene when we have ambient lighting baked in, because with the lerp value of 0.3, the final amount of darkness in the texture gets applied less.
            // to counteract and to get back to a brightness that is similar to when we didn't have this directional baked in the texture we would need to do something like this:

            // The old settings:
            // Lerp(100, 250, 0.3) = 145

            // The new settings:
            // Lerp(100, 250, 200/255) = 214.90196

            // To counteract this amount of baked-in "brightness" we would take the toal amount of light (214.90196)
            // from the new settings and divide it by 145.
            // 214.90196/145 = 1.4820823
            // So then if we wish to get back to roughly the same level of brightness we were before with this darkest atmosphere,
            // we would get darkness level of 0.4820823 (after subtracting 1)... and
            // Lerp(0.4820823) gives 100 darkness for the whole scene (i.e. texture is black)
            // in the shader like this: col = lerp(col, _Color, altitude + extra)

            // To keep it to 0-1 range, rather than retruning the above number, a smaller number is returned:
            // If we then want to modify the above number to represter the "darkness" amount,
            // we can take away one. that's what this return value is doing.
            // Because the shader will then receive a brighter texture, it needs a near 0 value so that when the Lerp() happens
            // it is receiving a number very close to zero (i.e. barely any darkness) or potentially a negative number (which would mean it contributes positively to the brightness of the frag)

            float maxAmbientLight = MathUtils.Lerp(AmbientLightSettings.x, AmbientLightSettings.y, AmbientLightSettings.z);
            float maxAmbientLight2 = MathUtils.Lerp(kDefaultOldAmbientSettings.x, kDefaultOldAmbientSettings.y, kDefaultOldAmbientSettings.z);
            // Divided by 255 to give a shader offset. With the default 100, 250, 0.3 the result is
            // 0, and a brighter setting gives a positive value.
            float extraAmbientLight = (maxAmbientLight - maxAmbientLight2) / 255.0f;
            return extraAmbientLight;
        }

        /// <summary>
        /// The new satellite textures have ambient lighting baked-in
        /// so we apply a tint of white by default. (note: anything above 1 here applies a brightening effect).
        /// </summary>
        /// <value>
        /// The satellite texture color.
        /// </value>
        public Color SatelliteTextureColor
        {
            get { return satelliteTextureColor; }
			set { this.satelliteTextureColor = value; }
        }
               
        /// <summary>
        /// Gets or sets the sun azimuth.
        /// </summary>
        /// <value>
        /// The sun azimuth.
        /// </value>
        public float SunAzimuth { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use generated houses].
		/// </summary>
		/// <value>
		/// <c>true</c> if [use generated houses]; otherwise, <c>false</c>.
		/// </value>
		[Obsolete("Remove from runtime, FM-1738")]
		public bool UseGeneratedHouses { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use procedural textures].
		/// </summary>
		/// <value>
		/// <c>true</c> if [use procedural textures]; otherwise, <c>false</c>.
		/// </value>
		[Obsolete("Remove from runtime, FM-1738", true)]
		public bool UseProceduralTextures
		{
			get { return useProceduralTextures; }
			set { this.useProceduralTextures = value; }
		}

        /// <summary>
        /// Gets the map origin's latitude.
        /// </summary>
        /// <value>
        /// The map origin latitude.
        /// </value>
        public double MapOriginLatitude
        {
            get { return this.mapOriginLatitude; }
        }

        /// <summary>
        /// Gets the map origin's longitude.
        /// </summary>
        /// <value>
        /// The map origin longitude.
        /// </value>
        public double MapOriginLongitude
        {
            get { return this.mapOriginLongitude; }
        }

        /// <summary>
        /// Gets or sets earth radius (an approximation).
        /// </summary>
        [XmlIgnoreAttribute]
        [DoNotSerialize]
        public double EarthRadius
        {
            get
            {
                return this.earthRadius;
            }
            set
            {
                this.earthRadius = value;
            }
        }

        /// <summary>
        /// Initialises this instance and some properties.
        /// </summary>
        public void Initialise()
        {
            // The radius is set here before the projection calls below, which read it from this
            // instance.
            this.earthRadius = 6367444.65712259;

            // The calls use absolute latitude and longitude, so the degree sizes below come from
            // the northern and eastern side of the origin.
            var currentCenterPoint = Projection.ConvertGeographicToOrthographic(
                Math.Abs(this.ProjectionOriginLatitude), Math.Abs(this.ProjectionOriginLongitude), this);

            var eastPoint = Projection.ConvertGeographicToOrthographic(
                Math.Abs(this.ProjectionOriginLatitude), Math.Abs(this.ProjectionOriginLongitude) + 0.5, this);

            var northPoint = Projection.ConvertGeographicToOrthographic(
                Math.Abs(this.ProjectionOriginLatitude) + 0.5, Math.Abs(this.ProjectionOriginLongitude), this);

            // Offsets of half a degree are doubled to give units per whole degree.
            this.LongitudeDegreeSize = (eastPoint.x - currentCenterPoint.x) * 2;
            this.LatitudeDegreeSize = (northPoint.y - currentCenterPoint.y) * 2;

            // The map origin is the projection origin moved by the offsets converted to degrees.
            // For example, a z offset of 500 with 1000 per degree adds 0.5 degrees.
            this.mapOriginLatitude = this.ProjectionOriginLatitude + this.MapOriginZOffset / this.LatitudeDegreeSize;
            this.mapOriginLongitude = this.ProjectionOriginLongitude + this.MapOriginXOffset / this.LongitudeDegreeSize;
        }
    }
}
