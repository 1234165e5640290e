namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Slot for a child context of type T; null means empty.
    /// </summary>
    public class VariableContext<T> : VariableContext where T : class, IContext
    {
        private T _value;

        public VariableContext()
        {
        }

        public VariableContext(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
        }

        public override IContext BaseValue
        {
            get { return _value; }
        }

        /// <summary>
        /// Setting the value already held changes nothing.
        /// </summary>
        public void SetValue(T value)
        {
            if (ReferenceEquals(_value, value))
                return;

            var oldValue = _value;
            _value = value;
            OnValueChanged(oldValue);
        }

        /// <summary>
        /// Empties the slot. The old value is disabled only when disableValue is set, so a context
        /// borrowed from elsewhere can be let go without being disabled.
        /// </summary>
        public void Reset(bool disableValue)
        {
            var oldValue = _value;
            if (oldValue == null)
                return;

            _value = null;
            OnValueChanged(disableValue ? oldValue : null);
        }
    }
}
