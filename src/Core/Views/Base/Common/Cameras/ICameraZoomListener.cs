/*
 * Called with the ICameraZoom source through OnCameraZoomed.
 */
namespace Assets.Core.Views.Base.Common.Cameras
{
    public interface ICameraZoomListener
    {
        void OnCameraZoomed(ICameraZoom source);
    }
}
