/*
 * Diplomatic statuses 0 to 2; None = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum DiplomaticStatusTypeId
    {
        None = 0,
        Enemy = 1,
        Ally = 2,
    }
}
