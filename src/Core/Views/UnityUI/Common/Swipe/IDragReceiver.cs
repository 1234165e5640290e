/*
 * Receives begin, drag and end callbacks, each with Unity EventSystems PointerEventData.
 */
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Swipe
{
    public interface IDragReceiver
    {
        void OnBeginDrag(PointerEventData eventData);
        void OnEndDrag(PointerEventData eventData);
        void OnDrag(PointerEventData eventData);
    }
}
