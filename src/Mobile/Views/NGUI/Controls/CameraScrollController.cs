namespace Assets.Mobile.Views.NGUI.Controls
{
    using Assets.Mobile.Views.NGUI.Extensions.Cameras;

    using UnityEngine;

    /// <summary>
    /// The camera resize controller.
    /// Subscribes on widget OnSizeChanged event 
    /// and calls camera top rect resize and camera constrain to bounds. 
    /// </summary>
    [RequireComponent(typeof(UIWidget))]
    public class CameraScrollController : Assets.Core.Views.Base.Common.Cameras.CameraDepthSetter
    {
        /// <summary>
        /// The draggable camera [Assuming it exists].
        /// </summary>
        public UIDraggableCamera DraggableCamera;

        /// <summary>
        /// The widget resizer.
        /// </summary>
        public CameraToWidgetResizer WidgetResizer;

        /// <summary>
        /// The start method.
        /// </summary>
        public void Start()
        {
            // Without a resizer nothing is subscribed, and DraggableCamera must be set whenever
            // one is. A size change of the crop rect or of this widget refits the camera rect and
            // pulls the camera back inside its bounds.
            if (!WidgetResizer)
            {
                return;
            }

            WidgetResizer.CropRect.OnSizeChanged += ResizeCameraRect;
            GetComponent<UIWidget>().OnSizeChanged += ResizeCameraRect;
        }

        private void ResizeCameraRect()
        {
            WidgetResizer.Exec();
            DraggableCamera.ConstrainToBounds(true);
        }
    }
}
