/*
 * Shows the sprite that the dictionary binding maps to an int key on an Image. When
 * KeepOriginalSize is set, it resizes the RectTransform to the sprite's own rectangle.
 */
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    [RequireComponent(typeof(Image))]
    public class UUIMultiSpriteDictionaryBinding : DictionaryBinding<int, Sprite>
    {
        [SerializeField] protected Image Receiver;
        [SerializeField] protected bool KeepOriginalSize;

        private RectTransform _currentRect;

        protected override void OnAwake()
        {
            // An inspector-assigned Image takes priority over the one found on this object, which
            // RequireComponent guarantees.
            if (Receiver == null)
            {
                Receiver = GetComponent<Image>();
            }
            _currentRect = GetComponent<RectTransform>();
        }

        protected override void SetNewValue(Sprite value)
        {
            if (Receiver == null)
            {
                return;
            }

            if (KeepOriginalSize && _currentRect != null)
            {
                // The size is set under the current anchors, so a 64 x 32 sprite gives a 64 x 32
                // rect while the anchors stay where they are.
                _currentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.rect.width);
                _currentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.rect.height);
            }

            Receiver.sprite = value;
        }
    }
}
