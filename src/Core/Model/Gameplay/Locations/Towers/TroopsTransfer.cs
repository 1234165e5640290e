/*
 * One entry in the troops transfer history: the sending user, the date, the order id and the
 * troops sent, under short JSON keys.
 */
using System;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public class TroopsTransfer
    {
        [JsonAttribute("i")]
        public long UserId;

        [JsonAttribute("d")]
        public DateTime TransferDate;

        [JsonAttribute("o")]
        public TroopsOrderId OrderId;

        [JsonAttribute("t")]
        public Troops.Troops Troops;
    }
}
