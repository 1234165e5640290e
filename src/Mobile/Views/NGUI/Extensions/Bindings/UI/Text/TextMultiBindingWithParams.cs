/*
 * Formats several bound values, each with its own entry from StringFormats, then places them into
 * the localized general format. In cyclic mode the general format is instead formatted once per
 * value in turn, each result serving as the format for the next value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Views.Base.Common.Bindings;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    public class TextMultiBindingWithParams : NguiTextMultiBinding
    {
        public bool UsePathsCyclically;
        public List<String> StringFormats = new List<String>();
        public bool UseFormatsWithoutValues;
        public bool AllowFormatWithoutVariable;

        protected override String GetCurrentValue()
        {
            if (Values == null)
                return String.Empty;

            return !UsePathsCyclically ? String.Format(LocalizedFormat, GetFormattedValues()) : GetCurrentValueCyclically();
        }

        private String GetCurrentValueCyclically()
        {
            var generalFormat = LocalizedFormat;
            var formattedValues = GetFormattedValues();

            // Example: general format "{0} / {{0}}" with values A and B gives "A / {0}" after the
            // first pass and "A / B" after the second.
            generalFormat = formattedValues.Aggregate(generalFormat, String.Format);

            return generalFormat;
        }

        private object[] GetFormattedValues()
        {
            // With UseFormatsWithoutValues, StringFormats entries beyond the last value are
            // appended as localized plain strings, so the array can be longer than Values.
            var count = UseFormatsWithoutValues ? Math.Max(Values.Length, StringFormats.Count) : Values.Length;
            var formattedValues = new Object[count];
            var i = 0;
            for (; i < Values.Length; i++)
            {
                var format = StringFormats.Count <= i ? String.Empty : TextBinding.LocalizeFormat(StringFormats[i]);
                // A format without "{0}" replaces the value only when AllowFormatWithoutVariable
                // is set; otherwise the raw value is kept. Values past the end of StringFormats
                // get an empty format, so they stay raw, or become empty strings when
                // AllowFormatWithoutVariable is set.
                formattedValues[i] = !format.Contains("{0}") && !AllowFormatWithoutVariable ? Values[i] : String.Format(format, Values[i]);
            }
            for (; i < count; i++)
            {
                formattedValues[i] = TextBinding.LocalizeFormat(StringFormats[i]);
            }
            return formattedValues;
        }
    }
}
