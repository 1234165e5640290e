using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    /// <summary>
    /// Exposes a bound property as a double, whatever numeric, enum or bool type it holds.
    /// </summary>
    public class NumericPropertiesHelper : PropertiesHelper<double>
    {
        private Func<double> _getter;
        private Action<double> _setter;

        public NumericPropertiesHelper()
        {
        }

        public override double GetValue()
        {
            // With no getter bound, this reads as 0.
            return _getter != null ? _getter() : 0;
        }

        public override void SetValue(double val)
        {
            if (_setter != null) _setter(val);
        }

        public override bool UpdateGetter(Property p)
        {
            _getter = null;
            // Types are tried in order and only an exact nested-type match wins, so the order only
            // decides which branch builds the getter.
            if (TryCreateGetter(p, out _getter)) return true;
            Func<float> res;
            if (TryCreateGetter(p, out res))
            {
                _getter = () => res();
                return true;
            }
            Func<int> res1;
            if (TryCreateGetter(p, out res1))
            {
                _getter = () => res1();
                return true;
            }

            if (p.GetNestedType().IsEnum)
            {
                // Enums are read through the boxed raw value, e.g. a member with value 3 reads as
                // 3.0.
                _getter = () => (int) p.GetRawValue();
                return true;
            }

            Func<bool> res2;
            if (TryCreateGetter(p, out res2))
            {
                // true reads as 1, false as 0.
                _getter = () => res2() ? 1 : 0;
                return true;
            }

            Func<long> res3;
            if (TryCreateGetter(p, out res3))
            {
                _getter = () => res3();
                return true;
            }

            Func<ulong> res4;
            if (TryCreateGetter(p, out res4))
            {
                // ulong values above 2^53 lose precision in a double.
                _getter = () => (double) res4();
                return true;
            }

            Func<uint> res5;
            if (TryCreateGetter(p, out res5))
            {
                _getter = () => res5();
                return true;
            }

            Func<short> res6;
            if (TryCreateGetter(p, out res6))
            {
                _getter = () => res6();
                return true;
            }

            Func<ushort> res7;
            if (TryCreateGetter(p, out res7))
            {
                _getter = () => res7();
                return true;
            }

            Func<sbyte> res8;
            if (TryCreateGetter(p, out res8))
            {
                _getter = () => res8();
                return true;
            }

            Func<byte> res9;
            if (TryCreateGetter(p, out res9))
            {
                _getter = () => res9();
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

            // Only double, int and float properties are writable; any other type leaves the setter
            // null and returns false.
            if (TryCreateSetter(p, out _setter)) return true;

            Action<int> res;
            if (TryCreateSetter(p, out res))
            {
                // The cast truncates toward zero: 2.9 writes 2 and -2.9 writes -2.
                _setter = d => res((int) d);
                return true;
            }

            Action<float> res1;
            if (TryCreateSetter(p, out res1))
            {
                _setter = d => res1((float) d);
                return true;
            }

            _setter = null;
            return false;
        }
    }
}
