/*
 * Selects a StateController preset from a bound numeric property. Bind resolves the property and
 * builds a numeric getter for it, and subscribes only when both steps succeed. Each change then
 * casts the value to an int preset index.
 */
using System;
using Assets.Core.Dependencies.Config;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Core.Views.Base.Common.Buttons;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiHsvBinding : Binding
    {
        public StateController Controller;

        protected Property _property;
        protected NumericPropertiesHelper _helper;

        protected override void OnAwake()
        {
            base.OnAwake(); 

            if (!Controller)
            {
                throw new Exception("UUIMultiHsvBinding. StateController required!");
            }
        }

        protected override void Bind()
        {
            _property = FindProperty(Path);
            if (_property == null)
            {
                return;
            }

            _helper = new NumericPropertiesHelper();
            // If the helper cannot read this property type, no subscription is made, and the
            // preset is never updated.
            if (!_helper.UpdateGetter(_property))
            {
                return;
            }

            _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            _helper = null;
        }

        protected override void OnChange()
        {
            if (_helper == null || Controller == null)
            {
                return;
            }
            // The cast truncates toward zero, so 2.9 selects preset 2.
            int presetIndex = (int)_helper.GetValue();
            Controller.SetPreset(presetIndex);

            base.OnChange();
        }
    }
}
