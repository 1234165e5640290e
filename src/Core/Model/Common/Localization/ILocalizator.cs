/*
 * Turns keys into text for one Locale and CultureInfo; NotFoundPolicy can be set, and one Localize
 * overload also takes format arguments.
 */
using System.Globalization;

namespace Assets.Core.Model.Common.Localization
{
    public interface ILocalizator
    {
        ILocalizationPolicy NotFoundPolicy { get; set; }

        string Locale { get; }
        string Localize(string key);
        string Localize(string key, params object[] args);

        CultureInfo CurrentCulture { get; }
    }
}
