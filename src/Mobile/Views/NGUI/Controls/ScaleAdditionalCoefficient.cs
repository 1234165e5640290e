/*
 * Per-widget factor that MultiScaleModifier multiplies in when shrinking; the default of 1 leaves
 * the scale unchanged.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls {
	[ExecuteInEditMode]
	public class ScaleAdditionalCoefficient : MonoBehaviour {
		public float Coefficient = 1f;
	}
}
