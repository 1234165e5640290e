/*
 * Two tabs: Personal = 0, which is the default, and Alliances = 1.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum RatingTabs
    {
        Personal = 0,
        Alliances = 1
    }
}
