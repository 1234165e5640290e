/*
 * Bonus kinds numbered implicitly 0, 1 and 2 in declaration order, so reordering them changes
 * stored values.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public enum RaidLocationBonusKindId
    {
        Attacking,
        Defensive,
        Refresh,
    }
}
