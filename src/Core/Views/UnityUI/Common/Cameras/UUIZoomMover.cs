/*
 * Slides the target transform between its starting local position and MaxPosition as the camera
 * zoom changes.
 */
#region usings

using UnityEngine;

#endregion

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
    public class UUIZoomMover : UUICameraClient
    {
        public Vector3 MaxPosition;

        private Vector3 _initialPos;

        protected override void Awake()
        {
            base.Awake();
            // The starting position is captured once, after base.Awake has run.
            _initialPos = _targetTransform.localPosition;
        }

        public override void HandleCameraChanges(float zoom)
        {
            // Zoom 0 gives MaxPosition and zoom 1 gives the starting position; Vector3.Lerp clamps
            // zoom to that range.
            _targetTransform.localPosition = Vector3.Lerp(MaxPosition, _initialPos, zoom);
        }
    }
}
