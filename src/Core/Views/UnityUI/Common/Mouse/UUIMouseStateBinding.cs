/*
 * Abstract base that tracks whether the pointer is over this element and whether it is pressed on
 * it. Event system callbacks update these flags and then hand each event to a subclass hook.
 * Because each flag is set before its hook runs, hooks see the current state; for example, OnUp
 * can read IsOver to choose between the hover look and the normal look.
 */
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Mouse
{
    public abstract class UUIMouseStateBinding : UIBehaviour, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler
    {
        protected bool IsPressed;
        protected bool IsOver;

        #region Implementation of IPointerEnterHandler

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsOver = true;
            OnOver(eventData);
        }

        #endregion

        #region Implementation of IPointerExitHandler

        public void OnPointerExit(PointerEventData eventData)
        {
            IsOver = false;
            OnExit(eventData);
        }

        #endregion

        protected abstract void OnOver(PointerEventData eventData);
        protected abstract void OnExit(PointerEventData eventData);
        protected abstract void OnUp(PointerEventData eventData);
        protected abstract void OnDown(PointerEventData eventData);

        public void OnPointerDown(PointerEventData eventData)
        {
            IsPressed = true;
            OnDown(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            IsPressed = false;
            OnUp(eventData);
        }
    }
}
