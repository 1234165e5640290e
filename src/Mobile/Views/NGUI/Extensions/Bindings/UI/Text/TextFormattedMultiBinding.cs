/*
 * Builds a label's text from several bound values, each a FormattedString holding a value and an
 * index into FormatsList. The first value is formatted with FormatsList[0].Formats[0], and that
 * result becomes the outer format string. The remaining values are formatted separately and
 * substituted into it as {0}, {1} and so on.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [Serializable]
    public class FormatHolder
    {
        public String[] Formats;
    }

    [Serializable]
    public class FormattedString
    {
        public String Value = null;
        /// <summary>
        /// The default 0 selects FormatsList[0] when this value's formats are looked up.
        /// </summary>
        public Int32 Index = 0;
    }

    /// <summary>
    /// Supports multiple path and different formats for them
    /// </summary>
    public class TextFormattedMultiBinding : MultiPropertiesBinding<FormattedString>
    {
        public UIText Label;
        public List<FormatHolder> FormatsList;

        protected override PropertiesHelper<FormattedString> CreateHelper()
        {
            return null;
        }

        protected override void OnChange()
        {
            if (Label == null)
                return;

            // Values[0] is read below, so at least one path must be set.
            if (Paths.Count == 0)
                return;

            base.OnChange();

            var mainValueHolder = Values[0];
            // When the first value is missing, the label keeps its previous text.
            if (mainValueHolder == null)
                return;

            // Has one slot per value after the first; FormatsList must still hold at least one
            // entry.
            var subNodeValues = new object[Values.Length - 1];
            var mainFormat = FormatsList[0].Formats[0];
            for (int i = 1; i < Values.Length; i++)
            {
                var subNodeValueHolder = Values[i];
                if (subNodeValueHolder == null || subNodeValueHolder.Value == null)
                    continue;

                // Each sub-value picks its FormatHolder by its own Index, then the entry at i-1 in
                // that holder, falling back to the main format when the holder is shorter.
                var formatHolder = FormatsList[subNodeValueHolder.Index];
                var format = i - 1 < formatHolder.Formats.Length ? formatHolder.Formats[i - 1] : mainFormat;
                subNodeValues[i - 1] = String.Format(format, subNodeValueHolder.Value);
            }

            var mainNodeValue = String.Format(mainFormat, mainValueHolder.Value);

            // Example: main format "{0}" with main value "Score {0} of {1}" and sub-values 3 and
            // 10 using "{0}" gives "Score 3 of 10"; a skipped null sub-value leaves its slot null,
            // which String.Format prints as empty.
            Label.text = String.Format(mainNodeValue, subNodeValues);
        }
    }
}
