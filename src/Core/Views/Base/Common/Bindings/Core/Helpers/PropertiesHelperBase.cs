using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    /// <summary>
    /// Base for helpers that read and write a bound Property through delegates, and the shared
    /// lookups bindings use to take a typed property out of a found one.
    /// </summary>
    public abstract class PropertiesHelper
    {
        public abstract bool UpdateGetter(Property p);

        public abstract bool UpdateSetter(Property p);

        /// <summary>
        /// Gives the property as Property&lt;T&gt;; a field found by reflection is converted to a
        /// snapshot. False, with a null result, for a null property or another type.
        /// </summary>
        public static bool TryGetProperty<T>(Property p, out Property<T> result)
        {
            var notFound = p as NotFoundProperty;
            result = notFound != null ? notFound.Convert<T>() : p as Property<T>;
            return result != null;
        }

        /// <summary>
        /// Builds a getter that tests the property by checkType against reference: the value
        /// itself for Bool (a number counts as true when it is not zero), the numeric comparisons
        /// for Equal, Greater and Less, and a non-null value for NotNull. The result is flipped
        /// when invert is set. False, with a null getter, when the property cannot be read that
        /// way.
        /// </summary>
        public static bool UpdateSubscriber(out Func<bool> getter, BooleanBinding.CheckTypes checkType,
            Property property, double reference, bool invert)
        {
            getter = null;
            if (property == null)
                return false;

            Func<bool> check = null;
            if (checkType == BooleanBinding.CheckTypes.NotNull)
            {
                check = () => property.GetRawValue() != null;
            }
            else if (checkType == BooleanBinding.CheckTypes.Bool && property.GetNestedType() == typeof(bool))
            {
                Property<bool> boolProperty;
                if (TryGetProperty(property, out boolProperty))
                    check = () => boolProperty.Value;
            }
            else if (checkType != BooleanBinding.CheckTypes.EmptyList)
            {
                var numeric = new NumericPropertiesHelper();
                if (numeric.UpdateGetter(property))
                {
                    switch (checkType)
                    {
                        case BooleanBinding.CheckTypes.Equal:
                            check = () => Math.Abs(numeric.GetValue() - reference) < double.Epsilon;
                            break;
                        case BooleanBinding.CheckTypes.Greater:
                            check = () => numeric.GetValue() > reference;
                            break;
                        case BooleanBinding.CheckTypes.Less:
                            check = () => numeric.GetValue() < reference;
                            break;
                        default:
                            check = () => Math.Abs(numeric.GetValue()) > double.Epsilon;
                            break;
                    }
                }
            }

            if (check == null)
                return false;

            getter = invert ? () => !check() : check;
            return true;
        }
    }
}
