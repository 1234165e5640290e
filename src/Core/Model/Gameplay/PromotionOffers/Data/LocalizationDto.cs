/*
 * Serialized localization entry pairing an id with its text, merged by id into
 * PromotionContentManager.
 */
using Json;

namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    public class LocalizationDto
    {
        [JsonAttribute("i")]
        public int Id;

        [JsonAttribute("t")]
        public string Text;
    }
}
