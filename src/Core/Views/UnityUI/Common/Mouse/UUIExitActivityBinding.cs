/*
 * Deactivates Target when the pointer leaves this element, unless the pointer is now over a direct
 * child of Target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Mouse
{
    public class UUIExitActivityBinding : UIBehaviour, IPointerExitHandler
    {
        public GameObject Target;

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Target == null)
                return;

            // Target also stays active when the hit object has no parent; when nothing is hit,
            // Target is deactivated.
            if (eventData.pointerCurrentRaycast.gameObject != null)
            {
                if (eventData.pointerCurrentRaycast.gameObject.transform.parent == null)
                    return;
                if (eventData.pointerCurrentRaycast.gameObject.transform.parent.gameObject == Target)
                    return;
            }

            Target.SetActive(false);
        }
    }
}
