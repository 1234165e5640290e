/*
 * Achievement kinds with implicit values, from Battle 0 to Invitation 6.
 */
namespace Assets.Core.Model.Gameplay.Achievements 
{
    public enum AchievementKindId
    {
        Battle,
        Military,
        Peaceful,
        Building,
        Gathering,
        Resource,
        Invitation,
    }
}
