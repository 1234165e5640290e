/*
 * Creating is 0, the default, and Active is 1.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    public enum GlobalEventStateId
    {         
        Creating,
        Active
    }
}
