/*
 * Holds allowed target types as one int under JSON key t.
 */
using System.Diagnostics.CodeAnalysis;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public class MissleInfo
    {
        [JsonAttribute("t")]
        public int AllowedTargetTypes;
    }
}
