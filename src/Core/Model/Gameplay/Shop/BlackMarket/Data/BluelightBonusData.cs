/*
 * Bonus offer: the prize it grants and its price in crystals.
 */
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class BluelightBonusData
    {
        [Json.Json("p")]
        public UserPrize Prize;

        [Json.Json("c")]
        public int PriceCrystals;
    }
}
