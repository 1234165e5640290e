/*
 * Dynamic mine quest actions numbered 1 to 3, each carrying a DynamicMineQuestAction description
 * string. No member is 0, so a default value matches none of them.
 */
namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    public enum DynamicMineQuestActionType
    {
        [DynamicMineQuestAction("For 24 hours own yorr Mine for capturing")]
        CaptureAndDefend = 1,
        [DynamicMineQuestAction("For 24 hours own yorr Mine for capturing and get resources")]
        CaptureAndCollect = 2,
        [DynamicMineQuestAction("For 24 hours kill enemy monster")]
        FightOff = 3
    }
}
