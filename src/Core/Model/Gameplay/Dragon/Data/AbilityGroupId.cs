/*
 * Ability groups 0 to 4; None = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public enum AbilityGroupId
    {
        None = 0,
        Simple = 1,
        Vip = 2,
        Dragon = 3,
        Slot = 4
    }
}
