using Json;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    /// <summary>
    /// A bundles manifest with the version it was published as.
    /// </summary>
    public class VersionedManifest
    {
        [Json("v")]
        public string Version;

        [Json("m")]
        public Manifest Manifest;
    }
}
