using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    /// <summary>
    /// A downloadable bundle: its objects, the bundles it needs loaded first, its version and, for
    /// a localized bundle, its language variants. Lower Priority loads first; Group lets settings
    /// hold back kinds of bundles.
    /// </summary>
    public class Bundle
    {
        [Json("n")]
        public string Name;

        [Json("v")]
        public int Version;

        [Json("p")]
        public int Priority;

        [Json("g")]
        public int Group;

        [Json("a")]
        public List<Asset> Assets;

        [Json("d")]
        public List<string> ParentBundles;

        [Json("l")]
        public List<LocaleInfo> Locales;

        [JsonSkip]
        public bool IsLocalized
        {
            get { return Locales != null && Locales.Count > 0; }
        }

        public bool LocaleExists(string locale)
        {
            return Locales != null && Locales.Exists(l => string.Equals(l.Locale, locale, StringComparison.OrdinalIgnoreCase));
        }
    }
}
