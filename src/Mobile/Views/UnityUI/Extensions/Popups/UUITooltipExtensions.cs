/*
 * Positions a tooltip and its arrow relative to a target. The coroutine calls PreSetPositions and
 * waits for the end of the frame. It then converts the target's world position to a screen point
 * through the target's canvas camera, and maps that point into world space through the tooltip
 * container's canvas camera. Next, it moves the arrow from the target's pivot to the top centre of
 * the target's rect. Finally, the tooltip is centred in the main container or kept within its
 * width.
 */
using System.Collections;
using Assets.Mobile.Views.Base.Common;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Extensions.Popups
{
    public static class UUITooltipExtensions
    {
        public interface IUUITooltip : ITooltip
        {
            RectTransform MainContainerTransform { get; }
            RectTransform TooltipTransform { get; }
            RectTransform ArrowTransform { get; }
            RectTransform TargetTransform { get; }

            void PreSetPositions();
        }

        public static IEnumerator SetPositions(this IUUITooltip tooltip)
        {
            // Missing transforms end the coroutine before anything moves.
            if (tooltip == null || !tooltip.IsAvailableFields())
            {
                yield break;
            }

            tooltip.PreSetPositions();
            // Resumes after the frame is rendered, so the rect sizes read below reflect that
            // frame's layout.
            yield return new WaitForEndOfFrame();

            var cameraTarget = GetCamera(tooltip.TargetTransform);
            // Without a camera, e.g. an overlay canvas, the world position is used as the screen
            // point directly.
            var screenPoint = cameraTarget != null ? cameraTarget.WorldToScreenPoint(tooltip.TargetTransform.position) : tooltip.TargetTransform.position;
            var cameraTooltip = GetCamera(tooltip.MainContainerTransform);
            var posTooltip = cameraTooltip != null ? cameraTooltip.ScreenToWorldPoint(screenPoint) : screenPoint;
            tooltip.TooltipTransform.position = posTooltip;
            tooltip.ArrowTransform.position = posTooltip;

            // Subtracting the pivot offset and adding half-width and full height moves to the top
            // centre: pivot (0.5, 0.5) on 200×100 gives -(100, 50) + (100, 100) = (0, 50).
            var finalPosition = tooltip.ArrowTransform.localPosition
                                - GetPivotOffset(tooltip.TargetTransform)
                                + GetOffset(tooltip.TargetTransform);
            finalPosition.z = 0; // бывает выходит за границы родительского контейнера

            tooltip.ArrowTransform.localPosition = finalPosition;
            // The Vector3 is narrowed to Vector2 here and widened back with z 0.
            tooltip.TooltipTransform.localPosition = GetTooltipPosition(tooltip, finalPosition);
        }

        public static bool IsAvailableFields(this IUUITooltip tooltip)
        {
            return tooltip != null
                && tooltip.MainContainerTransform != null
                && tooltip.TooltipTransform != null
                && tooltip.ArrowTransform != null
                && tooltip.TargetTransform != null;
        }

        private static Camera GetCamera(Transform t)
        {
            if (t == null)
            {
                return null;
            }

            var canvas = t.GetComponent<Canvas>();
            // Walks up the parents to the nearest Canvas; with none, or an overlay canvas, returns
            // null and the caller keeps the point as it is.
            return canvas != null ? canvas.worldCamera : GetCamera(t.parent);
        }

        /// <summary>
        /// Distance from the rect's bottom-left corner to its pivot, e.g. pivot (0.5, 0.5) on
        /// 200×100 gives (100, 50).
        /// </summary>
        private static Vector3 GetPivotOffset(RectTransform rectTransform)
        {
            var pivot = rectTransform.pivot;
            var rect = rectTransform.rect;

            return new Vector3(pivot.x*rect.width, pivot.y*rect.height);
        }

        private static Vector3 GetOffset(RectTransform rectTransform)
        {
            var rect = rectTransform.rect;
            return new Vector3(rect.width / 2, rect.height);
        }

        /// <summary>
        /// Treats the container as spanning x from 0 to its width. With container 600 and tooltip
        /// 300: an arrow 20 wide at x 380 gives |380 − 300| + 10 = 90 ≤ 150, so x is 300. Position
        /// 100 gives a left edge of −50, shifted to 150. Position 550 overflows at 700, clamped to
        /// 450. The y value is kept in every case.
        /// </summary>
        private static Vector2 GetTooltipPosition(IUUITooltip tooltip, Vector2 position)
        {
            if (tooltip == null || !tooltip.IsAvailableFields())
                return Vector2.zero;

            var widthTooltip = tooltip.TooltipTransform.rect.width;
            var halfWidthTooltip = widthTooltip/2;
            var widthMain = tooltip.MainContainerTransform.rect.width;

            //если стрелка не далеко от центра окна, делаем точно по центру
            var posX = tooltip.ArrowTransform.localPosition.x;
            var center = widthMain/2;
            if (Mathf.Abs(posX - center) + tooltip.ArrowTransform.rect.width / 2 <= halfWidthTooltip)
            {
                return new Vector2(widthMain/2, position.y);
            }

            var rectLeft = position.x - halfWidthTooltip;
            if (rectLeft < 0)
            {
                return new Vector2(position.x- rectLeft,
                    position.y);
            }

            var rightPos = position.x + halfWidthTooltip;
            if (rightPos > widthMain)
            {
                return new Vector2(widthMain - halfWidthTooltip,
                    position.y);
            }

            return position;
        }
    }
}
