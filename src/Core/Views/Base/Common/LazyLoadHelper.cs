/*
 * Measures how far a reference UI object's edge lies from the camera's edge along a scroll
 * direction, and reports whether it is close enough to load more. IsCloseToEdge gets the camera
 * corners from UUIDragCamera and the object's world corners from its RectTransform, then compares
 * GetDistance with a threshold.
 */
using System;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public static class LazyLoadHelper
    {
        public enum Direction
        {
            FromTopToBottom,
            FromBottomToTop,
            FromLeftToRight,
            FromRightToLeft,
        }

        public static float GetDistance(Vector3[] cameraWorldCorners, Vector3[] lastObjCorners, Direction direction)
        {
            switch (direction)
            {
                case Direction.FromTopToBottom:
                    {
                        // Object corner indices follow RectTransform.GetWorldCorners: 0 is
                        // bottom-left, 1 top-left, 2 top-right and 3 bottom-right. For example, a
                        // camera corner y of 0 and an object bottom at -50 give a distance of 50.
                        return cameraWorldCorners[0].y - lastObjCorners[0].y;
                    }
                case Direction.FromBottomToTop:
                    {
                        return lastObjCorners[1].y - cameraWorldCorners[1].y;
                    }
                case Direction.FromLeftToRight:
                    {
                        return lastObjCorners[2].x - cameraWorldCorners[1].x;
                    }
                case Direction.FromRightToLeft:
                    {
                        return cameraWorldCorners[0].x - lastObjCorners[0].x;
                    }
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        public static Vector3[] GetWorldCorners(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return corners;
        }

        public static bool IsCloseToEdge(UUIDragCamera targetCamera, GameObject lastObject, Direction dir, float minDistance)
        {
            var cameraWorldCorners = targetCamera.GetCameraCorners();
            var lastObjectWorldCorners = GetWorldCorners(lastObject.GetComponent<RectTransform>());

            var distance = GetDistance(cameraWorldCorners, lastObjectWorldCorners, dir);

            // Distances at or below the threshold count as close, negative ones included: with
            // minDistance 100, distances of 50 and -20 both load, but 150 does not.
            var result = distance <= minDistance;

            return result;
        }
    }
}
