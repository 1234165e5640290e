/*
 * Shows one resource amount as text built from Format, an integer value and a suffix, and hides it
 * when hiding of empty values is on and the amount is below one. SetValue rebuilds the text only
 * when the value or suffix changed and then recomputes visibility; changing IsHideEmpty recomputes
 * visibility as well.
 */
using System;
using System.Globalization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class ResourceContext : SimpleContext
    {
        private int _value;
        private string _postValue;

        private bool _isHideEmpty = true;

        public readonly StringProperty Value = new StringProperty();
        public readonly BoolProperty Visibility = new BoolProperty();
        public readonly BoolProperty IsEnough = new BoolProperty();

        private string _format = "{0}{1}";

        public Func<int, string> NumbersProcessing;

        public ResourceContext(bool isHideEmpty = true)
        {
            _isHideEmpty = isHideEmpty;
        }

        public bool IsHideEmpty
        {
            get { return _isHideEmpty; }
            set
            {
                _isHideEmpty = value;
                UpdateVisability();
            }
        }

        public String Format
        {
            // A null or empty format falls back to the value followed by the suffix.
            get { return string.IsNullOrEmpty(_format) ? "{0}{1}" : _format; }
            set { _format = value; }
        }

        public bool IsVisible
        {
            get { return !IsHideEmpty || _value >= 1; }
        }

        public void SetValue(double value, string postValue = "", bool isEnough = true)
        {
            IsEnough.Set(isEnough);

            // Truncates toward zero, so 12.7 with suffix "/h" shows "12/h" under the default
            // format.
            var valueInt = (int) value;
            // IsEnough has already been updated, so only the text is skipped. On the first call
            // the stored suffix is null, so SetValue(0) still runs and sets the text to "0".
            if (_value == valueInt && _postValue == postValue)
            {
                return;
            }

            _value = valueInt;
            _postValue = postValue ?? string.Empty;            

            // NumbersProcessing, when assigned, replaces the invariant-culture formatting of the
            // integer.
            var formattedValue = NumbersProcessing == null ? _value.ToString(CultureInfo.InvariantCulture) : NumbersProcessing(_value);

            Value.Set(string.Format(Format, formattedValue, _postValue));

            UpdateVisability();
        }

        private void UpdateVisability()
        {
            Visibility.Set(IsVisible);
        }
    }
}
