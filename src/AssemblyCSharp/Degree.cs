/*
 * Holds an angle two ways: as a signed decimal value, and as unsigned degrees, minutes and seconds
 * with a separate sign. It formats the angle as a DMS string with a compass letter for latitude or
 * longitude.
 */
using System;
using UnityEngine;
using AssemblyCSharp;

namespace AssemblyCSharp
{
    public class Degree
    {
        private int _degrees;
        private int _minutes;
        private float _seconds;
        /// <summary>
        /// The unsplit input, returned by DoubleValue; it stays 0 after the parameterless
        /// constructor.
        /// </summary>
        private double _doubleValue;
        private int _sign;

        public Degree()
        {

        }

        /// <summary>
        /// Chains to the decimal constructor first, so the sum is split before the checks below
        /// run; sign multiplies the sum, so 51, 30, 0 with sign -1 gives -51.5.
        /// </summary>
        public Degree(int degrees, int minutes, float seconds, int sign = 1)
            : this(sign * (degrees + (minutes / 60.0) + (seconds / 3600.0)))
        {
            if (degrees < 0 || minutes < 0 || seconds < 0.0f)
                throw new ArgumentException(String.Format("Cannot initialize new degree. Some of the values are negative. DMS: {0} {1} {2}", degrees, minutes, seconds));
            if (sign == 0)
                throw new ArgumentException("Cannot initialize new degree. Cannot determine sign, because the value is 0");

        }

        /// <summary>
        /// Splits the magnitude: -0.5 gives 0 degrees, 30 minutes, 0 seconds and sign -1, while
        /// DoubleValue keeps -0.5.
        /// </summary>
        public Degree(double degrees)
        {
            _doubleValue = degrees;

            var value = System.Math.Abs(degrees);

            _degrees = (int)Math.Floor(value);
            _minutes = (int)Math.Floor((value - _degrees) * 60.0);
            _seconds = 3600.0f * ((float)value - _degrees - ((float)_minutes / 60.0f));
            // Math.Sign returns 0 for zero, which ToString treats like a positive value (N or E).
            _sign = System.Math.Sign(degrees);
        }

        public double DoubleValue
        {
            get
            {
                return _doubleValue;
            }
        }

        public String ToString(bool isLatitude, int decimalPlaces)
        {
            string directionChar = string.Empty;

            int degrees = Math.Abs(_degrees);

            if (isLatitude)
            {
                directionChar = _sign >= 0 ? "N" : "S";
            }
            else
            {
                directionChar = _sign >= 0 ? "E" : "W";
            }

            // Only 0, 1 or 2 places are honoured; any other count falls back to one decimal place
            // for the seconds.
            switch (decimalPlaces)
            {
                case 0:
                    return string.Format("{0}°{1}'{2:0}\"{3}", degrees, _minutes, _seconds, directionChar); 
                case 1:                  
                    return string.Format("{0}°{1}'{2:0.0}\"{3}", degrees, _minutes, _seconds, directionChar);                     
                case 2:                  
                    return string.Format("{0}°{1}'{2:0.00}\"{3}", degrees, _minutes, _seconds, directionChar);
                default: 
                    return string.Format("{0}°{1}'{2:0.0}\"{3}", degrees, _minutes, _seconds, directionChar);
            }
        }
    }
}
