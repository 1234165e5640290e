/*
 * Exposes a read-only LevelInfos array tagged "lc"; because T is covariant, a derived element type
 * can stand for a base one.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public interface ILeveledTypeInfo<out T>
        where T : class
    {
        [JsonAttribute("lc")]
        T[] LevelInfos { get; }
    }
}
