using Json;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    /// <summary>
    /// Data transfer object. Used to transfer needed data from manifest file to build process.
    /// </summary>
    public class ManifestDto
    {
        /// <summary>
        /// Single-letter JSON names must match the serialized manifest form read by the build
        /// process.
        /// </summary>
        [JsonAttribute("d")]
        public UnityManifestDeviceInfo DeviceSpecificInfo;

        [JsonAttribute("m")]
        public string ManifestSerialized;

        [JsonAttribute("h")]
        public string ManifestHash;
    }

    /// <summary>
    /// Device-specific part of the manifest, holding only a suffix.
    /// </summary>
    public class UnityManifestDeviceInfo
    {
        [JsonAttribute("s")]
        public string Suffix;
    }
}
