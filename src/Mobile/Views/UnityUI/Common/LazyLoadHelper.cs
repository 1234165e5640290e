/*
 * Decides when a lazy loader should add its next item by measuring, along one Direction, the gap
 * between an edge of the camera's visible area and the matching edge of the last loaded object. A
 * gap at or below the given minimum triggers loading, so it also triggers once the object's edge
 * is already inside the view.
 */
using System;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Common
{
    public static class LazyLoadHelper
    {
        public enum Direction
        {
            FromTopToBottom,
            FromBottomToTop,
            FromLeftToRight,
            FromRightToLeft
        }

        /// <summary>
        /// For RectTransform corners, Unity's order is bottom-left, top-left, top-right,
        /// bottom-right. E.g. top-to-bottom: camera corner 0 at y -5 and object bottom at y -8 give
        /// 3, which loads with MinDistance 5.
        /// </summary>
        public static float GetDistance(Vector3[] cameraWorldCorners, Vector3[] lastObjCorners, Direction direction)
        {
            switch (direction)
            {
                case Direction.FromTopToBottom:
                    return cameraWorldCorners[0].y - lastObjCorners[0].y;
                case Direction.FromBottomToTop:
                    return lastObjCorners[1].y - cameraWorldCorners[1].y;
                case Direction.FromLeftToRight:
                    return lastObjCorners[2].x - cameraWorldCorners[1].x;
                case Direction.FromRightToLeft:
                    return cameraWorldCorners[0].x - lastObjCorners[0].x;
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        public static Vector3[] GetWorldCorners(RectTransform rectTransform)
        {
            Vector3[] cameraWorldCorners = new Vector3[4];
            rectTransform.GetWorldCorners(cameraWorldCorners);
            return cameraWorldCorners;
        }

        /// <summary>
        /// The last object needs a RectTransform, since its corners come from GetWorldCorners.
        /// </summary>
        public static bool IsCloseToEdge(UUIDragCamera targetCamera, GameObject lastObject, Direction dir, float minDistance)
        {
            var camWorldCorners = targetCamera.GetCameraCorners();
            var lastObjWorldCorners = GetWorldCorners(lastObject.GetComponent<RectTransform>());

            var deltaDistance = GetDistance(camWorldCorners, lastObjWorldCorners, dir);

            return deltaDistance <= minDistance;
        }
    }
}
