/*
 * Bonus states 0 to 3; Empty = 0 is the default value.
 */
namespace Assets.Core.Model.Gameplay.Achievements
{
    public enum AllianceAchievementBonusState
    {
        Empty = 0,
        Deferred = 1,
        Active = 2,

        Applied = 3,
    }
}
