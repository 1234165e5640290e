/*
 * Serialized record of one free gift: the sender's social id, the resources it grants, its social
 * request id and a bonus flag. Its creation time is held both as a string and as a DateTime.
 */
using Assets.Core.Model.Gameplay.Common;
using JetBrains.Annotations;

using Json;

namespace Assets.Core.Model.Gameplay.Misc.FreeGifts
{
    public class FreeGift
    {
        [Json("f")]
        [UsedImplicitly]
        public string FromSocialId;

        [Json("r")]
        [UsedImplicitly]
        public Resources Resources;

        [Json("i")]
        [UsedImplicitly]
        public string SocialRequestId;

        [Json("t")]
        [UsedImplicitly]
        public string DateCreated;

        [Json("b")]
        [UsedImplicitly]
        public bool Bonus;

        [Json("dt")]
        [UsedImplicitly]
        public System.DateTime DateCreatedRaw;
    }
}
