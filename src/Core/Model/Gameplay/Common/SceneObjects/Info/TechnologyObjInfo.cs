/*
 * A technology object has no per-object fields, so this class is empty.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class TechnologyObjInfo { }
}
