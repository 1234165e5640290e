/*
 * Records one request by the player to join an alliance, read from JSON: the alliance id and the
 * date.
 */
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class UserAllianceRequest
    {
        [Json.JsonAttribute ("i")]
        public long AllianceId;

        [Json.JsonAttribute ("d")]
        public DateTime Date;
    }
}
