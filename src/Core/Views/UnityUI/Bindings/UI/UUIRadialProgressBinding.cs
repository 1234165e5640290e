/*
 * Drives a radial 360 fill of the Image on this object from a bound float. OnAwake switches the
 * Image to a full radial fill, and each change sets the fill amount from the property.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    [RequireComponent(typeof(Image))]
    public class UUIRadialProgressBinding : Binding
    {
        private Image _imageReceiver;

        private Property<float> _property;

        public bool Clockwise;
        public bool Reverse;

        protected override void Bind()
        {
            base.Bind();
            _property = FindProperty<float>(Path);
            if (_property != null)
            {
                _property.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            base.Unbind();
            if (_property != null)
            {
                _property.OnChange -= OnChange;
            }

        }

        protected override void OnAwake()
        {
            _imageReceiver = GetComponent<Image>();
            if (!_imageReceiver)
            {
                throw new InvalidOperationException(name + ". UUIRadialProgressBinding. ImageReceiver missing.");
            }
            _imageReceiver.type = Image.Type.Filled;
            _imageReceiver.fillMethod = Image.FillMethod.Radial360;
            // Clockwise is read only here, so changing it after Awake has no effect.
            _imageReceiver.fillClockwise = Clockwise;
            _imageReceiver.fillAmount = 1f;
        }

        protected override void OnChange()
        {
            base.OnChange();
            // By default the fill shows what remains, so a value of 0.25 gives a fill of 0.75.
            // With Reverse set, the value itself is shown. Clamp01 keeps values outside 0 to 1 in
            // range.
            _imageReceiver.fillAmount = Mathf.Clamp01(Reverse ? _property.Value : (1f - _property.Value));
        }
    }
}
