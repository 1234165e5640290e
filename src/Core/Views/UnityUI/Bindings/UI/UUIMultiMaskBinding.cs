/*
 * Uses a MaskableImage, taken from the base class's Image receiver, to show each chosen sprite as
 * a mask rather than as the image sprite.
 */
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiMaskBinding : UUIMultiSpriteBinding
    {
        private MaskableImage _receiver;

        protected override void OnAwake()
        {
            base.OnAwake();
            // The `as` cast yields null when the Image is not a MaskableImage, and SetNewValue
            // then does nothing.
            _receiver = SpriteReceiver as MaskableImage;
        }

        protected override void SetNewValue(Sprite value)
        {
            if (_receiver == null)
            {
                return;
            }
            _receiver.SetMask(value);
        }
    }
}
