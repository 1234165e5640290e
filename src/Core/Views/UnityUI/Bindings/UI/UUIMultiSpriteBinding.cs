/*
 * Sets the sprite of the Image on the same object from the value chosen by the multi-value
 * binding. It can also resize the Image to the sprite's native size, and OnAwake throws if there
 * is no Image.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiSpriteBinding : MultiValueBinding<Sprite>
    {
        protected Image SpriteReceiver;
        public bool KeepOriginalSize;

        protected override void OnAwake()
        {
            SpriteReceiver = gameObject.GetComponent<Image>();

            if (SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void SetNewValue(Sprite value)
        {
            if (SpriteReceiver == null)
            {
                return;
            }

            // Null sprites are assigned as-is, unlike the masked variant, which ignores them.
            SpriteReceiver.sprite = value;

            if (KeepOriginalSize)
            {
                SpriteReceiver.SetNativeSize();
            }
        }
    }
}
