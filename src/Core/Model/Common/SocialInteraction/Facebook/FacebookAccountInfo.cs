using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    /// <summary>
    /// User fields mapped by their JSON names. apprequests carries the pending requests that are
    /// processed as invites and gifts.
    /// </summary>
    public class FacebookAccountInfo
    {
        [JsonAttribute("id")]
        public long Id;
        [JsonAttribute("name")]
        public string Name;
        [JsonAttribute("email")]
        public string Email;
        [JsonAttribute("first_name")]
        public string FirstName;
        [JsonAttribute("last_name")]
        public string SecondName;
        [JsonAttribute("locale")]
        public string Locale;
        [JsonAttribute("link")]
        public string LinkToProfile;
        [JsonAttribute("timezone")]
        public int TimeZone;
        [JsonAttribute("gender")]
        public string Gender;
        [JsonAttribute("picture")]
        public FacebookPicture Picture;
        [JsonAttribute("permissions")]
        public FacebookPermissions Permissions;
        [JsonAttribute("apprequests")]
        public FacebookRequests Requests;

        /// <summary>
        /// Any value other than exactly "female", including a missing gender, counts as male. The
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public bool IsMale
        {
            get { return string.IsNullOrEmpty(Gender) || !Gender.Equals("female"); }
        }
    }
}
