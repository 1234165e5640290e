/*
 * Adds visible movement to swipe detection. While dragging, Container follows the pointer along
 * the Movement axis; on release it either swipes or is sent back to DestinationPosition.
 * UpdatePosition tweens there through Tweener when one is active and the container is off target,
 * and otherwise places it directly. OnFinishUpdatePosition is also registered as the tween's
 * finish callback, so the final position is set exactly.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Assets.Core.Views.UnityUI.Common.Swipe
{
    public class UUISwipeMoveController : UUISwipeController
    {
        public Transform Container;
        public Tweener Tweener;

        /// <summary>
        /// Target local position for the container; subclasses override it, and the base returns
        /// the origin.
        /// </summary>
        protected virtual Vector3 DestinationPosition
        {
            get { return Vector3.zero; }
        }

        protected override void StartImpl()
        {
            Tweener.AddOnFinished(OnFinishUpdatePosition);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);

            if (Container == null)
                return;

            // Only the Movement axis follows the pointer delta. z is kept from the local
            // position.
            Vector3 position = new Vector3
            {
                x = Container.localPosition.x + (Movement == Movements.Horizontal ? eventData.delta.x : 0),
                y = Container.localPosition.y + (Movement == Movements.Vertical ? eventData.delta.y : 0),
                z = Container.localPosition.z
            };

            Container.localPosition = position;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            // A drag that is not a swipe returns the container to its current destination instead
            // of leaving it where the pointer let go.
            if (CanSwipe())
                OnSwiped(Direction);
            else
                UpdatePosition();
        }

        public virtual void UpdatePosition()
        {
            if (Container != null && Tweener != null && Tweener.IsActive && MustUpdate())
                Tweener.Play(Container.localPosition, DestinationPosition);
            else
                OnFinishUpdatePosition();
        }

        protected virtual void OnFinishUpdatePosition()
        {
            if(Container != null)
                Container.localPosition = DestinationPosition;
        }

        protected bool MustUpdate()
        {
            // Compares only the Movement axis, so an offset on the other axis alone never starts a
            // tween.
            return Math.Abs(Movement == Movements.Horizontal
                ? Container.localPosition.x - DestinationPosition.x
                : Container.localPosition.y - DestinationPosition.y) > 0;
        }
    }
}
