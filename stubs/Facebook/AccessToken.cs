// Stand-in for the Facebook SDK's session token (Facebook.Unity.AccessToken): as no one is ever
// logged in, there is never a current token.
namespace Facebook.Unity
{
    public class AccessToken
    {
        private AccessToken()
        {
        }

        public static AccessToken CurrentAccessToken
        {
            get { return null; }
        }

        public string UserId { get; }

        public string TokenString { get; }
    }
}
