/*
 * Serialized record of one favorite user, with its favorite type and a free-text comment, stored
 * under short JSON keys.
 */
using Json;
using JetBrains.Annotations;

namespace Assets.Core.Model.Gameplay.Misc
{
    public class FavoriteUser
    {
        [Json("u")]
        [UsedImplicitly]
        public long UserId;

        [UsedImplicitly]
        [Json("t")]
        public FavoriteUserTypeId TypeId;

        [Json("c")]
        [UsedImplicitly]
        public string Comment;
    }
}
