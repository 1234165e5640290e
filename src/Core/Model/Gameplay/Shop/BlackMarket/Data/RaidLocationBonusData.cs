/*
 * One raid location bonus with its kind and a count; an item carries a list of these.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class RaidLocationBonusData
    {
        [Json.Json("k")]
        public RaidLocationBonusKindId KindId;

        [Json.Json("c")]
        public int Count;
    }
}
