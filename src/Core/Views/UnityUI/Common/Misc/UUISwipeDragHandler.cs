/*
 * Drag handler that also hands every drag event to a UUISwipeController. The controller is looked
 * up among the parents when SearchSwipeControllerInParent is set and none is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Core.Views.UnityUI.Common.Swipe;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    public class UUISwipeDragHandler : UUIDragHandler
    {
        public UUISwipeController SwipeController;
        public bool SearchSwipeControllerInParent;

        protected override void StartImpl()
        {
            base.StartImpl();
            if (SearchSwipeControllerInParent && SwipeController == null)
            {
                SwipeController = GetComponentInParent<UUISwipeController>();
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            // Called before the base Direction filter, so the swipe controller also sees drags
            // that the receiver is not sent.
            if (SwipeController != null)
            {
                SwipeController.OnDrag(eventData);
            }
            base.OnDrag(eventData);
        }
    }
}
