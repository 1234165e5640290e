/*
 * Rareness levels numbered 1 to 5 in declaration order; no member is 0.
 */
namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum DailyQuestRareness
    {
        Basic = 1,
        Common = 2,
        Uncommon = 3,
        Rare = 4,
        Epic = 5
    }
}
