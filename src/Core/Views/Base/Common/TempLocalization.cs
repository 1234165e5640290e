using System.Collections.Generic;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// Strings the localizer knows before the localization data has loaded, keyed like the loaded
    /// ones; later strings with the same key replace them.
    /// </summary>
    public static class TempLocalization
    {
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
    }
}
