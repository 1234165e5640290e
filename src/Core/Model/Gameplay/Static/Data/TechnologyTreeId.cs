/*
 * Technology tree ids 1 to 4, with None at 0 for no tree.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public enum TechnologyTreeId
    {
        None = 0,
        Battle = 1,
        Economy = 2,
        Castle = 3,
        Hero = 4,
    }
}
