using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
    /// <summary>
    /// Is to adjust the vertical position of the camera in a way
    /// that every pixel of the bound rectangle is visible within camera shot.
    /// There is no no limit for horizontal axis.
    /// Calculates the position relative to current shot size.
    /// If the bound height is less than camera shot height,
    /// lowest position may be negative.
    /// </summary>
    public class CameraSlider : MonoBehaviour
    {
        public UIDraggableCamera DraggableCamera;
        public UIWidget ConstraintWidget;
        private float _cameraHeight = 0;

        /// <summary>
        /// Measured in world units and cached after the first non-zero result, so later zoom
        /// changes are not picked up.
        /// </summary>
        public float CameraHeight
        {
            get
            {
                if (_cameraHeight < float.Epsilon)
                {
                    var cam = DraggableCamera.GetComponent<Camera>();
                    var bottom = cam.ViewportToWorldPoint(new Vector3(1, 0, cam.nearClipPlane));
                    var top = cam.ViewportToWorldPoint(new Vector3(1, 1, cam.nearClipPlane));
                    // Each camera has only an orthographical mode:
                    _cameraHeight = top.y - bottom.y;
                }
                return _cameraHeight;
            }
        }

        public float ContainerTopY
        {
            get
            {
                return ConstraintWidget.worldCorners[1].y;
            }
        }

        public float ContainerBottomY
        {
            get
            {
                return ConstraintWidget.worldCorners[0].y;
            }
        }

        /// <summary>
        /// Camera centre positions where the camera's top or bottom edge meets the widget's. E.g. a
        /// widget from 0 to 20 with camera height 8 gives top 16 and bottom 4.
        /// </summary>
        public float TopEdgeY
        {
            get
            {
                return ContainerTopY - CameraHeight / 2;
            }
        }

        public float BottomEdgeY
        {
            get
            {
                return ContainerBottomY + CameraHeight / 2;
            }
        }

        public Vector2 CameraPosition
        {
            get
            {
                return DraggableCamera.transform.position;
            }
        }

        /// <summary>
        /// Negative when the widget is shorter than the view, e.g. widget height 6 with camera
        /// height 8 gives -2.
        /// </summary>
        public float ConstraintWorldHeight
        {
            get
            {
                return TopEdgeY - BottomEdgeY;
            }
        }

        private float CurrentPosition
        {
            get
            {
                return (TopEdgeY - DraggableCamera.transform.position.y) / ConstraintWorldHeight;
            }
        }

        /// <summary>
        /// Depends on container height
        /// </summary>
        public void MoveProportionally(float proportion)
        {
            if (!DraggableCamera || !ConstraintWidget)
            {
                return;
            }

            // 0 puts the camera at the top position and 1 at the bottom. E.g. top 16, height 12
            // and 0.5 give y 10. x is kept and z becomes 0.
            proportion = Mathf.Clamp01(proportion);
            var y = TopEdgeY - ConstraintWorldHeight * proportion;
            DraggableCamera.transform.position = new Vector3(
                CameraPosition.x,
                y);
        }
    }
}
