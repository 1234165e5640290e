using System;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Swipe
{
    /// <summary>
    /// Raises OnSwipeDone when a press is released after dragging at least MinSwipeDistance
    /// screen pixels; Angle is the direction of the swipe in degrees, 0 to the right.
    /// </summary>
    public class SwipeHandler : MonoBehaviour
    {
        public float MinSwipeDistance = 50f;

        public event Action OnSwipeDone;

        public Vector2 PressPosition { get; private set; }

        public Vector2 ReleasePosition { get; private set; }

        public float Angle { get; private set; }

        protected void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                PressPosition = Input.touchCount > 0 ? Input.GetTouch(0).position : Vector2.zero;
                ReleasePosition = PressPosition;
                return;
            }

            var swipe = ReleasePosition - PressPosition;
            if (swipe.magnitude < MinSwipeDistance)
            {
                return;
            }

            Angle = Mathf.Atan2(swipe.y, swipe.x) * Mathf.Rad2Deg;
            if (OnSwipeDone != null)
            {
                OnSwipeDone();
            }
        }

        protected void OnDrag(Vector2 delta)
        {
            ReleasePosition += delta;
        }
    }
}
