/*
 * Two components map a transform's local position or local scale to and from a bound Vector3
 * through a per-axis linear map, stored = bound * mul + add. GetValue inverts that map and
 * SetValue applies it.
 */
namespace Assets.Core.Views.Base.Common.Bindings.Geometry
{
	using UnityEngine;

	[AddComponentMenu("Bindings/Local Position Binding")]
	public class LocalPositionBinding : PollingVector3Binding {
		public Vector3 mul = Vector3.one;
		public Vector3 add = Vector3.zero;

		protected override Vector3 GetValue()
		{
			var value = gameObject.transform.localPosition;
			value.x -= add.x;
			value.y -= add.y;
			value.z -= add.z;
			// If mul is within float.Epsilon of zero on an axis, the division is skipped and only
			// add is removed, avoiding division by zero.
			if (Mathf.Abs(mul.x) > float.Epsilon) {
				value.x /= mul.x;
			}
			if (Mathf.Abs(mul.y) > float.Epsilon) {
				value.y /= mul.y;
			}
			if (Mathf.Abs(mul.z) > float.Epsilon) {
				value.z /= mul.z;
			}
			return value;
		}

		protected override void SetValue(Vector3 value)
		{
			// With mul.x=2 and add.x=1, setting x=3 gives local x=7, and GetValue returns
			// (7-1)/2=3.
			gameObject.transform.localPosition = new Vector3(value.x*mul.x+add.x, value.y*mul.y+add.y, value.z*mul.z+add.z);
		}
	}

	[AddComponentMenu("Bindings/Local Scale Binding")]
	public class LocalScaleBinding : PollingVector3Binding {
		public Vector3 mul = Vector3.one;
		public Vector3 add = Vector3.zero;

		protected override Vector3 GetValue()
		{
			var value = gameObject.transform.localScale;
			value.x -= add.x;
			value.y -= add.y;
			value.z -= add.z;
			if (Mathf.Abs(mul.x) > float.Epsilon) {
				value.x /= mul.x;
			}
			if (Mathf.Abs(mul.y) > float.Epsilon) {
				value.y /= mul.y;
			}
			if (Mathf.Abs(mul.z) > float.Epsilon) {
				value.z /= mul.z;
			}
			return value;
		}

		protected override void SetValue(Vector3 value)
		{
			// Same map as the position binding.
			gameObject.transform.localScale = new Vector3(value.x*mul.x+add.x, value.y*mul.y+add.y, value.z*mul.z+add.z);
		}
	}
}
