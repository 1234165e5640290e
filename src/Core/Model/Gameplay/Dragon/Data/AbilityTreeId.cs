/*
 * Two trees, 1 and 2; the default 0 matches neither.
 */
namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public enum AbilityTreeId
    {
        Tree1 = 1,
        Tree2 = 2
    }
}
