/*
 * A single method maps a key to a replacement string; ILocalizator holds one of these as
 * NotFoundPolicy.
 */
namespace Assets.Core.Model.Common.Localization
{
    public interface ILocalizationPolicy
    {
        string OnKeyNotFoundHandler(string key);
    }
}
