using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Troops
{
    /// <summary>
    /// What the static data says of a troop type.
    /// </summary>
    public static class TroopsTypeIdInfoExtensions
    {
        /// <summary>
        /// The group of the type's static troops info.
        /// </summary>
        public static TroopsGroupId GetGroupId(this TroopsTypeId typeId)
        {
            return StaticData.GetObjectType((int) typeId).TroopsInfo.GroupId;
        }
    }
}
