using System;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Property with multiple objects inside and synchronous setter. 
    /// CAUTION! This bundle of objects CAN BE treated as sequence of properties <T> but you MUST to take care about different set methods:
    ///     Set(T value, int index). allows set value by index but also with warning. You MUST to take care about other indexes.
    ///     Set(params T[] values). It allows you to set whole Multiproperty efficiently, every context updates once.
    /// Useful for connected stuff like transform position and rotation.
    /// </summary>
    public class MultiProperty<T> : MultiProperty
    {
        private readonly T[] _values;
        private bool _changing;

        public MultiProperty(int size) : base(size)
        {
            _values = new T[size];
            for (var i = 0; i < Count; i++)
                _values[i] = default(T);
        }

        public T this[int index]
        {
            get
            {
                return _values[index];
            }
        }

        /// <summary>
        /// Replaces every value and notifies once. The length must equal Count. Called from inside
        /// a change notification, it changes nothing and returns false.
        /// </summary>
        public bool Set(params T[] values)
        {
            if (values.Length != Count)
                throw new ArgumentException("Incorrect length of params array");
            if (_changing)
                return false;
            _changing = true;

            for (var i = 0; i < values.Length; i++)
                _values[i] = values[i];
            OnValueChanged();

            _changing = false;
            return true;
        }

        /// <summary>
        /// Notifies only when the value at index differs by Equals. An index outside the array
        /// throws.
        /// </summary>
        public bool Set(T value, int index)
        {
            if (_changing)
                return false;
            _changing = true;

            var v = _values[index];
            if (object.Equals(v, value))
            {
                // The guard must be reset on this path too, or every later Set would return false.
                _changing = false;
                return false;
            }
            _values[index] = value;
            OnValueChanged();

            _changing = false;
            return true;
        }

        public override Type GetNestedType()
        {
            return typeof(T);
        }

        protected override object GetRawValueImpl(int index)
        {
            return _values[index];
        }
    }
}
