/*
 * Bonuses that do not come from items, stored as int with explicit values 4 and 5.
 */
namespace Assets.Core.Model.Gameplay.Common
{
    public enum NonItemBonus : int
    {
        Protection = 4,
        TroopsAutoHideToBunker = 5,
    }
}
