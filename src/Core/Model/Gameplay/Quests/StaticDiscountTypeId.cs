/*
 * Static discount kinds numbered 1 to 4; no member is 0.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    public enum StaticDiscountTypeId
    {
        BlackMarket=1, 
        Resurrection=2,
        Boosters=3,
        Gems=4
    }
}
