/*
 * Static helpers for angle clamping, vector math, epsilon comparisons and decimal rounding,
 * several of them as extension methods.
 */
#region

using System;
using UnityEngine;

#endregion

namespace Assets.Core.Dependencies.Utility
{
    public static class MathHelper
    {
        /// <summary>
        /// Wraps value into 0..360, then, if it lies outside the allowed range, moves it to
        /// whichever bound is nearer by shortest angular distance. C# % keeps the sign, so -30
        /// becomes -30 and then 330.
        /// </summary>
        public static float ClampAngle(float value, float min, float max)
        {
            value = value%360f;
            if (value < 0f) value += 360.0f;

            bool isInvertedRange = min > max;
            // When min > max the range wraps through 0. For example, min 300 and max 60 allow
            // 300..360 and 0..60, and value is outside only if it is both below min and above max.
            var isBeyond = !isInvertedRange && (value < min || value > max) ||
                           isInvertedRange && (value < min && value > max);

            if (isBeyond)
            {
                // Example: value 100 with range 300..60 gives toMin -160 and toMax -40, so max
                // wins and the result is 60.
                float toMin = Mathf.DeltaAngle(value, min);
                float toMax = Mathf.DeltaAngle(value, max);
                bool minIsCloser = Mathf.Abs(toMin) < Mathf.Abs(toMax);
                value += minIsCloser ? toMin : toMax;
            }

            // The result is not wrapped again: 350 with range 20..40 moves by +30 to 380, which is
            // 20 as an angle.
            return value;
        }

        public static void CrossFast(Vector3 lhs, Vector3 rhs, ref Vector3 result)
        {
            result.Set(lhs.y*rhs.z - lhs.z*rhs.y, lhs.z*rhs.x - lhs.x*rhs.z, lhs.x*rhs.y - lhs.y*rhs.x);
        }

        /// <summary>
        /// Vectors with a magnitude at or below 1e-5 become zero instead of being divided.
        /// </summary>
        public static void NormalizeFast(ref Vector3 result)
        {
            float magnitude = result.magnitude;
            if (magnitude > 1E-05f) result.Set(result.x/magnitude, result.y/magnitude, result.z/magnitude);
            else result.Set(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Returns the point of segment a–b closest to t. It projects t−a onto the unit direction
        /// and clamps the result to the ends. Example: a=(0,0,0), b=(10,0,0), t=(4,3,0) gives
        /// distance 4 and the point (4,0,0), while t=(-2,1,0) gives a.
        /// </summary>
        public static Vector3 GetHeightPoint(Vector3 t, Vector3 a, Vector3 b)
        {
            Vector3 t_d = t - a;
            // If a equals b, Unity's normalized yields a zero vector, so distance is 0 and a is
            // returned.
            Vector3 a_b = (b - a).normalized;
            
            float distance = Vector3.Dot(a_b, t_d);
            float d = Vector3.Distance(a, b);
            Vector3 result;

            if (distance <= 0)
            {
                result = a;
            }
            else if (distance >= d)
            {
                result = b;
            }
            else
            {
                Vector3 a_b_d = a_b*distance;
                Vector3 newVector = a + a_b_d;
                result = newVector;
            }

            return result;
        }

        /// <summary>
        /// Returns the smaller value, so the bound itself can come back:
        /// 10.RestrictIfGreaterThan(10) is 10.
        /// </summary>
        public static int RestrictIfGreaterThan(this int value, int upperBoundExclusive)
        {
            return Math.Min(value, upperBoundExclusive);
        }

        public static double RestrictIfGreaterThan(this double value, double upperBoundExclusive)
        {
            return Math.Min(value, upperBoundExclusive);
        }

        /// <summary>
        /// double.Epsilon is the smallest positive subnormal, so this holds only for 0 and
        /// ±double.Epsilon. Values like 1e-300 do not count as zero.
        /// </summary>
        public static bool IsZero(this double value)
        {
            return Math.Abs(value) <= double.Epsilon;
        }

        public static bool IsZero(this float value)
        {
            return Math.Abs(value) <= float.Epsilon;
        }

        public static bool IsGreaterThanZero(this double value)
        {
            return value > double.Epsilon;
        }

        public static bool IsGreaterThanZero(this float value)
        {
            return value > float.Epsilon;
        }

        /// <summary>
        /// No nonzero float difference is below float.Epsilon, so this is true only when the
        /// difference is exactly zero.
        /// </summary>
        public static bool IsEquals(this float value1, float value2)
        {
            return Math.Abs(value1 - value2) < float.Epsilon;
        }

        /// <summary>
        /// Floors at the given number of decimals: 1.237f with 2 digits gives floor(123.7)/100 =
        /// 1.23. Negative values go down, so -1.231 gives -1.24. The math is done in float and then
        /// widened, so float rounding error carries into the double result.
        /// </summary>
        public static double RoundToLower(this float value, int digits)
        {
            float pow = Mathf.Pow(10f, digits);
            return Mathf.Floor(value*pow)/pow;
        }

        public static double RoundToLower(this double value, int digits)
        {
            double pow = Math.Pow(10d, digits);
            return Math.Floor(value*pow)/pow;
        }

        /// <summary>
        /// Ceiling counterpart: 1.231f with 2 digits gives ceil(123.1)/100 = 1.24.
        /// </summary>
        public static double RoundToHigher(this float value, int digits)
        {
            float pow = Mathf.Pow(10f, digits);
            return Mathf.Ceil(value*pow)/pow;
        }

        public static double RoundToHigher(this double value, int digits)
        {
            double pow = Math.Pow(10d, digits);
            return Math.Ceiling(value*pow)/pow;
        }
    }
}
