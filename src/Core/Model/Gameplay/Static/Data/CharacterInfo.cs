/*
 * JSON-mapped playable character definition holding an id, a race, a gender, a resource price and
 * localized name and description.
 */
using Json;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class CharacterInfo {
        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("r")]
        public Race CharacterRace;
        [JsonAttribute("g")]
        public Gender CharacterGender;
        [JsonAttribute("p")]
        public Resources Price;
        [JsonAttribute("n")]
        public LocalizedText Name;
        [JsonAttribute("d")]
        public LocalizedText Description;
    }
}
