/*
 * Shows the sprite chosen by the multi-value binding as the mask of a MaskableImage on the same
 * object, and can resize it to its native size. OnAwake throws if that component is missing.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiMaskedSpriteBinding : MultiValueBinding<Sprite>
    {
        protected MaskableImage SpriteReceiver;
        public bool KeepOriginalSize;

        protected override void OnAwake()
        {
            SpriteReceiver = gameObject.GetComponent<MaskableImage>();

            if (SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void SetNewValue(Sprite value)
        {
            // A null sprite is ignored, so the previous mask and size stay in place.
            if (SpriteReceiver == null || value == null)
            {
                return;
            }

            SpriteReceiver.SetMask(value);

            if (KeepOriginalSize)
            {
                SpriteReceiver.SetNativeSize();
            }
        }
    }
}
