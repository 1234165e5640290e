/*
 * Activates Target when the pointer enters this element; it never deactivates it, and a missing
 * Target makes the event a no-op.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Mouse
{
    public class UUIEnterActivityBinding : UIBehaviour, IPointerEnterHandler
    {
        public GameObject Target;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Target == null)
                return;

            Target.SetActive(true);
        }
    }
}
