/*
 * Membership state of an alliance: members, limits, join rules, language, members level, received
 * requests, sent invitations, removed members with dates, and the last member update time. Update
 * replaces every field with other's value, sharing other's lists and dictionary, and then queues
 * three change events.
 */
using Assets.Core.Model.Common.Settings;
using Json;
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    #region Data

    public class AllianceMembershipData : IUpdatable<AllianceMembershipData>
    {
        [Json("m")]
        public List<AllianceMember> Members;

        [Json("l")]
        public int MembersLimit;

        [Json("n")]
        public bool NewMembersEnabled;

        /// <summary>
        /// Nullable, unlike MembersLimit, so an absent level can be told apart from zero.
        /// </summary>
        [Json("r")]
        public int? RequiredMemberLevel;

        [Json("mc")]
        public int MobilizersCount;

        [Json("mm")]
        public int MembersAddedByMobilizersCnt;

        [Json("a")]
        public Language Language;

        [Json("j")]
        public int AllianceMembersLevel;

        [Json("c")]
        public List<AllianceRequest> RequestsReceived;

        [Json("i")]
        public List<AllianceInvitation> InvitationsSent;

        /// <summary>
        /// Maps a long key to a DateTime; like the lists, Update takes it from other by reference.
        /// </summary>
        [Json("d")]
        public Dictionary<long, DateTime> RemovedMembers;

        [Json("u")]
        public DateTime? LastTimeMembersUpdated;



        public void Update(UserEditGuard user, AllianceMembershipData other)
        {
            Members = other.Members;
            MembersLimit = other.MembersLimit;
            NewMembersEnabled = other.NewMembersEnabled;
            RequiredMemberLevel = other.RequiredMemberLevel;
            MobilizersCount = other.MobilizersCount;
            MembersAddedByMobilizersCnt = other.MembersAddedByMobilizersCnt;
            Language = other.Language;
            AllianceMembersLevel = other.AllianceMembersLevel;
            RequestsReceived = other.RequestsReceived;
            InvitationsSent = other.InvitationsSent;
            RemovedMembers = other.RemovedMembers;
            LastTimeMembersUpdated = other.LastTimeMembersUpdated;

            // The members, requests and invitations events are queued on every call, after all
            // fields are set, whether or not anything changed.
            user.Alliance.Membership.MembersChanged.Enqueue();
            user.Alliance.Membership.RequestsChanged.Enqueue();
            user.Alliance.Membership.IvitationsChanged.Enqueue();
        }

        public int CalcHash()
        {
            return 0;
        }
    }
    #endregion
}
