// Stand-in for the Facebook SDK's request kinds and app event names (Facebook.Unity).
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public enum OGActionType
    {
        SEND
    }

    public static class AppEventName
    {
        /// <summary>
        /// Values here repeat the constant names; the SDK's own event strings differ.
        /// </summary>
        public const string CompletedRegistration = "CompletedRegistration";
        public const string AchievedLevel = "AchievedLevel";
        public const string CompletedTutorial = "CompletedTutorial";
        public const string InitiatedCheckout = "InitiatedCheckout";
        public const string Purchased = "Purchased";
    }

    public static class AppEventParameterName
    {
        public const string Level = "Level";
        public const string ContentID = "ContentID";
    }
}
