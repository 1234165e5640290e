using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// The screen sizing of the current view layer; a subclass picks the helper that measures it.
    /// The registered instance answers the static calls.
    /// </summary>
    public class ScreenManager
    {
        protected IScreenManagerHelper ViewHelper;

        /// <summary>
        /// The largest zoom that keeps content of the given size inside the screen, within the top
        /// and bottom limits and the allowed camera gap.
        /// </summary>
        public static float CalculateMaxZoom(Vector2 size, int topConstrain, int bottomConstrain, float allowedCameraGap)
        {
            return AppView<ScreenManager>.Impl.ViewHelper.CalculateMaxZoom(size, topConstrain, bottomConstrain, allowedCameraGap);
        }
    }
}
