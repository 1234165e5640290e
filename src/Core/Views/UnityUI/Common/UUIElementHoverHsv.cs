/*
 * Tints an ImageWithHSL while the pointer hovers: entering applies the HSL vector and leaving
 * resets the image's HSV. Callbacks are registered on the required event trigger in Start, so
 * hovering does nothing before then. With Recursively set, the change also goes to
 * UUIElementHoverHsv components on direct children, and each of those recurses further only if its
 * own Recursively is set.
 */
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common
{
    [RequireComponent(typeof (UUICustomEventTrigger))]
    public class UUIElementHoverHsv : MonoBehaviour
    {
        public ImageWithHSL TargetGraphic;
        public Vector3 HSL = new Vector3(10, 10, 10);
        public bool Recursively = false;

        public void Start()
        {
            // Falls back to an image on this object; if neither exists, an error is logged and
            // ChangeHsv returns early, skipping the recursive pass too.
            if (TargetGraphic == null)
                TargetGraphic = GetComponent<ImageWithHSL>();
            if (TargetGraphic == null)
                Debug.LogError("ImageWithHSL not found", gameObject);

            var trigger = GetComponent<UUICustomEventTrigger>();
            trigger.RegisterEventCallback(EventTriggerType.PointerEnter, OnPointerEnter);
            trigger.RegisterEventCallback(EventTriggerType.PointerExit, OnPointerExit);
        }

        public void ChangeHsv(bool reset)
        {
            if (TargetGraphic == null)
                return;

            if (reset)
            {
                TargetGraphic.ResetHsv();
            }
            else
            {
                TargetGraphic.SetHsv(HSL);
            }

            if (Recursively)
            {
                ChangeRecursively(gameObject.transform, reset);
            }
        }

        public void OnPointerEnter()
        {
            ChangeHsv(false);
        }

        public void OnPointerExit()
        {
            ChangeHsv(true);
        }

        private static void ChangeRecursively(Transform t, bool reset)
        {
            if (t == null)
                return;
            foreach (Transform item in t)
            {
                var change = item.GetComponentCached<UUIElementHoverHsv>();
                if (change != null)
                {
                    change.ChangeHsv(reset);
                }
            }
        }
    }
}
