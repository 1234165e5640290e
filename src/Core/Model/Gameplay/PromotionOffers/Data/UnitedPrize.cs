/*
 * Pairs a primary and a secondary user prize, serialized under the short JSON keys p and s.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    using Assets.Core.Model.Gameplay.Common;
    using Json;
    using System.Runtime.CompilerServices;

    public class UnitedPrize
    {
        [JsonAttribute("p")]
        public UserPrize PrimaryPrize;

        [JsonAttribute("s")]
        public UserPrize SecondaryPrize;
    }
}
