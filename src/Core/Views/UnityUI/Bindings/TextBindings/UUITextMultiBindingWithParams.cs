/*
 * Builds one text string from several bound values. Each value may first be wrapped in its own
 * localized per-slot format, and the results are then put into the localized main format, either
 * all at once or one at a time. GetText hands out the raw values, and TextChanged fires after the
 * base class has handled a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    public class UUITextMultiBindingWithParams : UUITextMultiBinding, IMultiTextProvider
    {
        public List<string> StringFormats = new List<string>();

        public bool UsePathsCyclically;
        public bool UseFormatsWithoutValues;
        public bool AllowFormatWithoutVariable;

        public event Action TextChanged;

        protected override string GetCurrentValue()
        {
            if(Values == null)
                return string.Empty;

            return !UsePathsCyclically
                ? string.Format(LocalizedFormat, GetFormattedValues())
                : GetCurrentValueCyclically();
        }

        /// <summary>
        /// Each pass fills placeholder {0} of the running string, so later slots need escaped
        /// braces in the format. For example, "{0} of {{0}}" with values 3 and 5 gives "3 of {0}"
        /// and then "3 of 5".
        /// </summary>
        private string GetCurrentValueCyclically()
        {
            var result = LocalizedFormat;
            foreach (var value in GetFormattedValues())
                result = string.Format(result, value);

            return result;
        }

        private object[] GetFormattedValues()
        {
            // With UseFormatsWithoutValues, formats beyond the value count become extra slots: 2
            // values and 3 formats give 3 slots.
            var size = UseFormatsWithoutValues
                ? Math.Max(Values.Length, StringFormats.Count)
                : Values.Length;

            var values = new object[size];

            var i = 0;
            for (; i < Values.Length; i++)
            {
                var format = StringFormats.Count > i
                    ? TextBinding.LocalizeFormat(StringFormats[i])
                    : string.Empty;

                // A value is wrapped only when its format contains {0} or
                // AllowFormatWithoutVariable is set; otherwise the raw value is passed through
                // unchanged.
                values[i] = format.Contains("{0}") || AllowFormatWithoutVariable
                    ? string.Format(format, Values[i])
                    : Values[i];
            }

            // Picks up where the value loop stopped, so it runs only for format-only slots, which
            // hold just the localized format text.
            for (; i < size; i++)
                values[i] = TextBinding.LocalizeFormat(StringFormats[i]);

            return values;
        }

        public IEnumerable<string> GetText()
        {
            return Values ?? Enumerable.Empty<string>();
        }

        protected override void OnChange()
        {
            base.OnChange();

            if (TextChanged != null)
                TextChanged();
        }
    }
}
