/*
 * Serialized user id paired with an optional edit time, which is null when none is set.
 */
using System;
using JetBrains.Annotations;

using Json;
namespace Assets.Core.Model.Gameplay.Misc
{
    public class KnownUser
    {
        [Json("u")]
        [UsedImplicitly]
        public long UserId;

        [Json("t")]
        [UsedImplicitly]
        public DateTime? EditTime;
    }
}
