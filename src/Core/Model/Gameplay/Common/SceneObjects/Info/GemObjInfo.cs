/*
 * Holds a gem's slot id, which starts at -1 until a value is set.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class GemObjInfo
    {
        [Json.Json("s")]
        public int SlotId = -1;
    }
}
