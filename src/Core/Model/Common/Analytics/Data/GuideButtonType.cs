namespace Assets.Core.Model.Common.Analytics.Data
{
    /// <summary>
    /// The help screen's buttons whose clicks are tracked.
    /// </summary>
    public enum GuideButtonType
    {
        GameGuide,
        Support,
        Forum,
        Facebook,
        Instagram,
        Twitter,
        ProcessPaymants,
    }
}
