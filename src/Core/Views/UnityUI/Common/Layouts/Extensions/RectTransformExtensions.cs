/*
 * Extension methods that shift a RectTransform, grow it on one side, and measure the gaps between
 * its edges and its parent's edges. The Move methods add or subtract an offset on
 * anchoredPosition. The Extend methods add to sizeDelta and then shift by the pivot-weighted
 * share, so the opposite edge stays where it was. The offset getters compute each gap from the
 * parent's sizeDelta and the child's anchorMin, anchoredPosition, pivot and sizeDelta. All
 * mutating methods return the same transform so calls can be chained.
 */
namespace Assets.Core.Views.UnityUI.Common.Layouts.Extensions
{
    using System;
    using UnityEngine;

    public static class RectTransformExtensions
    {
        /// <summary>
        /// Shifts only x, in anchored-position units; a negative offset moves right instead.
        /// </summary>
        public static RectTransform MoveLeft(this RectTransform transform, float offset)
        {
            var position = transform.anchoredPosition;
            transform.anchoredPosition = new Vector2(position.x - offset, position.y);
            return transform;
        }

        public static RectTransform MoveRight(this RectTransform transform, float offset)
        {
            var position = transform.anchoredPosition;
            transform.anchoredPosition = new Vector2(position.x + offset, position.y);
            return transform;
        }

        public static RectTransform MoveTop(this RectTransform transform, float offset)
        {
            var position = transform.anchoredPosition;
            transform.anchoredPosition = new Vector2(position.x, position.y + offset);
            return transform;
        }

        public static RectTransform MoveBottom(this RectTransform transform, float offset)
        {
            var position = transform.anchoredPosition;
            transform.anchoredPosition = new Vector2(position.x, position.y - offset);
            return transform;
        }

        /// <summary>
        /// Keeps the right edge fixed. Example: width 100, pivot.x 0.5, value 20 gives width 120
        /// and a 10-unit move left, so the right edge (position + 0.5 × width) stays put and the
        /// left edge moves 20 left. A negative value shrinks from the left.
        /// </summary>
        public static RectTransform ExtendLeft(this RectTransform transform, float value)
        {
            transform.sizeDelta = new Vector2(transform.sizeDelta.x + value, transform.sizeDelta.y);
            transform.MoveLeft(value*(1 - transform.pivot.x));
            return transform;
        }

        /// <summary>
        /// Keeps the left edge fixed. With pivot.x 0.5 and value 20, the rect moves right 10, so
        /// position − 0.5 × width is unchanged.
        /// </summary>
        public static RectTransform ExtendRight(this RectTransform transform, float value)
        {
            transform.sizeDelta = new Vector2(transform.sizeDelta.x + value, transform.sizeDelta.y);
            transform.MoveRight(value*(transform.pivot.x));
            return transform;
        }

        /// <summary>
        /// Keeps the bottom edge fixed. The move is value × pivot.y, so with pivot.y 0 the rect
        /// only grows upward and does not move.
        /// </summary>
        public static RectTransform ExtendTop(this RectTransform transform, float value)
        {
            transform.sizeDelta = new Vector2(transform.sizeDelta.x, transform.sizeDelta.y + value);
            transform.MoveTop(value*(transform.pivot.y));
            return transform;
        }

        /// <summary>
        /// Keeps the top edge fixed by moving down value × (1 − pivot.y) after the height grows.
        /// </summary>
        public static RectTransform ExtendBottom(this RectTransform transform, float value)
        {
            transform.sizeDelta = new Vector2(transform.sizeDelta.x, transform.sizeDelta.y + value);
            transform.MoveBottom(value*(1 - transform.pivot.y));
            return transform;
        }

        /// <summary>
        /// Packs the gaps as x = left, y = right, z = top, w = bottom.
        /// </summary>
        public static Vector4 GetOffsetRelativeToParent(this RectTransform transform)
        {
            return new Vector4(transform.GetLeftOffset(), transform.GetRightOffset(), transform.GetTopOffset(), transform.GetBottomOffset());
        }

        /// <summary>
        /// Throws when there is no parent. The formula uses sizeDelta as the size of both rects, so
        /// it gives the true gap only when anchorMin equals anchorMax on each. Example: parent
        /// width 200, anchorMin.x 0.5, anchoredPosition.x 10, pivot.x 0.5, width 40 gives 100 + 10
        /// − 20 = 90.
        /// </summary>
        public static float GetLeftOffset(this RectTransform transform)
        {
            var parent = transform.parent;
            if (parent == null)
            {
                throw new NullReferenceException("The parent of transform is null.");
            }
            var parentTransform = transform.parent.GetComponent<RectTransform>();
            var parentSize = parentTransform.sizeDelta;
            return parentSize.x*transform.anchorMin.x + transform.anchoredPosition.x - transform.pivot.x*transform.sizeDelta.x;
        }

        /// <summary>
        /// Mirror of the left gap. With the same numbers, 100 − 10 − 20 = 70, so left, width and
        /// right add up to the parent's 200.
        /// </summary>
        public static float GetRightOffset(this RectTransform transform)
        {
            var parent = transform.parent;
            if (parent == null)
            {
                throw new NullReferenceException("The parent of transform is null.");
            }
            var parentTransform = transform.parent.GetComponent<RectTransform>();
            var parentSize = parentTransform.sizeDelta;
            return parentSize.x*(1 - transform.anchorMin.x) - transform.anchoredPosition.x - (1 - transform.pivot.x)*transform.sizeDelta.x;
        }

        /// <summary>
        /// Measured down from the parent's top edge, using the same anchorMin-based form as the
        /// right gap, applied to the y axis.
        /// </summary>
        public static float GetTopOffset(this RectTransform transform)
        {
            var parent = transform.parent;
            if (parent == null)
            {
                throw new NullReferenceException("The parent of transform is null.");
            }
            var parentTransform = transform.parent.GetComponent<RectTransform>();
            var parentSize = parentTransform.sizeDelta;
            return parentSize.y*(1 - transform.anchorMin.y) - transform.anchoredPosition.y - (1 - transform.pivot.y)*transform.sizeDelta.y;
        }

        /// <summary>
        /// Measured up from the parent's bottom edge, using the same form as the left gap, applied
        /// to the y axis.
        /// </summary>
        public static float GetBottomOffset(this RectTransform transform)
        {
            var parent = transform.parent;
            if (parent == null)
            {
                throw new NullReferenceException("The parent of transform is null.");
            }

            var parentTransform = transform.parent.GetComponent<RectTransform>();
            var parentSize = parentTransform.sizeDelta;
            return parentSize.y*transform.anchorMin.y + transform.anchoredPosition.y - transform.pivot.y*transform.sizeDelta.y;
        }
    }
}
