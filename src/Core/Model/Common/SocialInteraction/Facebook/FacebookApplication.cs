using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    /// <summary>
    /// Application id, name and namespace, read from JSON fields of the same names.
    /// </summary>
    public class FacebookApplication
    {
        [JsonAttribute("id")]
        public long Id;
        [JsonAttribute("name")]
        public string Name;
        [JsonAttribute("namespace")]
        public string Namespace;
    }
}
