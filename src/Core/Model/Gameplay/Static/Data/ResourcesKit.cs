/*
 * JSON-mapped resource kit offers, each covering a user level range with a price and contents, and
 * per-level daily purchase limits.
 */
using Json;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Static.Data {
    /// <summary>
    /// UpperUserLevel is the level bound to which MaxKitsBoughtPerDay applies.
    /// </summary>
    public class ResourcesKitLimit {
        [JsonAttribute("l")]
        public int UpperUserLevel;
        [JsonAttribute("d")]
        public int MaxKitsBoughtPerDay;
    }
    public class ResourcesKit {
        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("l")]
        public int FromLevel;
        [JsonAttribute("t")]
        public int ToLevel;
        [JsonAttribute("p")]
        public Resources Price;
        [JsonAttribute("r")]
        public Resources Resources;
    }
}
