/*
 * Completion states. Completed is 9, as in QuestStateId, but InProgress is 0 here rather than 5.
 */
namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    public enum QuestCompletionStateId
    {
        InProgress = 0,
        Completed = 9
    }
}
