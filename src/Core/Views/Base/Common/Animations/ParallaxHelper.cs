using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    /// <summary>
    /// Places a background layer for a camera moving over a sector: the layer follows the camera's
    /// place in its range of movement between minXAndY and maxXAndY, and leans with the device.
    /// </summary>
    public static class ParallaxHelper
    {
        /// <summary>
        /// How far the camera centre can move from the sector centre on each axis before the view
        /// leaves the sector.
        /// </summary>
        public static Vector2 CalculateRange(Vector2 sectorSize, float orthographicSize)
        {
            var aspect = Screen.height > 0 ? (float) Screen.width / Screen.height : 1f;
            return new Vector2(
                Mathf.Max(0f, sectorSize.x / 2f - orthographicSize * aspect),
                Mathf.Max(0f, sectorSize.y / 2f - orthographicSize));
        }

        /// <summary>
        /// The layer's local position for the camera at cameraPosition, which is first kept within
        /// range. The offset between minXAndY and maxXAndY shrinks as the layer is scaled below
        /// maxScale, and a zoomed-in layer gets sideOffset more room per unit of zoom.
        /// </summary>
        public static Vector3 MoveObject(ref Vector3 cameraPosition, Vector2 range, float maxScale, float currentScale,
            float objectScale, Vector2 sideOffset, Vector3 originalOffset, Vector2 minXAndY, Vector2 maxXAndY)
        {
            cameraPosition.x = Mathf.Clamp(cameraPosition.x, -range.x, range.x);
            cameraPosition.y = Mathf.Clamp(cameraPosition.y, -range.y, range.y);

            var share = maxScale > 0 ? objectScale / maxScale : 1f;
            var side = new Vector2(sideOffset.x, sideOffset.y) * (currentScale - 1f);
            var x = Mathf.Lerp(minXAndY.x - side.x, maxXAndY.x + side.x, Normalize(cameraPosition.x, range.x)) * share;
            var y = Mathf.Lerp(minXAndY.y - side.y, maxXAndY.y + side.y, Normalize(cameraPosition.y, range.y)) * share;
            return new Vector3(originalOffset.x + x, originalOffset.y + y, originalOffset.z);
        }

        /// <summary>
        /// Moves position by the change of the device's lean since the last call, weakened by the
        /// layer's scale.
        /// </summary>
        public static Vector3 Tilt(ref Vector3 tiltOffset, ref Vector2 previousTiltOffset, Vector2 coefficient,
            float currentScale, Vector3 position)
        {
            var acceleration = Input.acceleration;
            var scale = currentScale > 0 ? currentScale : 1f;
            var tilt = new Vector2(acceleration.x * coefficient.x, acceleration.y * coefficient.y) / scale;
            var result = position + new Vector3(tilt.x - previousTiltOffset.x, tilt.y - previousTiltOffset.y, 0f);
            previousTiltOffset = tilt;
            tiltOffset = result;
            return result;
        }

        /// <summary>
        /// 0 at -range, 1 at range; 0.5 without a range.
        /// </summary>
        private static float Normalize(float value, float range)
        {
            return range > 0 ? (value + range) / (2f * range) : 0.5f;
        }
    }
}
