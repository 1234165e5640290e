/*
 * Serialized image entry: an id paired with a name that PromotionContentManager stores as the
 * bundle name for that id.
 */
using Json;

namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    public class ImageDto
    {
        [JsonAttribute("i")]
        public int Id;

        [JsonAttribute("u")]
        public string Name;
    }
}
