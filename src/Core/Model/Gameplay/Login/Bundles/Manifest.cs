using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    /// <summary>
    /// Where the bundles lie (BundlesUrl/version/name.suffix.unity3d), what they are, and which of
    /// them load before the game starts (required) and after (optional).
    /// </summary>
    public class Manifest
    {
        [Json("u")]
        public string BundlesUrl;

        [Json("s")]
        public string UrlSuffix;

        [Json("b")]
        public List<Bundle> Bundles;

        [Json("r")]
        public List<string> RequiredBundles;

        [Json("o")]
        public List<string> OptionalBundles;
    }
}
