/*
 * JSON-mapped avatar entry pairing an index with character ids.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class AvatarInfo {
        [JsonAttribute("i")]
        public int Index;
        [JsonAttribute("c")]
        public int[] CharacterIds;
    }
}
