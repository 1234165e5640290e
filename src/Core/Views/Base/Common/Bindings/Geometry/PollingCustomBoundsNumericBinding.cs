using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Core.Views.Base.Common.Bindings.Geometry
{
    /// <summary>
    /// Two-way numeric binding with bounds taken from the optional MinPath, MaxPath and StopPath
    /// (0, 1 and -1 when unset). A change of the value or a bound goes to SetValue; each frame
    /// the view's GetValue is compared with the last value and, when it moved, written back.
    /// </summary>
    public abstract class PollingCustomBoundsNumericBinding : Binding
    {
        public BindingPath MinPath;
        public BindingPath MaxPath;
        public BindingPath StopPath;

        private readonly NumericPropertiesHelper _helper = new NumericPropertiesHelper();
        private readonly NumericPropertiesHelper _minHelper = new NumericPropertiesHelper();
        private readonly NumericPropertiesHelper _maxHelper = new NumericPropertiesHelper();
        private readonly NumericPropertiesHelper _stopHelper = new NumericPropertiesHelper();

        private Property _property;
        private Property _min;
        private Property _max;
        private Property _stop;
        private double _lastValue;

        /// <summary>
        /// A bound whose path is empty or whose getter cannot be set up leaves its field null, so
        /// the defaults give a range of 0 to 1 and a stop value of -1.
        /// </summary>
        protected double Min { get { return _min != null ? _minHelper.GetValue() : 0; } }

        protected double Max { get { return _max != null ? _maxHelper.GetValue() : 1; } }

        protected double StopValue { get { return _stop != null ? _stopHelper.GetValue() : -1; } }

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterNotEmptyPath(MinPath);
            RegisterNotEmptyPath(MaxPath);
            RegisterNotEmptyPath(StopPath);
        }

        protected override void Bind()
        {
            // Bounds are bound first and stay bound even when Path fails, so Min, Max and
            // StopValue still read their properties.
            _min = BindBound(MinPath, _minHelper);
            _max = BindBound(MaxPath, _maxHelper);
            _stop = BindBound(StopPath, _stopHelper);

            _property = FindProperty(Path);
            // Without a readable value the property is dropped, and OnChange and Update then do
            // nothing until the next Bind.
            if (_property == null || !_helper.UpdateGetter(_property))
            {
                _property = null;
                return;
            }

            // The setter is set up only after the getter succeeded.
            _helper.UpdateSetter(_property);
            Subscribe(_property);
        }

        private Property BindBound(BindingPath path, NumericPropertiesHelper helper)
        {
            if (path == null || path.Empty)
                return null;

            var property = FindProperty(path);
            if (property == null || !helper.UpdateGetter(property))
                return null;

            Subscribe(property);
            return property;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            Unsubscribe(ref _min);
            Unsubscribe(ref _max);
            Unsubscribe(ref _stop);
            _helper.UpdateSetter(null);
        }

        protected override void OnChange()
        {
            if (_property == null)
                return;

            // _lastValue is set before SetValue so the next Update does not take the pushed value
            // for a change in the view and write it back.
            _lastValue = _helper.GetValue();
            SetValue(_lastValue);
            base.OnChange();
        }

        protected void Update()
        {
            if (_property == null)
                return;

            var value = GetValue();
            // The comparison is exact: any difference, however small, is written to the property.
            if (value.Equals(_lastValue))
                return;

            _lastValue = value;
            _helper.SetValue(value);
        }

        protected abstract double GetValue();

        protected abstract void SetValue(double val);
    }
}
