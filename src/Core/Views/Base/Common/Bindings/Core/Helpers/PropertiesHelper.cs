/*
 * Typed base for property helpers, with shared factories that wrap a Property in a typed getter or
 * setter delegate. A match requires the property's nested type to equal TParam exactly; a
 * NotFoundProperty is converted for reading but never gets a setter.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    public abstract class PropertiesHelper<T> : PropertiesHelper
    {
        public abstract T GetValue();
        public abstract void SetValue(T val);

        protected static bool TryCreateGetter<TParam>(Property p, out Func<TParam> getter)
        {
            if (p.GetNestedType() == typeof(TParam))
            {
                var notFound = p as NotFoundProperty;
                var prop = notFound != null ? notFound.Convert<TParam>() : p as Property<TParam>;
                if (prop != null)
                {
                    // The delegate reads Value on every call, so later changes to the property
                    // show up without rebuilding it.
                    getter = () => prop.Value;
                    return true;
                }
            }

            getter = null;
            return false;
        }

        protected static bool TryCreateSetter<TParam>(Property p, out Action<TParam> setter)
        {
            if (p != null && !(p is NotFoundProperty) && p.GetNestedType() == typeof(TParam))
            {
                var prop = p as Property<TParam>;
                if (prop != null)
                {
                    setter = val => prop.Set(val);
                    return true;
                }
            }

            setter = null;
            return false;
        }
    }
}
