/*
 * Drag camera limited by the horizontal extent of RectForBounds. The available offset discards
 * depth. The constraint offset starts from the base result and then replaces its x so that the
 * camera's left and right edges are pulled back inside the bounds rectangle.
 */
namespace Assets.Core.Views.UnityUI.Common.Cameras
{
    using UnityEngine;

    public class UUIDragCameraHorizontal : UUIDragCamera
    {
        protected override Vector3 GetAvailableOffset(Vector3 offset)
        {
            // The two-argument Vector3 constructor sets z to 0, so dragging never moves the camera
            // in depth.
            return new Vector3(offset.x, offset.y);
        }

        protected override Vector3 CalculateConstrainOffset()
        {
            // With no bounds rectangle the camera is left unconstrained: zero offset, and the base
            // constraint is not consulted.
            if (RectForBounds == null)
            {
                return Vector3.zero;
            }
            var offset = base.CalculateConstrainOffset();

            var worldCorners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so index 0
            // gives the left edge and index 2 the right edge.
            RectForBounds.GetWorldCorners(worldCorners);

            var cameraCorners = GetCameraCorners();

            // Example: camera left edge at -12 and bounds left edge at -10 give offset.x = -2. The
            // right-edge check runs second, so when the camera is wider than the bounds, the
            // right-edge value wins.
            if (cameraCorners[0].x < worldCorners[0].x)
            {
                offset.x = cameraCorners[0].x - worldCorners[0].x;
            }
            if (cameraCorners[1].x > worldCorners[2].x)
            {
                offset.x = cameraCorners[1].x - worldCorners[2].x;
            }

            return offset;
        }
    }
}
