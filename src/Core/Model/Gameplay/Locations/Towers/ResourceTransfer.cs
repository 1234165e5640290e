/*
 * One entry in a transfer history: which user sent resources, when, and how much, stored under
 * short JSON keys.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public class ResourceTransfer
    {
        [JsonAttribute("u")]
        public long UserId;

        [JsonAttribute("d")]
        public DateTime Date;

        [JsonAttribute("r")]
        public Resources Resources;
    }
}
