/*
 * The values are 5, 8, 9 and 10, so the default 0 matches no member.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum AllianceMissionState
    {
        InProgress = 5,
        Completing = 8,
        Completed = 9,

        OutroShown = 10,
    }
}
