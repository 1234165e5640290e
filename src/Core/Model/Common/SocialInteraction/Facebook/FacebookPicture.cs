/*
 * JSON shape of a Graph API picture field: a data object holding the image URL and whether it is
 * the default silhouette.
 */
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    public class FacebookPicture
    {
        #region Fields

        [JsonAttribute("data")]
        public FacebookPictureData Data;

        #endregion
    }

    public class FacebookPictureData
    {
        #region Fields

        [JsonAttribute("url")]
        public string Url;

        [JsonAttribute("is_silhouette")]
        public bool IsSilhouette;

        #endregion
    }
}
