using AssemblyCSharp;
using System;
using UnityEngine;

/// <summary>
/// Places this object as the sun: it sits at the map origin, is pushed back along its local Z by a
/// distance, then swung around the origin by the sun's azimuth and elevation.
/// </summary>
public class SunPositionFromDateTime : MonoBehaviour
{
    public float distanceFromTargetLatLon = 10000;

    public SunPositionFromDateTime()
    {

	}

	private void Start()
	{
		UpdateTransform(true, Terrascope.Instance.TerrainManager.MapMetaData, DateTime.Now, 1, distanceFromTargetLatLon);
	}

    //need to calculate relative to world space coordinates if setting position
    public void UpdateTransform(bool setPosition, MapMetaData metaData, DateTime dateTimeNow, float timeOffset, float distance)
    {
        var lat = (float)metaData.MapOriginLatitude;
        var lon = (float)metaData.MapOriginLongitude;

        var sunPosition = GetSunPosition(lat, lon, dateTimeNow, timeOffset);

        if (setPosition)
        {
			Vector3 newPos = CoordinateGeometry.WorldToModel(metaData.MapOriginLatitude, metaData.MapOriginLongitude, false);
			transform.position = newPos;
        }

		// The pivot for both rotations is read before the translate, so the object orbits the
		// origin at the given distance rather than turning in place.
		var terrainOrigin = transform.position;

        transform.Translate(new Vector3(0, 0, -distance));
        // Azimuth goes first about world up; the elevation axis is then taken from the
        // already-turned transform, so swapping these two calls changes the result.
        transform.RotateAround(terrainOrigin, Vector3.up, sunPosition.y);
		transform.RotateAround(terrainOrigin, transform.TransformDirection(Vector3.left), -sunPosition.x); //transform left as latitude is calculated around the north/south axis
    }

	/// <summary>
	/// Calculates the sun position given a location and time
	/// </summary>
	public static Vector3 GetSunPosition(float lat, float lon, DateTime time, float timeZoneOffset)
	{
        var dayOfYear = time.DayOfYear;
        var localTime = Convert.ToSingle(time.Hour) + Convert.ToSingle(time.Minute) / 60; //decimal  time
        var decimalTimeOfDay = localTime / 24; //fractional
        var decimalDay = Convert.ToSingle(dayOfYear) + decimalTimeOfDay;

        var localStandardTimeMeridian = 15f * timeZoneOffset; // standard meridian for timezone offset
        // 360/365 degrees per day, counted from day 81. For example, decimal day 172.5 gives about
        // 90.2, so the equation-of-time sine terms peak near mid-year.
        var gradiansFromDecimalDay = 0.9863013698630136 * (decimalDay - 81);

        //EoT = 9.87sin2B - 7.53cosB - 1.5sinB minutes
        //where B = [360 / 365](d - 81) in degrees
        var equationOfTime = 9.87 * Trig.Sin(gradiansFromDecimalDay * 2) - 7.53 * Trig.Cos(gradiansFromDecimalDay) - 1.5 * Trig.Sin(gradiansFromDecimalDay);
        // Four minutes of clock time per degree of longitude away from the zone meridian. For
        // example, lon 7.5 with offset 1 gives 4 * (7.5 - 15) = -30 minutes, before the equation
        // of time is added.
        var trueSolarTime = 4 * (lon - localStandardTimeMeridian) + equationOfTime;
        var localSolarTime = localTime + trueSolarTime / 60;

        //15(LST - 12) in degrees		
        var hourAngle = 15.0 * (localSolarTime - 12);
        //δ = 23.45 * sin(0.9856(d - 80)) where d is the day number = Dn
        var declination = 23.45 * Trig.Sin(gradiansFromDecimalDay);
             
        //sin a = cos LAT cos d cos H + sin LAT sin d
        var theta = Trig.Asin(Trig.Sin(lat) * Trig.Sin(declination) + Trig.Cos(lat) * Trig.Cos(declination) * Trig.Cos(hourAngle));
        //cos Z = [sin d cos LAT - cos d sin LAT cos H] / cos a
        var ceta = Trig.Acos((Trig.Sin(declination) * Trig.Cos(lat) - Trig.Cos(declination) * Trig.Sin(lat) * Trig.Cos(hourAngle)) / Trig.Cos(theta));

        // Acos only returns 0..180, so afternoon positions (positive hour angle) are mirrored into
        // 180..360.
        if (hourAngle > 0)
        {
            ceta = 360 - ceta;
        }

        // x is the elevation in degrees and y the azimuth shifted by 180; UpdateTransform reads
        // them in that order.
        var position = new Vector3((float)theta, (float)ceta - 180, 0);
		return position;
	}

   
}
