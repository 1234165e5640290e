/*
 * Boost offer with its type id, its price and an integer boost value.
 */
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class ExtraFavoriteUsersBoostType
    {
        [Json.Json("i")]
        public ExtraFavoriteUsersBoostTypeId TypeId;

        [Json.Json("r")]
        public Resources Price;

        [Json.Json("b")]
        public int BoostValue;
    }
}
