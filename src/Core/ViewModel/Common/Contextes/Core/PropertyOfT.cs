/*
 * Holds a single mutable value and notifies only when Set actually changes it. Re-entrant Set
 * calls made from change handlers are refused.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public class Property<T> : ReadProperty<T>
    {
        private bool _changing;
        private T _value;

        public Property()
        {
        }

        public Property(T value) : this()
        {
            _value = value;
        }


        /// <summary>
        /// Computed once per T, to choose the equality check used in Set.
        /// </summary>
        private static readonly bool IsValue = typeof(T).IsValueType;

        public override T Value
        {
            get { return _value; }
        }


        public override object GetRawValue()
        {
            return _value;
        }

        public override System.Type GetNestedType()
        {
            return typeof (T);
        }

        /// <summary>
        /// Returns false, with no notification, when the value is equal or when a handler of this
        /// same property calls Set again. Example: holding 5, Set(5) returns false and Set(6)
        /// stores 6, notifies and returns true.
        /// </summary>
        public virtual bool Set(T value)
        {
            if (_changing)
                return false;
            _changing = true;

            var changed = IsValue ? IsValueDifferent(value) : IsClassDifferent(value);

            if (changed)
            {
                _value = value;
                OnValueChanged();
            }

            _changing = false;
            return changed;
        }

        /// <summary>
        /// Virtual so subclasses can define what counts as a change for value types. It is used
        /// only when T is a value type.
        /// </summary>
        public virtual bool IsValueDifferent(T value)
        {
            return !_value.Equals(value);
        }

        /// <summary>
        /// The static object.Equals handles null on either side, which _value.Equals could not do
        /// for a null reference.
        /// </summary>
        private bool IsClassDifferent(T value)
        {
            return !Equals(value, _value);
        }
    }
}
