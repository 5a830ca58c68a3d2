/*
 * Converts positions between geographic latitude and longitude, a flat projected plane, the 3D
 * model space and the screen. World points go through Projection to a Vector2 plane point. Plane
 * points become model points by putting plane x in model x, plane y in model z and a terrain
 * altitude in model y. Overloads that take no MapMetaData or heightmap use the map metadata and
 * terrain manager of the shared Terrascope instance, so that instance and its terrain must already
 * exist. Screen conversions use Camera.main and the terrain raycast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public class CoordinateGeometry : CoordinateGeometryBase
    {
        public CoordinateGeometry()
        {
        }

        /// <summary>
        /// Works in two steps: it projects latitude and longitude with the current map metadata,
        /// then lifts the plane point onto the terrain manager's altitude. Surface defaults to
        /// true.
        /// </summary>
        public static Vector3 WorldToModel(double latitude, double longitude, bool surface = true)
        {
            Vector2 planePoint = WorldToPlane(latitude, longitude);
            return PlaneToModel(planePoint, surface);
        }

        public static Vector3 WorldToModel(WorldPoint worldPoint, bool surface)
        {
            return WorldToModel(worldPoint, surface, Terrascope.Instance.TerrainManager.MapMetaData);
        }

        public static Vector3 WorldToModel(WorldPoint worldPoint, bool surface, MapMetaData mapMetaData)
        {
            Vector2 planePoint = WorldToPlane(worldPoint, mapMetaData);
            return PlaneToModel(planePoint, surface);
        }

        /// <summary>
        /// Same as the overload above, but the altitude comes from the given heightmap rather than
        /// the shared terrain manager.
        /// </summary>
        public static Vector3 WorldToModel(WorldPoint worldPoint, bool surface, TerrainHeightmap heightmap, MapMetaData mapMetaData)
        {
            Vector2 planePoint = WorldToPlane(worldPoint, mapMetaData);
            return heightmap.PlaneToModel(planePoint, surface);
        }

        public static Vector3 PlaneToModel(float x, float y, bool surface)
        {
            return PlaneToModel(new Vector2(x, y), surface);
        }
        
        public static Vector3 PlaneToModel(Vector2 planePoint, bool surface)
        {
            return PlaneToModel(planePoint, surface, Terrascope.Instance.TerrainManager);
        }

        /// <summary>
        /// Altitude is looked up at the plane point and the offset is added to it; e.g. plane (100,
        /// 250), altitude 40 and offset 2 give model (100, 42, 250).
        /// </summary>
        public static Vector3 PlaneToModel(Vector2 planePoint, float verticalOffset, bool surface)
        {
            float z = Terrascope.Instance.TerrainManager.GetAltitude(planePoint.x, planePoint.y, surface);
            return new Vector3(planePoint.x, z + verticalOffset, planePoint.y);
        }

        /// <summary>
        /// Output keeps the input order, with one terrain lookup per point; an empty array gives an
        /// empty array.
        /// </summary>
        public static Vector3[] PlaneToModel(Vector2[] planePoints, float verticalOffset, bool surface)
        {
            List<Vector3> ret = new List<Vector3>();
            foreach (Vector2 planePoint in planePoints)
            {
                ret.Add(PlaneToModel(planePoint, verticalOffset, surface));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Returns null, not an empty list, when worldPoints is null. With useModelAltitude the
        /// height comes from the given terrain; otherwise each point keeps its own Altitude and
        /// terrain is not touched.
        /// </summary>
        public static List<Vector3> WorldToModel(List<WorldPoint> worldPoints, bool useModelAltitude, bool surface, TerrainHeightmap terrain, MapMetaData mapMetaData)
        {
            List<Vector3> points = null;

            if (worldPoints != null)
            {
                points = new List<Vector3>();

                foreach (WorldPoint point in worldPoints)
                {
                    Vector2 planePoint = WorldToPlane(point, mapMetaData);

                    Vector3 modelPoint;
                    if (useModelAltitude)
                    {
                        modelPoint = terrain.PlaneToModel(planePoint, surface);
                    }
                    else
                    {
                        modelPoint = new Vector3(planePoint.x, point.Altitude, planePoint.y);
                    }

                    points.Add(modelPoint);
                }
            }

            return points;
        }
        public static Vector2 WorldToPlane(WorldPoint worldPoint, MapMetaData mapMetaData)
        {
            return WorldToPlane(worldPoint.Latitude, worldPoint.Longitude, mapMetaData);
        }
        public static Vector2 WorldToPlane(WorldPoint worldPoint)
        {
            return WorldToPlane(worldPoint, Terrascope.Instance.TerrainManager.MapMetaData);
        }
        public static Vector2 WorldToPlane(double latitude, double longitude,MapMetaData mapMetaData)
        {
            return Projection.ConvertGeographicToOrthographic(latitude, longitude, mapMetaData);
        }
        public static Vector2 WorldToPlane(double latitude, double longitude)
        {
            return WorldToPlane(latitude, longitude, Terrascope.Instance.TerrainManager.MapMetaData);
        }
        public static WorldPoint ModelToWorld(Vector3 modelPoint, MapMetaData mapMetaData)
        {
            return Projection.ConvertOrthographicToGeographic(modelPoint, mapMetaData);
        }
        public static WorldPoint ModelToWorld(Vector3 modelPoint)
        {
            return ModelToWorld(modelPoint, Terrascope.Instance.TerrainManager.MapMetaData);
        }

        /// <summary>
        /// Every point is converted with the shared map metadata; a null array throws when foreach
        /// enumerates it.
        /// </summary>
        public static List<WorldPoint> ModelToWorld(Vector3[] modelPoints)
        {
            List<WorldPoint> worldPoints = new List<WorldPoint>();
            foreach (Vector3 pt in modelPoints)
            {
                worldPoints.Add(ModelToWorld(pt));
            }

            return  worldPoints;
        }




        /// <summary>
        /// Casts a ray from the main camera through the screen point onto the terrain. On a miss it
        /// returns false and target stays Vector3.zero, so check the result before using target.
        /// </summary>
        public static bool ScreenToModel(Vector3 screenPoint, bool surface, out Vector3 target)
        {
            bool isValid = false;
            target = Vector3.zero;

            Vector3 tmpPoint;
            
            Ray ray = Camera.main.ScreenPointToRay (screenPoint);
            if (TerrainFacade.Instance.Raycast(ray, out tmpPoint))
            {
                target = tmpPoint;
                isValid = true;
            }
            
            return isValid;
        }

        public static bool ScreenToModel(Vector2 screenPoint, bool surface, out Vector3 target)
        {
            Vector3 p = new Vector3(screenPoint.x, screenPoint.y, 0);     
            
            return ScreenToModel(p, surface, out target);
        }

        public static Vector3 ModelToScreen(Vector3 modelPoint)
        {
            // use z for depth.
            Vector3 screenPoint = Camera.main.WorldToScreenPoint (modelPoint);
            // Only pixel x and y are kept; the depth Unity returns in z is dropped.
            screenPoint.z = 0;
            return screenPoint;
        }
            
        public static string GetPointDisplayLocation(Vector3 modelPoint, int decimalPlaces = 2)
        {
            WorldPoint worldPoint = CoordinateGeometry.ModelToWorld(modelPoint);
            return String.Format("{0} {1}",
                                 new Degree(worldPoint.Latitude).ToString(true, decimalPlaces),
                                 new Degree(worldPoint.Longitude).ToString(false, decimalPlaces));
        }

        /// <summary>
        /// The cast to int truncates toward zero, so 12.9 shows as 12m and -3.7 as -3m.
        /// </summary>
        public static string GetPointDisplayAltitude(Vector3 modelPoint)
        {
            return String.Format("{0}m", (int)modelPoint.y);
        }
    }
}
