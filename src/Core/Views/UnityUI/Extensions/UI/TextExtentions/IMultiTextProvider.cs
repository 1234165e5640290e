/*
 * Supplies several strings through GetText and exposes a TextChanged event.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    public interface IMultiTextProvider
    {
        event Action TextChanged;
        IEnumerable<string> GetText();
    }
}
