/*
 * Serialized outcome of a robbery: a status and the resources involved.
 */
using Json;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class RobberyResult
    {
        [JsonAttribute("s")]
        public RobberyStatus Status;
        [JsonAttribute("r")]
        public Resources Resources;
    }
}
