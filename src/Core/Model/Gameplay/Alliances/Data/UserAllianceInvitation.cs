/*
 * Holds one alliance invitation to the player, read from JSON: the alliance id, the inviting
 * user's id and the date.
 */
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class UserAllianceInvitation
    {
        [Json.JsonAttribute ("i")]
        public long AllianceId;
        
        [Json.JsonAttribute ("u")]
        public long InviterUserId;
        
        [Json.JsonAttribute ("d")]
        public DateTime Date;
    }
}
