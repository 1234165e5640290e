/*
 * JSON-mapped record of troops lost at a date, with an expiration date, plus a clone method.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Troops 
{
    public class TroopsLosses
    {
        [JsonAttribute("d")]
        public DateTime LossesDate;

        [JsonAttribute("e")]
        public DateTime ExpirationDate;

        [JsonAttribute("l")]
        public Troops Losses;

        public TroopsLosses Clone()
        {
            var troopsLosses = new TroopsLosses();

            troopsLosses.LossesDate = LossesDate;
            troopsLosses.ExpirationDate = ExpirationDate;
            // The clone gets its own Troops instance built from Losses instead of sharing the
            // reference.
            troopsLosses.Losses = new Troops(Losses);

            return troopsLosses;
        }
    }
}
