/*
 * Upgrade pack payload: the pack type and how many items the pack holds.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketPackData
    {
        [Json.Json("t")]
        public BlackMarketPackType Type;

        [Json.Json("c")]
        public int ItemCount;
    }
}
