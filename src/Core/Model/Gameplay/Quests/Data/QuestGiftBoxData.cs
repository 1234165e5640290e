/*
 * Serializable display settings for a quest gift box: a picture URL, its width and height, and
 * whether it animates.
 */
using Assets.Core.Model.Common.Localization;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class QuestGiftBoxData
    {
        [JsonAttribute("p")]
        public string PictureUrl;
        [JsonAttribute("w")]
        public double Width;
        [JsonAttribute("h")]
        public double Height;
        [JsonAttribute("a")]
        public bool Animation;
    }
}
