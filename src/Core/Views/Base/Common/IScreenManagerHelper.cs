/*
 * Screen sizing helper. It checks availability, accepts new width and height, computes a maximum
 * camera zoom from a size, top and bottom constraints and an allowed gap, and logs device metrics.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public interface IScreenManagerHelper
    {
        bool IsAvaliable();
        void UpdateDimensions(int width, int height);
        
        float CalculateMaxZoom(
            Vector2 size, 
            int topConstrain, 
            int bottomConstrain, 
            float allowedCameraGap);

        void LogInfo(int deviceWidthPx, int deviceHeightPx, float deviceAspect, float deviceDiagonal, float deviceDpi, float imagePxPerPt, bool hdMode);
    }
}
