/*
 * Placeholder IScreenManagerHelper for Unity UI. It reports itself unavailable, and each other
 * member throws NotImplementedException, so IsAvaliable is the only member that can be called
 * without an exception.
 */
using System;
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common
{
    public class ScreenManagerHelperUUI : IScreenManagerHelper
    {
        public bool IsAvaliable()
        {
            return false;
        }

        public void UpdateDimensions(int width, int height)
        {
            throw new NotImplementedException();
        }

        public void FillActiveSizePt(out int width, out int height)
        {
            throw new NotImplementedException();
        }

        public float CalculateMaxZoom(Vector2 size, int topConstrain, int bottomConstrain, float allowedCameraGap)
        {
            throw new NotImplementedException();
        }

        public void LogInfo(int deviceWidthPx, int deviceHeightPx, float deviceAspect, float deviceDiagonal,
            float deviceDpi,
            float imagePxPerPt, bool hdMode)
        {
            throw new NotImplementedException();
        }
    }
}
