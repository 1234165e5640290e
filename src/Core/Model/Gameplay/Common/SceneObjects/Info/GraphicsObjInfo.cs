/*
 * Holds an object's placement on the scene: position, mirroring, visibility, slot and a completed
 * flag, each mapped to a short JSON key.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class GraphicsObjInfo
    {
        [Json.Json("x")] public int X;
        [Json.Json("y")] public int Y;
        [Json.Json("m")] public bool IsMirrored;
        [Json.Json("h")] public bool IsHidden;
        [Json.Json("s")] public int SlotId;
        [Json.Json("b")] public bool ShowCompleted;
    }
}
