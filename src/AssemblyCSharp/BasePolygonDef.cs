using System;
using System.Xml.Serialization;
using AssemblyCSharp;

namespace AssemblyCSharp
{
    /// <summary>
    /// Base polygon def.
    /// </summary>
    [Serializable]
    public class BasePolygonDef
    {
        public BasePolygonDef()
        {
        }

        public BasePolygonDef(Line polygon)
        {
            this.ModelPolygon = polygon;
            // The world copy is made once here, so later edits to ModelPolygon do not update it.
            this.WorldPolygon = new WorldLine(polygon);
        }

        /// <summary>
        /// gets or sets the model polygonlist in model space
        /// </summary>
        /// <value>The polygonlist.</value>
        public Line ModelPolygon;

        /// <summary>
        /// gets or sets the world polygonlist in world space
        /// </summary>
        /// <value>The polygonlist.</value>
        public WorldLine WorldPolygon;
    }
}
