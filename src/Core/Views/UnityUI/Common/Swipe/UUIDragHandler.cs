/*
 * Forwards drag events from this UI element to an IDragReceiver, either the one on Receiver or the
 * nearest one found up the parent chain. Begin and end pass through unchanged, while OnDrag can be
 * limited to mostly horizontal or mostly vertical movement. With no receiver found, every handler
 * does nothing. Start calls the virtual StartImpl so subclasses can extend setup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Swipe
{
    public class UUIDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
        public Transform Receiver;
        public Movements Direction = Movements.Any;
        protected IDragReceiver IReceiver;

        protected void Start()
        {
            StartImpl();
        }

        protected virtual void StartImpl()
        {
            // When Receiver is set but has no IDragReceiver, the parents are not searched;
            // IReceiver stays null and an error is logged.
            IReceiver = Receiver != null ? Receiver.GetComponent(typeof(IDragReceiver)) as IDragReceiver : GetReceiverInParent(transform);
            if (IReceiver == null)
            {
                Debug.LogError("UUIDragHandler cann't find IDragReceiver.", this);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (IReceiver == null)
            {
                return;
            }
            IReceiver.OnBeginDrag(eventData);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (IReceiver == null)
            {
                return;
            }
            IReceiver.OnEndDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (IReceiver == null)
            {
                return;
            }

            // Drops moves along the other axis: with Horizontal, a delta of (3, 5) is ignored and
            // (5, 3) passes. Equal magnitudes pass both filters, and Any or any other value passes
            // everything.
            switch (Direction)
            {
                case Movements.Horizontal:
                    if (Mathf.Abs(eventData.delta.y) > Mathf.Abs(eventData.delta.x))
                    {
                        return;
                    }
                    break;
                case Movements.Vertical:
                    if (Mathf.Abs(eventData.delta.y) < Mathf.Abs(eventData.delta.x))
                    {
                        return;
                    }
                    break;
            }
            IReceiver.OnDrag(eventData);
        }

        private IDragReceiver GetReceiverInParent(Transform tr)
        {
            if (tr == null)
            {
                return null;
            }
            // GetComponentInParent checks tr itself and then its ancestors; the recursion returns
            // null once tr.parent runs out above the root.
            var receiver = tr.GetComponentInParent(typeof(IDragReceiver)) as IDragReceiver;
            if (receiver != null)
            {
                return receiver;
            }
            return GetReceiverInParent(tr.parent);
        }
    }
}
