/*
 * Boost kinds for extra favorite users; the only value is 1, so 0 names no member.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public enum ExtraFavoriteUsersBoostTypeId
    {
        BoostValue1 = 1,
    }
}
