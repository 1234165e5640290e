/*
 * Text provider that localizes Key through Localizer.SafeLocalize on each GetText call. Subclasses
 * call Invoke to raise TextChanged so listeners fetch the text again.
 */
using System;
using Assets.Core.Model.Common.Localization;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    public class LocalizeComponent : MonoBehaviour, ITextProvider
    {
        public string Key;

        public event Action TextChanged;

        protected void Invoke()
        {
            if (TextChanged != null)
            {
                TextChanged();
            }
        }

        public string GetText()
        {
            return Localizer.SafeLocalize(Key);
        }
    }
}
