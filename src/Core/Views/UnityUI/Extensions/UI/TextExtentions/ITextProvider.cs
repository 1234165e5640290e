/*
 * Supplies one string through GetText, with a TextChanged event.
 */
using System;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    public interface ITextProvider
    {
        event Action TextChanged;
        string GetText();
    }
}
