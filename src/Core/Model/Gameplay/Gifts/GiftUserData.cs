using System;
using Json;

namespace Assets.Core.Model.Gameplay.Gifts
{
    /// <summary>
    /// The player's gift code state: after too many wrong codes, codes are refused until
    /// BlockedTo.
    /// </summary>
    public class GiftUserData
    {
        [Json("b")]
        public DateTime? BlockedTo;
    }
}
