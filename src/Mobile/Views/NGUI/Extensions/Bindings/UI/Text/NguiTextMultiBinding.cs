/*
 * Builds one string from several bound string values and writes it to this GameObject's UIInput
 * and UIText. On each change it can escape the values, then formats them with the localized Format
 * string. It raises OnValueChange with the result before writing it to the receivers.
 * GetCurrentValue is virtual so subclasses can post-process the formatted text.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [AddComponentMenu("NGUI/NData/Text Multi Binding")]
    [System.Serializable]
    public class NguiTextMultiBinding : MultiPropertiesBinding<string>
    {
        public string Format = string.Empty;
        /// <summary>
        /// The Format string is passed through TextBinding.LocalizeFormat each time it is read.
        /// </summary>
        protected virtual string LocalizedFormat { get { return TextBinding.LocalizeFormat(Format); } }

        /// <summary>
        /// Escaping applies only when the label has encoding on.
        /// </summary>
        public bool Escape;

        private UIInput _UiInputReceiver;
        private Mobile.Views.NGUI.Extensions.UI.Text.UIText _UiLabelReceiver;

        [HideInInspector]
        public delegate void OnValueChangeDelegate(string newValue);
        [HideInInspector]
        public event OnValueChangeDelegate OnValueChange;

        protected override void OnAwake()
        {
            _UiInputReceiver = gameObject.GetComponent<UIInput>();
            _UiLabelReceiver = gameObject.GetComponent<Mobile.Views.NGUI.Extensions.UI.Text.UIText>();
        }

        protected override PropertiesHelper<string> CreateHelper()
        {
            // Supplies the text-specific helper that MultiPropertiesBinding uses for the values.
            return new TextPropertiesHelper();
        }

        protected override void OnChange()
        {
            base.OnChange();
            if (Values == null)
            {
                return;
            }

            // Values[i] is overwritten with its escaped form in place, and null entries are
            // skipped.
            if (Escape && _UiLabelReceiver && _UiLabelReceiver.IText.Encoding)
            {
                for (var i = 0; i < Values.Length; i++)
                {
                    if (Values[i] != null)
                    {
                        Values[i] = TextBinding.EscapeString(Values[i]);
                    }
                }
            }

            var newValue = GetCurrentValue();
            if (OnValueChange != null)
            {
                OnValueChange(newValue);
            }

            if(_UiInputReceiver != null)
                _UiInputReceiver.value = newValue;

            if(_UiLabelReceiver != null)
                _UiLabelReceiver.text = newValue;

            base.OnChange();
        }

        protected virtual string GetCurrentValue()
        {
            if (Values == null)
                return string.Empty;
            // The string array is passed as the params array, so each value fills one placeholder;
            // a localized format of "{0}/{1}" with values "3" and "10" gives "3/10".
            return string.Format(LocalizedFormat, Values);
        }
    }
}
