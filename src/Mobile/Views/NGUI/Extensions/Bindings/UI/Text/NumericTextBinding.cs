/*
 * Keeps an integer view-model property in step with an NGUI input field and, when one is present,
 * a UIText label on the same object. Typed text goes through OnInputChanged, which parses it and
 * passes it to SetValue. SetValue clamps it against the optional stop, max and min properties and
 * stores it through SetNewValue. Changes coming from the property arrive in OnChange, which raises
 * OnValueChange and rewrites the displayed number. Unbind releases all four properties that Bind
 * looked up.
 */
using System;
using System.Globalization;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [AddComponentMenu("NGUI/NData/Numeric Text Binding")]
    [RequireComponent(typeof(UIInput))]
    public class NumericTextBinding : Binding
    {
        public BindingPath MinPath;
        public BindingPath StopPath;
        public BindingPath MaxPath;
        /// <summary>
        /// When true, typed text is applied only from onSubmit; when false, every onChange applies
        /// it, so exactly one of the two handlers acts on any edit.
        /// </summary>
        public bool ValidaeOnSubmitOnly;

        public string Format = "{0}";

        private Property<int> _targetProperty;
        private Property<int> _targetMaxProperty;
        private Property<int> _targetStopProperty;
        private Property<int> _targetMinProperty;

        private UIInput _UiInputReceiver;
        private UIText _UiLabelReceiver;

        public event Action<int> OnValueChange;

        protected virtual string LocalizedFormat
        {
            get { return TextBinding.LocalizeFormat(Format); }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            _UiInputReceiver = gameObject.GetComponent<UIInput>();
            _UiLabelReceiver = gameObject.GetComponent<UIText>();

            // Both handlers are always registered; the ValidaeOnSubmitOnly check inside each one
            // decides which of them acts.
            _UiInputReceiver.onSubmit.Add(new EventDelegate(InputOnSubmit));
            _UiInputReceiver.onChange.Add(new EventDelegate(InputOnChange));
        }

        protected void InputOnSubmit()
        {
            if (ValidaeOnSubmitOnly)
                OnInputChanged();
        }

        protected void InputOnChange()
        {
            if (!ValidaeOnSubmitOnly)
                OnInputChanged();
        }

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterNotEmptyPath(MinPath);
            RegisterNotEmptyPath(StopPath);
            RegisterNotEmptyPath(MaxPath);
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref _targetProperty);
            this.Unsubscribe(ref _targetMaxProperty);
            this.Unsubscribe(ref _targetStopProperty);
            this.Unsubscribe(ref _targetMinProperty);
        }

        protected override void Bind()
        {
            // Only the value property subscribes to changes; the limit properties are read on
            // demand in SetValue, so changing a limit does not re-clamp the value already stored.
            _targetMaxProperty = this.FindProperty<int>(MaxPath);

            if (!StopPath.Empty)
            {
                _targetStopProperty = this.FindProperty<int>(StopPath);
            }

            _targetMinProperty = this.FindProperty<int>(MinPath);

            _targetProperty = this.FindProperty<int>(Path);
            if (_targetProperty != null)
            {
                _targetProperty.OnChange += OnChange;
            }
        }

        /// <summary>
        /// Stop is checked only when a max property is bound, and it wins over max; each clamp
        /// writes the limit into the input text before storing it. Example: with stop 50 and max
        /// 100, input 70 becomes 50; with no max property bound, stop is skipped and 70 is kept
        /// unless min is above it.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (_targetMaxProperty != null)
            {
                if (_targetStopProperty != null && newValue > _targetStopProperty)
                {
                    _UiInputReceiver.value = _targetStopProperty.Value.ToString(CultureInfo.InvariantCulture);
                    SetNewValue(_targetStopProperty.Value);
                    return;
                }
                if (newValue > _targetMaxProperty)
                {
                    _UiInputReceiver.value = _targetMaxProperty.Value.ToString(CultureInfo.InvariantCulture);
                    SetNewValue(_targetMaxProperty.Value);
                    return;
                }
            }

            if (_targetMinProperty != null && newValue < _targetMinProperty)
            {
                _UiInputReceiver.value = _targetMinProperty.Value.ToString(CultureInfo.InvariantCulture);
                SetNewValue(_targetMinProperty.Value);
                return;
            }

            SetNewValue(newValue);
        }

        /// <summary>
        /// Nothing is stored or displayed when the value property was not found.
        /// </summary>
        private void SetNewValue(int newValue)
        {
            if (_targetProperty != null)
            {
                _targetProperty.Set(newValue);
                // Rewrites the input with the stored number, so text typed as 12.7 is shown again
                // as 12.
                ApplyNewValue(newValue);
            }
        }

        protected override void OnChange()
        {
            if (_targetProperty == null)
                return;

            var newValue = _targetProperty.Value;

            // Listeners are told before the display is refreshed.
            if (OnValueChange != null)
                OnValueChange(newValue);

            ApplyNewValue(newValue);

            base.OnChange();
        }

        protected void OnInputChanged()
        {
            var currentValue = _UiInputReceiver.value;
            int newValue;
            double newValueDb;

            // An int parse is tried first; text like 12.7 fails it, parses as a double and is
            // truncated toward zero to 12. When both parses fail, newValue holds the 0 that
            // int.TryParse assigns, so empty or unparsable text becomes 0 before clamping.
            if (!int.TryParse(currentValue, out newValue) && double.TryParse(currentValue, out newValueDb))
                SetValue((int) newValueDb);
            else
                SetValue(newValue);
        }

        /// <summary>
        /// Virtual so subclasses can change how the value is shown; this version writes the
        /// invariant-culture number to the input and to the label, each only when present.
        /// </summary>
        protected virtual void ApplyNewValue(int newValue)
        {
            if (_UiInputReceiver != null)
            {
                _UiInputReceiver.value = newValue.ToString(CultureInfo.InvariantCulture);
            }

            if (_UiLabelReceiver != null)
            {
                _UiLabelReceiver.text = newValue.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
