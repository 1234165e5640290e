/*
 * Contract for an object that has a scene object type and a construction info record that can be
 * read and replaced.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public interface INConstructible
    {
        SceneObjectType Type { get; }
        ConstructionObjInfo ConstructionInfo { get; set; }
    }
}
