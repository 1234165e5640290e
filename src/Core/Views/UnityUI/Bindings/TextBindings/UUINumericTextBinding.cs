/*
 * Two-way binding between an int property and an InputField, optionally mirrored to a Text, with
 * optional bound limits. Typed text is parsed, clamped by SetValue against the stop, max and min
 * properties, written to the property and then written back to the field. Property changes flow
 * the other way through OnChange, which also raises OnValueChange. ValidaeOnSubmitOnly chooses
 * whether parsing runs on every edit or only when editing ends.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    [RequireComponent(typeof(Input))]
    public class UUINumericTextBinding : Binding
    {
        public BindingPath MinPath;
        public BindingPath StopPath;
        public BindingPath MaxPath;

        public event Action<int> OnValueChange;

        /// <summary>
        /// True means parsing runs only from onEndEdit; false means it runs on every text change.
        /// </summary>
        public bool ValidaeOnSubmitOnly;
        public string Format = "{0}";

        protected virtual string LocalizedFormat
        {
            get { return Base.Common.Bindings.TextBinding.LocalizeFormat(Format); }
        }

        private Property<int> _targetProperty;
        private Property<int> _targetMaxProperty;
        private Property<int> _targetStopProperty;
        private Property<int> _targetMinProperty;

        private InputField _UiInputReceiver;
        private Text _UiLabelReceiver;

        /// <summary>
        /// An InputField on this game object is required, since both of its events are hooked here.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            _UiInputReceiver = gameObject.GetComponent<InputField>();
            _UiLabelReceiver = gameObject.GetComponent<Text>();
            _UiInputReceiver.onEndEdit.AddListener(InputOnSubmit);
            _UiInputReceiver.onValueChanged.AddListener(InputOnChange);
        }

        private void InputOnSubmit(string newValue)
        {
            InputOnSubmit();
        }

        protected void InputOnSubmit()
        {
            if (ValidaeOnSubmitOnly)
            {
                OnInputChanged();
            }
        }

        private void InputOnChange(string newValue)
        {
            InputOnChange();
        }

        protected void InputOnChange()
        {
            if (!ValidaeOnSubmitOnly)
            {
                OnInputChanged();
            }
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
            // StopPath is looked up only when it is set; the other paths are looked up whatever
            // they hold.
            _targetMaxProperty = FindProperty<int>(MaxPath);
            if (!StopPath.Empty)
            {
                _targetStopProperty = FindProperty<int>(StopPath);
            }
            _targetMinProperty = FindProperty<int>(MinPath);
            _targetProperty = FindProperty<int>(Path);

            // Only the main property is subscribed to; the limit properties are read each time a
            // value is set.
            if (_targetProperty != null)
            {
                _targetProperty.OnChange += OnChange;
            }
        }

        public void SetValue(int newValue)
        {
            // The stop limit applies only when a max property is bound, and it is checked before
            // max. Example with min 1, stop 50 and max 99: 70 and 120 both become 50, 0 becomes 1,
            // and 30 stays 30.
            if (_targetMaxProperty != null)
            {
                if (_targetStopProperty != null && newValue > _targetStopProperty)
                {
                    // The field text is rewritten so that it shows the clamped value rather than
                    // what was typed.
                    _UiInputReceiver.text = _targetStopProperty.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    SetNewValue(_targetStopProperty.Value);
                    return;
                }
                if (newValue > _targetMaxProperty)
                {
                    _UiInputReceiver.text = _targetMaxProperty.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    SetNewValue(_targetMaxProperty.Value);
                    return;
                }
            }
            // Min is checked only when no upper limit was applied.
            if (_targetMinProperty != null && newValue < _targetMinProperty)
            {
                _UiInputReceiver.text = _targetMinProperty.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                SetNewValue(_targetMinProperty.Value);
                return;
            }

            SetNewValue(newValue);
        }

        private void SetNewValue(int newValue)
        {
            // Without a bound property, the value is dropped and the field is not rewritten.
            if (_targetProperty != null)
            {
                _targetProperty.Set(newValue);
                ApplyNewValue(newValue);
            }
        }

        protected override void OnChange()
        {
            if (_targetProperty == null)
            {
                return;
            }
            var newValue = _targetProperty.Value;
            // Listeners receive the new value before the field and label are refreshed.
            if (OnValueChange != null)
            {
                OnValueChange(newValue);
            }

            ApplyNewValue(newValue);

            base.OnChange();
        }

        protected void OnInputChanged()
        {
            var value = _UiInputReceiver.text;

            int resultInt;
            // Text that is not an int but parses as a double is truncated, so 3.7 becomes 3. Text
            // that parses as neither leaves resultInt at 0, and that 0 still goes through the
            // limits, for example being raised to a min of 1.
            if (!int.TryParse(value, out resultInt))
            {
                double resultDouble;
                if (double.TryParse(value, out resultDouble))
                {
                    SetValue((int)resultDouble);
                    return;
                }
            }
            SetValue(resultInt);
        }

        /// <summary>
        /// Writes the plain number in invariant culture to each receiver present.
        /// </summary>
        protected virtual void ApplyNewValue(int newValue)
        {
            if (_UiInputReceiver != null)
            {
                _UiInputReceiver.text = newValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            if (_UiLabelReceiver != null)
            {
                _UiLabelReceiver.text = newValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
