/*
 * Zoom scaler that adds a canvas group, a layout element and two thresholds between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	public class UUIActivityByCameraZoom : UUIZoomScaler
	{
		public CanvasGroup Target;

		public LayoutElement LayoutElement;

		[Range(0f, 1f)]
		public float ZoomThreshold;

		[Range(0f, 1f)]
		public float VisibilityThreshold;
	}
}
