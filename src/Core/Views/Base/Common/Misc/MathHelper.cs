/*
 * Angle clamping, cross product and normalization that write into a ref result, and epsilon
 * comparisons for float and double.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public static class MathHelper
	{
		public static float ClampAngle(float value, float min, float max)
		{
			// Brings the value into [0, 360): for example -30 % 360 is -30, which becomes 330.
			value %= 360;
			if (value < 0)
			{
				value += 360;
			}
			// When min > max, the allowed arc wraps through 0. With min 300 and max 60, 200 is
			// outside and needs clamping, while 20 is inside.
			var needClamp = (min <= max && (value < min || max < value)) || (max < min && value < min && max < value);
			if (needClamp)
			{
				var val1 = Mathf.DeltaAngle(value, min);
				var val2 = Mathf.DeltaAngle(value, max);

				var isVal1Small = (Mathf.Abs(val1) < Mathf.Abs(val2));
				// Snaps to the nearer bound along the circle. For 200 with min 300 and max 60,
				// DeltaAngle gives 100 and -140, so the result is 300.
				value += isVal1Small ? val1 : val2;
			}
			return value;
		}

		public static void CrossFast(Vector3 lhs, Vector3 rhs, ref Vector3 result)
		{
			result.Set(lhs.y * rhs.z - lhs.z * rhs.y,
					   lhs.z * rhs.x - lhs.x * rhs.z,
					   lhs.x * rhs.y - lhs.y * rhs.x);
		}

		public static void NormalizeFast(ref Vector3 result)
		{
			var magnitude = result.magnitude;

			// Magnitudes of 1E-05 or less yield the zero vector instead of dividing by a near-zero
			// length.
			if (magnitude > 1E-05f)
			{
				result.Set(result.x / magnitude,
						   result.y / magnitude,
						   result.z / magnitude);
			}
			else
			{
				result.Set(0.0f, 0.0f, 0.0f);
			}
		}

		public static bool IsZero(this double value)
		{
			// Double.Epsilon is the smallest positive double, so this holds only for 0 and
			// ±Epsilon.
			return Math.Abs(value) <= Double.Epsilon;
		}

		public static bool IsZero(this float value)
		{
			return Math.Abs(value) <= float.Epsilon;
		}

		public static bool IsGreaterThanZero(this double value)
		{
			return value > Double.Epsilon;
		}

		public static bool IsGreaterThanZero(this float value)
		{
			return value > float.Epsilon;
		}

		public static bool IsEquals(this float value1, float value2)
		{
			return Math.Abs(value1 - value2) < float.Epsilon;
		}
	}
}
