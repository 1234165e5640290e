/*
 * Text provider that localizes each entry of Keys through Localizer.SafeLocalize; subclasses call
 * Invoke to raise TextChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    public class MultiLocalizeComponent : MonoBehaviour, IMultiTextProvider
    {
        public string[] Keys;

        public event Action TextChanged;

        protected void Invoke()
        {
            if (TextChanged != null)
            {
                TextChanged();
            }
        }

        public IEnumerable<string> GetText()
        {
            // Null Keys yield an empty sequence; otherwise localization runs lazily, once on each
            // enumeration of the result.
            return Keys == null
                ? Enumerable.Empty<string>()
                : Keys.Select(x => Localizer.SafeLocalize(x));
        }
    }
}
