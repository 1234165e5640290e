namespace Assets.Core.Model.Common.Advertising.Enum
{
    /// <summary>
    /// Once events are reported a single time per device; EveryTime events on each occasion.
    /// </summary>
    public enum ETrackFrequency
    {
        EveryTime,
        Once,
    }
}
