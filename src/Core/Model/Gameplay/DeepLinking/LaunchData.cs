/*
 * Holds launch data read from JSON: an optional server id and a URL.
 */
using Json;

namespace Assets.Core.Model.Gameplay.DeepLinking
{
    public class LaunchData
    {
        [JsonAttribute("s")]
        public int? ServerId;
        [JsonAttribute("u")]
        public string Url;

        public LaunchData()
        {
        }
    }
}
