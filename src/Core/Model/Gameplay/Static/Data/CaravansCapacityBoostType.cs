/*
 * JSON-mapped caravan capacity boost: type, resource price, period and boost amount.
 */
using Json;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class CaravansCapacityBoostType {
        [JsonAttribute("i")]
        public CaravansCapacityBoostTypeId TypeId;

        [JsonAttribute("r")]
        public Resources Price;

        [JsonAttribute("p")]
        public double Period;

        [JsonAttribute("b")]
        public int BoostValue;
    }
}
