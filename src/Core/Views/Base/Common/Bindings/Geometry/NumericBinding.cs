using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Core.Views.Base.Common.Bindings.Geometry
{
    /// <summary>
    /// Reads the number at Path as a double, whatever numeric, enum or bool type it holds, hands
    /// it to ApplyNewValue on every change, and writes view changes back through SetValue.
    /// </summary>
    public abstract class NumericBinding : Binding
    {
        private readonly NumericPropertiesHelper _helper = new NumericPropertiesHelper();
        private Property _property;

        protected override void Bind()
        {
            _property = FindProperty(Path);
            if (_property == null || !_helper.UpdateGetter(_property))
            {
                _property = null;
                return;
            }

            _helper.UpdateSetter(_property);
            Subscribe(_property);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            // The getter is left as it is: nothing reads it while no property is bound.
            _helper.UpdateSetter(null);
        }

        protected override void OnChange()
        {
            // Nothing is applied while no number is bound.
            if (_property != null)
            {
                ApplyNewValue(GetNumericValue());
            }
            base.OnChange();
        }

        /// <summary>
        /// The bound number, or null while none is bound.
        /// </summary>
        protected double? GetValue()
        {
            return _property != null ? GetNumericValue() : (double?) null;
        }

        /// <summary>
        /// The bound number; 0 while none is bound.
        /// </summary>
        protected double GetNumericValue()
        {
            return _helper.GetValue();
        }

        /// <summary>
        /// Writes to the bound property; only double, int and float properties take the value.
        /// </summary>
        protected void SetValue(double val)
        {
            _helper.SetValue(val);
        }

        protected abstract void ApplyNewValue(double val);
    }
}
