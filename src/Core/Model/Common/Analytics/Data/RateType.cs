namespace Assets.Core.Model.Common.Analytics.Data
{
    /// <summary>
    /// How the player left the rating dialog; sent to the server by TrackRateResultCmd.
    /// </summary>
    public enum RateType
    {
        ExitAfterGoodRate,
        WentToStoreAfterGoodRate,
        ExitAfterBadRate,
        WentToSupportAfterBadRate,
    }
}
