using Json;

namespace Assets.Core.Model.Gameplay.Users.Data
{
    /// <summary>
    /// Social profile fields serialized under short JSON keys.
    /// </summary>
    public class UserSocialData
    {
        [JsonAttribute("i")]
        public string SocialId;

        [JsonAttribute("s")]
        public string ProfileUrl;

        [JsonAttribute("n")]
        public string FullName;

        [JsonAttribute("u")]
        public string PhotoUrl;

        [JsonAttribute("x")]
        public string Sex;

        [JsonAttribute("l")]
        public string Locale;

        [JsonAttribute("d")]
        public string CustomData;

        [JsonAttribute("a")]
        public bool IsApproved;

        [JsonAttribute("fem")]
        public string FacebookEmail;

        [JsonAttribute("f")]
        public string FacebookId;

        [JsonAttribute("gi")]
        public long BraredexGlobalId;

        [JsonAttribute("se")]
        public string SocialEmail;

        [JsonAttribute("im")]
        public bool IncognitoMode;

        [JsonAttribute("p")]
        public System.Collections.Generic.List<string> FbPermissions;

        [JsonAttribute("atd")]
        public string AuthTransparentData;

        [JsonAttribute("v")]
        public string ViberId;

        public override string ToString()
        {
            // Prints only the id, name, photo and sex. Null fields format as empty text.
            return string.Format("SI:{0},FullName:{1},Photo:{2},Sex:{3}", SocialId, FullName, PhotoUrl, Sex);
        }
    }
}
