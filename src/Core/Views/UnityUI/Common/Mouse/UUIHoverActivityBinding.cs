/*
 * Shows Target while the pointer is over this element: entering activates it and leaving
 * deactivates it, with no check of what the pointer moved onto.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Mouse
{
    public class UUIHoverActivityBinding : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject Target;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Target == null)
                return;

            Target.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Target == null)
                return;

            Target.SetActive(false);
        }
    }
}
