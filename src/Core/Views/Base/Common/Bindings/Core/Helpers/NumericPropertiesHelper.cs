/*
 * Turns a bound property of one of several numeric, enum or boolean types into a double getter and
 * a setter, so a numeric binding can read and write it as one type. UpdateGetter and UpdateSetter
 * try each supported type in a fixed order and keep the first conversion that matches. GetValue
 * and SetValue then call the stored delegate, returning 0 or doing nothing when no match was
 * found. Both Update methods must run again whenever the bound property changes.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    public class NumericPropertiesHelper : PropertiesHelper<double>
    {
        private Func<double> _getter;
        private Action<double> _setter;

        public NumericPropertiesHelper()
        {
        }

        public override double GetValue()
        {
            return _getter != null ? _getter() : 0;
        }

        public override void SetValue(double val)
        {
            if (_setter != null) _setter(val);
        }

        public override bool UpdateGetter(Property p)
        {
            // Cleared first so that a failed match leaves no getter from an earlier property; the
            // later tries write only to locals, so _getter stays null unless one of them succeeds.
            _getter = null;
            if (TryCreateGetter(p, out _getter)) return true;
            Func<float> floatGetter;
            if (TryCreateGetter(p, out floatGetter))
            {
                _getter = () => floatGetter();
                return true;
            }
            Func<int> intGetter;
            if (TryCreateGetter(p, out intGetter))
            {
                _getter = () => intGetter();
                return true;
            }

            // Enums are read through the raw value cast to int rather than through a typed getter,
            // so the enum's number becomes the double.
            if (p.GetNestedType().IsEnum)
            {
                _getter = () => (int) p.GetRawValue();
                return true;
            }

            Func<bool> boolGetter;
            if (TryCreateGetter(p, out boolGetter))
            {
                // A boolean maps to 1 for true and 0 for false.
                _getter = () => boolGetter() ? 1 : 0;
                return true;
            }

            Func<long> longGetter;
            if (TryCreateGetter(p, out longGetter))
            {
                _getter = () => longGetter();
                return true;
            }

            Func<ulong> ulongGetter;
            if (TryCreateGetter(p, out ulongGetter))
            {
                _getter = () => (double) ulongGetter();
                return true;
            }

            Func<uint> uintGetter;
            if (TryCreateGetter(p, out uintGetter))
            {
                _getter = () => uintGetter();
                return true;
            }

            Func<short> shortGetter;
            if (TryCreateGetter(p, out shortGetter))
            {
                _getter = () => shortGetter();
                return true;
            }

            Func<ushort> ushortGetter;
            if (TryCreateGetter(p, out ushortGetter))
            {
                _getter = () => ushortGetter();
                return true;
            }

            Func<sbyte> sbyteGetter;
            if (TryCreateGetter(p, out sbyteGetter))
            {
                _getter = () => sbyteGetter();
                return true;
            }

            Func<byte> byteGetter;
            if (TryCreateGetter(p, out byteGetter))
            {
                _getter = () => byteGetter();
                return true;
            }

            return false;
        }

        public override bool UpdateSetter(Property p)
        {
            if (p == null || p is NotFoundProperty)
            {
                _setter = null;
                return false;
            }

            // Only double, int and float properties can be written; any other type leaves no
            // setter and returns false, so SetValue then does nothing.
            if (TryCreateSetter(p, out _setter)) return true;

            Action<int> intSetter;
            if (TryCreateSetter(p, out intSetter))
            {
                // The cast truncates toward zero: 2.7 writes 2 and -2.7 writes -2.
                _setter = d => intSetter((int) d);
                return true;
            }

            Action<float> floatSetter;
            if (TryCreateSetter(p, out floatSetter))
            {
                _setter = d => floatSetter((float) d);
                return true;
            }

            _setter = null;
            return false;
        }
    }
}
