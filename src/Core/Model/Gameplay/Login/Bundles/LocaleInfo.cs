using Json;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    /// <summary>
    /// A language variant of a bundle, with its own version.
    /// </summary>
    public class LocaleInfo
    {
        [Json("l")]
        public string Locale;

        [Json("v")]
        public int Version;
    }
}
