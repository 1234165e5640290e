/*
 * Extends the numeric preset binding with a boolean enabled path. While that value is false, the
 * StateController is switched off and a fixed DisabledHsl color is applied instead of a preset.
 * When the value is true again, the controller is re-enabled and the preset is reapplied.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiHsvBindingWithEnabledParam : UUIMultiHsvBinding
    {
        public BindingPath PathEnabled;
        public Vector3 DisabledHsl;

        private Property<bool> _enabled;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref PathEnabled);
        }

        protected override void Bind()
        {
            // base.Bind subscribes the main property to the overridden OnChange as well. A change
            // on either property therefore goes through the enabled check.
            base.Bind();

            Property<bool> attributeEnabled = FindProperty<bool>(PathEnabled);

            if (attributeEnabled == null)
            {
                return;
            }
            if (attributeEnabled.TryGetProperty(out _enabled))
            {
                _enabled.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            base.Unbind();
            Unsubscribe(ref _enabled);
        }

        protected override void OnChange()
        {
            // The disabled look needs an ImageWithHSL on this object. Without one, the code falls
            // through and applies the preset normally, even while disabled.
            if (_enabled != null && !_enabled.Value)
            {
                ImageWithHSL renderer = GetComponent<ImageWithHSL>();
                if (renderer != null)
                {
                    // The controller is switched off first so it cannot override the HSV value
                    // applied next.
                    Controller.enabled = false;
                    renderer.SetHsv(DisabledHsl);
                    return;
                }
            }
            Controller.enabled = true;

            base.OnChange();
        }
    }
}
