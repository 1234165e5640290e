using System;

namespace Assets.Core.Model.Common.Advertising.Enum
{
    /// <summary>
    /// The services an advertising event goes to, one bit each.
    /// </summary>
    [Flags]
    public enum ETrackingServices
    {
        None = 0,
        GoogleAnalytics = 1,
        Adjust = 2,
        Firebase = 4,
        All = GoogleAnalytics | Adjust | Firebase,
    }
}
