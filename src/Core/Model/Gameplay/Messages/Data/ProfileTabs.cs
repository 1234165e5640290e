/*
 * Two tabs: User = 0, which is the default, and Hero = 1.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum ProfileTabs
    {
        User = 0,
        Hero = 1
    }
}
