/*
 * Chat model of an alliance: rooms keyed by int, each with a name, the ranks allowed in it stored
 * as ints, and banned members keyed by long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceChatData
    {
        [Json("r")]
        public Dictionary<int, AllianceChatRoomData> Rooms;
    }

    public class AllianceChatRoomData
    {
        [Json("n")]
        public string Name;
        [Json("k")]
        public List<int> AllowedRanks;
        [Json("b")]
        public Dictionary<long, AllianceChatBannedMember> BannedMembers;

        public AllianceChatRoomData(string name, IEnumerable<AllianceMemberRankId> ranks)
        {
            Name = name;
            // Cast<int> unboxes each enum rank to its number. A null ranks argument gives an empty
            // list rather than null. BannedMembers stays null in this constructor.
            AllowedRanks = ranks != null ? new List<int>(ranks.Cast<int>()) : new List<int> ();

        }
    }

    public class AllianceChatBannedMember
    {
        [Json("i")]
        public long UserId;
        [Json("k")]
        public DateTime BannedUntil;

        /// <summary>
        /// Only the user id is set here; BannedUntil keeps the default DateTime.
        /// </summary>
        public AllianceChatBannedMember(long userId)
        {
            UserId = userId;
        }
    }
}
