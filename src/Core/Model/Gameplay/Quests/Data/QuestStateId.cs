/*
 * Quest states with gaps between values: New is 0, InProgress is 5 and Completed is 9.
 */
namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum QuestStateId
    {
        New = 0,    
        InProgress = 5,
        Completed = 9,
    }
}
