/*
 * Changes the lightness of the required ImageWithHSL to follow the mouse state. Hover and press
 * levels come from the inspector, and the normal level is read from the image at Awake.
 */
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Mouse
{
    [RequireComponent(typeof (ImageWithHSL))]
    public class UUIMouseStateLightnessBinding : UUIMouseStateBinding
    {
        public float HoverLightness;
        public float PressedLightness;

        private ImageWithHSL _image;
        private float _normalLightness;

        protected override void Awake()
        {
            _image = GetComponent<ImageWithHSL>();
            // Captured only once, so exiting restores this level rather than any lightness set on
            // the image later.
            _normalLightness = _image.LightnessPlusMinus100;
        }

        protected override void OnOver(PointerEventData eventData)
        {
            _image.LightnessPlusMinus100 = HoverLightness;
        }

        protected override void OnExit(PointerEventData eventData)
        {
            _image.LightnessPlusMinus100 = _normalLightness;
        }

        protected override void OnUp(PointerEventData eventData)
        {
            // Example: with normal 0, hover 20 and pressed -20, pressing gives -20, releasing
            // while still over gives 20, and releasing outside gives 0.
            if (IsOver)
                OnOver(eventData);
            else
                OnExit(eventData);
        }

        protected override void OnDown(PointerEventData eventData)
        {
            _image.LightnessPlusMinus100 = PressedLightness;
        }
    }
}
