/*
 * JSON-mapped mobile client data: localized release notes and an app store URL string.
 */
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticMobileData
    {
        [Json.Json("r")]
        public LocalizedText[] ReleaseNotes;

        [Json.Json("s")]
        public string AppStoreUrl;
    }
}
