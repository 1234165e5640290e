/*
 * JSON-mapped resource conversion job: input and output resources, optional duration in hours and
 * the output resource type.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class ResourcesConversionJobType {
        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("c")]
        public Resources InResources;
        [JsonAttribute("o")]
        public Resources OutResources;
        [JsonAttribute("d")]
        public double? DurationHours;
        [JsonAttribute("t")]
        public ResourceTypeId OutResourceTypeId;
    }
}
