/*
 * Alliance message counters: the date of the last sent message and the daily counts for the leader
 * and for deputies.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceMessageData
    {
        [Json("t")]
        public DateTime MessageSentDate;

        [Json("l")]
        public int LeaderDailyMessagesSent;

        [Json("d")]
        public int DeputiesDailyMessagesSent;
    }
}
