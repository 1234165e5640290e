/*
 * Joins several bound string properties into one text by passing them all to the localized Format.
 * The result is shown on the Text of this game object and passed to OnValueChange. The Text is
 * optional; without it, only the event receives the result.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    public class UUITextMultiBinding : MultiPropertiesBinding<string>
    {
        public string Format = string.Empty;
        public bool Escape;

        private Text _UiLabelReceiver;

        protected virtual string LocalizedFormat
        {
            get { return TextBinding.LocalizeFormat(Format); }
        }

        protected override void OnAwake()
        {
            _UiLabelReceiver = gameObject.GetComponent<Text>();
        }

        [HideInInspector]
        public delegate void OnValueChangeDelegate(string newValue);

        [HideInInspector]
        public event OnValueChangeDelegate OnValueChange;

        protected override PropertiesHelper<string> CreateHelper()
        {
            return new TextPropertiesHelper();
        }

        protected override void OnChange()
        {
            base.OnChange();

            // Values is read after base.OnChange has run; a null array stops the update, so
            // neither the label nor the event sees a change.
            if (Values == null)
            {
                return;
            }

            // Escaping rewrites Values in place, and only when a label exists.
            if (Escape && _UiLabelReceiver != null)
            {
                for (int i = 0; i < Values.Length; i++)
                {
                    if (Values[i] != null)
                    {
                        Values[i] = TextBinding.EscapeString(Values[i]);
                    }
                }
            }

            // Example: Format {0}/{1} with values 3 and 10 gives 3/10, assuming the format
            // localizes to itself.
            var currentValue = GetCurrentValue();
            if (OnValueChange != null)
            {
                OnValueChange(currentValue);
            }
            if (_UiLabelReceiver != null)
            {
                _UiLabelReceiver.text = currentValue;
            }

            base.OnChange();
        }

        protected virtual string GetCurrentValue()
        {
            // A null array gives an empty string.
            return Values == null ? string.Empty : string.Format(LocalizedFormat, Values);
        }
    }
}
