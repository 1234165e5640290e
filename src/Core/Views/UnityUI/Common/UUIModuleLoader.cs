/*
 * Once the base ModuleLoader has handled a loaded module, optionally resizes the RectTransform on
 * Instance to match this object's rect.
 */
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common
{
    public class UUIModuleLoader : ModuleLoader
    {
        public bool UpdateSize;
        public bool PreserveModuleRation;

        protected override void OnModuleLoaded(GameObject go)
        {
            base.OnModuleLoaded(go);
            var rectTransform = GetComponent<RectTransform>();
            var targetRectTransform = Instance.GetComponent<RectTransform>();
            // Both objects must be UI elements; otherwise nothing is resized.
            if (!rectTransform || !targetRectTransform)
            {
                return;
            }

            if (UpdateSize)
            {
                CopySizeAndAspect(rectTransform, targetRectTransform);
            }

        }

        private void CopySizeAndAspect(RectTransform from, RectTransform to)
        {
            if (PreserveModuleRation)
            {
                // Keeps the image's sprite from stretching when its rect takes on a different
                // ratio.
                var image = to.GetComponent<Image>();
                if (image != null)
                {
                    image.preserveAspect = true;
                }
            }

            // Sizes are applied relative to the current anchors, and then the local position is
            // zeroed, so a 400 by 300 loader gives a 400 by 300 module at local position zero.
            to.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, from.rect.width);
            to.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, from.rect.height);
            to.localPosition = Vector3.zero;
        }

    }
}
