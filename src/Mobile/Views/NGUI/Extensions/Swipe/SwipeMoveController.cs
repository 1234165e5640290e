/*
 * Makes a swipe panel follow the finger: each drag moves Container on the one axis chosen by
 * Movement, and on release the base controller's CanSwipe decides between reporting the swipe
 * through OnSwiped and snapping back. Snapping back tweens Container to DestinationPosition over
 * Tweener's duration and then pins it there in OnFinishUpdatePosition; subclasses can change the
 * destination and the finishing step.
 */
using Assets.Core.Views.Base.Common.Swipe;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Swipe
{
    /// <summary>
    /// Moves Container with the drag on the Movement axis; on release it either swipes or tweens
    /// Container back to DestinationPosition.
    /// </summary>
    public class SwipeMoveController : SwipeController
    {
        public Transform Container;
        public TweenPosition Tweener;

        protected virtual Vector3 DestinationPosition
        {
            get { return Vector3.zero; }
        }

        public override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);

            if (Container == null)
            {
                return;
            }

            var position = Container.localPosition;
            // Only one axis moves; for vertical movement the x part of the delta is dropped.
            if (Movement == Movements.Horizontal)
            {
                position.x += delta.x;
            }
            else
            {
                position.y += delta.y;
            }
            Container.localPosition = position;
        }

        public override void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                // Only presses reach the base here; a release is handled entirely in this class.
                base.OnPress(true);
            }
            else if (CanSwipe())
            {
                OnSwiped(Direction);
            }
            else
            {
                UpdatePosition();
            }
        }

        public virtual void UpdatePosition()
        {
            if (Container != null && Tweener != null && MustUpdate())
            {
                // Tweener only supplies the duration; TweenPosition.Begin sets up the tween on
                // Container's own object.
                TweenPosition.Begin(Container.gameObject, Tweener.duration, DestinationPosition)
                    .AddOnFinished(OnFinishUpdatePosition);
            }
            else
            {
                // With no tween needed or possible, the finish step runs at once, so it runs after
                // either branch.
                OnFinishUpdatePosition();
            }
        }

        protected bool MustUpdate()
        {
            // Compares the squared distance with 0.0001, so a gap under 0.01 units counts as
            // already there.
            return Container != null && (Container.localPosition - DestinationPosition).sqrMagnitude > 0.0001f;
        }

        protected virtual void OnFinishUpdatePosition()
        {
            if (Container != null)
            {
                Container.localPosition = DestinationPosition;
            }
        }
    }
}
