/*
 * Serialized interface settings of a promotion offer, in which each id is nullable, so null can
 * stand for a setting that is not given.
 */
using Json;

namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    public class PromotionOfferInterfaceSettings
    {
        [JsonAttribute("l")]
        public int? LayoutId;

        [JsonAttribute("t")]
        public int? TitleId;

        [JsonAttribute("c")]
        public int? CtaId;

        [JsonAttribute("i")]
        public int? ImageId;
    }
}
