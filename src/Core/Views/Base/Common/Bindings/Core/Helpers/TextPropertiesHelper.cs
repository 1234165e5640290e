/*
 * Exposes any property as text by calling ToString on its raw value, while writing is allowed only
 * to properties whose nested type is string.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    public class TextPropertiesHelper : PropertiesHelper<string>
    {
        private Func<string> _getter;
        private Action<string> _setter;

        public TextPropertiesHelper()
        {
        }

        public override bool UpdateGetter(Property p)
        {
            if (p == null)
            {
                _getter = null;
                return false;
            }

            // Accepts any non-null property; the raw value is read on each call, and a null value
            // stays null rather than becoming an empty string.
            _getter = () =>
            {
                var val = p.GetRawValue();
                return val != null ? val.ToString() : null;
            };
            return true;
        }

        public override bool UpdateSetter(Property p)
        {
            return TryCreateSetter(p, out _setter);
        }

        public override string GetValue()
        {
            return _getter != null ? _getter() : null;
        }

        public override void SetValue(string val)
        {
            if (_setter != null) _setter(val);
        }
    }
}
