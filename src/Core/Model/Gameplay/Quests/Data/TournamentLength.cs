/*
 * Two tournament lengths: Short is 0, the default, and Long is 10.
 */
namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum TournamentLength
    {
        Short = 0,
        Long = 10
    }
}
