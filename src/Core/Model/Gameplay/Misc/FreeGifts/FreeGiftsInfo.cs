/*
 * Serialized daily free-gift state: pending gifts, the social ids already sent to today, how many
 * gifts were accepted today, and a base production rate as Resources.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

using Json;

namespace Assets.Core.Model.Gameplay.Misc.FreeGifts
{
    public class FreeGiftsInfo
    {
        [Json("g")]
        [UsedImplicitly]
        public List<FreeGift> Gifts;

        [Json("s")]
        [UsedImplicitly]
        public List<string> SentToSocialIdsToday;

        [Json("t")]
        [UsedImplicitly]
        public int AcceptedToday;

        [Json("b")]
        [UsedImplicitly]
        public Assets.Core.Model.Gameplay.Common.Resources BaseProductionRate;
    }
}
