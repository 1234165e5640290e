/*
 * JSON-mapped bonus definition: an id and its resource reward.
 */
using Json;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class BonusType {
        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("r")]
        public Resources Reward;
    }
}
