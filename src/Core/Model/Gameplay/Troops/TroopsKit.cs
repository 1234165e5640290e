/*
 * Plain JSON-mapped record for a troops kit: id, level, resource price, contained troops and an
 * attacking flag, with no behavior of its own.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsKit
    {
        [JsonAttribute("i")]
        public int Id;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("p")]
        public Resources Price;

        [JsonAttribute("t")]
        public Troops Troops;

        [JsonAttribute("a")]
        public bool Attacking;
    }
}
