/*
 * None is 0; Low, Mid and High follow as 1, 2 and 3.
 */
namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum TournamentComplexity
    {
        None = 0,
        Low,
        Mid,
        High
    }
}
