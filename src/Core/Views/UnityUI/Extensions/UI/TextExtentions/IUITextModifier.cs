/*
 * Parses a string, cleans its text, and exposes Text and an IsActive check.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    public interface IUITextModifier
    {
        void Parse(string value);

        void CleanText();

        string Text { get; }

        bool IsActive();
    }
}
