/*
 * Angle helpers that work in degrees: conversions, wrapping, compass aspect from an east/north
 * vector, slope gradient and the side lengths of a slope triangle. Sin, Cos and Tan take degrees,
 * and Atan, Asin and Acos return degrees, all by converting around System.Math.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
    public static class Trig
    {
        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / System.Math.PI);
        }

        public static double DegreeToRadian(double angle)
        {
            return System.Math.PI * angle / 180.0;
        }

        /// <summary>
        /// Wraps only once in each direction, so only sums in [-360, 720) end up in [0, 360); e.g.
        /// 350 + 30 gives 20.
        /// </summary>
        public static double AddRotation(double aspect, double rotation)
        {
            double correctedAspect = aspect + rotation;

            // Keep the aspect within 0-360 when rotating
            if (correctedAspect >= 360)
            {
                correctedAspect -= 360;
            }
            if (correctedAspect < 0)
            {
                correctedAspect += 360;
            }

            return correctedAspect;
        }
        public static double CalculateAspect(float x, float y)
        {
            // Compass notation for x and z different from a normal cartesian plane
            // z = north
            // x = east
            // ..which is why the complicated if statement below is needed to calculate the true aspect.
            double aspect = Trig.RadianToDegree(System.Math.Atan(GetPositive(x) / GetPositive(y)));

            bool rotate = false;
            double rotation = 0;

            if (x < 0) 
            {
                if (y < 0)
                    rotation = 180;
                else 
                {
                    rotate = true;
                    rotation = 270;
                }
            } 
            else 
            {
                if (y < 0) 
                {
                    rotate = true;
                    rotation = 90;
                }
            }

            // Traced for unit vectors: (1,1) gives 45, (1,-1) gives 90-45+90 = 135, (-1,-1) gives
            // 45+180 = 225 and (-1,1) gives 90-45+270 = 315, clockwise from north. y = 0 makes the
            // ratio infinite, so (1,0) gives 90 and (-1,0) gives 270, while (0,0) gives NaN.
            if (rotate) 
            {
                aspect = 90 - aspect;
            }

            return AddRotation(aspect, rotation);
        }
        /// <summary>
        /// Returns degrees, negative when z is negative. A zero horizontal length gives ±90, or NaN
        /// when z is also zero.
        /// </summary>
        public static double CalculateGradient(float z, float vectorHorizontalLength)
        {
            double gradient = Trig.RadianToDegree(System.Math.Atan(System.Math.Abs(z) / vectorHorizontalLength));
            if (z < 0) 
            {
                gradient = -gradient;
            }
            return gradient;
        }
        public static float GetGradientRatio(float height, float distance)
        {
            return height / distance;
        }
        /// <summary>
        /// VectorLength3D gives the hypotenuse and VectorLength2D below gives the base of the slope
        /// triangle for rise z: z = 10 at 30 degrees gives 20 and about 17.32. A zero gradient
        /// divides by zero.
        /// </summary>
        public static float VectorLength3D(float z, double gradient)
        {
            return Convert.ToSingle(z / System.Math.Sin(Trig.DegreeToRadian(gradient)));
        }
        public static float VectorLength2D(float z, double gradient)
        {
            return Convert.ToSingle(z / System.Math.Tan(Trig.DegreeToRadian(gradient)));
        }
        /// <summary>
        /// Plain Euclidean length, e.g. (3, -4) gives 5.
        /// </summary>
        public static float VectorLength2D(float x, float y)
        {
            return Convert.ToSingle(System.Math.Sqrt(System.Math.Pow(GetPositive(x), 2) + System.Math.Pow(GetPositive(y), 2)));
        }
        public static double GetPositive(double value)
        {
            double posValue = value;
            if (value < 0) 
            {
                posValue = -posValue;
            }
            return posValue;
        }
        public static double Tan(double value)
        {
            return System.Math.Tan(Trig.DegreeToRadian(value));
        }
        public static double Sin(double value)
        {
            return System.Math.Sin(Trig.DegreeToRadian(value));
        }
        public static double Cos(double value)
        {
            return System.Math.Cos(Trig.DegreeToRadian(value));
        }
        public static double Atan(double value)
        {
            return Trig.RadianToDegree(System.Math.Atan(value));
        }
        /// <summary>
        /// Inputs outside [-1, 1] give NaN, as does Acos below.
        /// </summary>
        public static double Asin(double value)
        {
            return Trig.RadianToDegree(System.Math.Asin(value));
        }
        public static double Acos(double value)
        {
            return Trig.RadianToDegree(System.Math.Acos(value));
        }

        public static double TranslateToRotationalAngle(double value)
        {
            // Assumes that the domain of the angle is greater than/equal to 360 or less than/equal to -360 (i.e a cyclic domain over a numberline)
            double divisionByFullRotation = System.Math.Floor(value / 360);
            // Floor keeps the result in [0, 360) for negative input too: -30 becomes 330 and 725
            // becomes 5.
            double equivalentNumber = value - (divisionByFullRotation * 360);
            return equivalentNumber;
        }

    }
}
