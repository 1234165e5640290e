/*
 * Scales the target transform between its Awake scale and MaxScale as the camera zoom changes.
 */
using UnityEngine;


namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	public class UUIZoomScaler : UUICameraClient
	{
		public Vector3 MaxScale;

		private Vector3 _initialScale;

		protected override void Awake()
		{
			base.Awake();
			_initialScale = _targetTransform.localScale;
		}

		public override void HandleCameraChanges(float zoom)
		{
			// Zoom 0 gives MaxScale, 1 the initial scale; Lerp clamps zoom to that range.
			_targetTransform.localScale = Vector3.Lerp(MaxScale, _initialScale, zoom);
		}
	}
}
