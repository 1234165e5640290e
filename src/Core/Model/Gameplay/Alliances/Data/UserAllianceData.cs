/*
 * Holds the player's own alliance state as read from JSON: membership and rank, join, trial and
 * leaving dates, pending requests and invitations, contribution counters, missions, chat rooms and
 * help data. Update overwrites every field from another instance. It then refreshes the chat room
 * ids and queues change events on the user's alliance and tactics wrappers. CalcHash folds most of
 * the fields into a single integer, so two snapshots can be compared without checking each field.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class UserAllianceData : IUpdatable<UserAllianceData>
    {
        [JsonAttribute ("i")]
        public long? AllianceId;

        [JsonAttribute ("r")]
        public AllianceMemberRankId? RankId;

        [JsonAttribute ("c")]
        public bool CanUseAntigen;

        [JsonAttribute ("w")]
        public bool CanMakeDiplomaticDecisions;

        [JsonAttribute ("a")]
        public List<UserAllianceRequest> Requests;

        [JsonAttribute ("n")]
        public List<UserAllianceInvitation> Invitations;

        [JsonAttribute ("mc")]
        public int MobilizersCount;

        [JsonAttribute ("d")]
        public bool MobilizersWasGiven;

        [JsonAttribute ("j")]
        public DateTime? JoinDate;

        [JsonAttribute ("tf")]
        public DateTime? TrialFinishExpectedDate;

        [JsonAttribute ("tfr")]
        public DateTime? TrialFinishedRealDate;

        [JsonAttribute ("g")]
        public bool? AchievementsWereGranted;

        [JsonAttribute ("e")]
        public List<BoughtAllianceExtension> BoughtExtensions;

        [JsonAttribute ("t")]
        public bool IsTrial;

        [JsonAttribute ("u")]
        public int TowerUpdatesToday;

        [JsonAttribute ("v")]
        public DateTime? LeavingDate;
        
        [JsonAttribute ("o")]
        public long? LastAllianceId;

        [JsonAttribute ("at")]
        public double TroopsTrainedPowerPoints;

        [JsonAttribute ("al")]
        public int RaidLocationsCompleted;

        [JsonAttribute ("ar")]
        public double ResourcesRobbed;

        [JsonAttribute ("ad")]
        public int DailyQuestsCompleted;

        [JsonAttribute ("ak")]
        public long OpponentLossesPowerPoints = 0;

        [JsonAttribute ("ms")]
        public List<AllianceMissionForUser> AllianceMissions;

        [JsonAttribute ("cs")]
        public Dictionary<int, AllianceChatRoomData> AllianceChatRooms;

        [JsonAttribute ("ce")]
        public DateTime? LastHistoryProcessedDate;

        [JsonAttribute ("ca")]
        public DateTime? LastAllianceHistoryProcessedDate;

        [JsonAttribute ("ah")]
        public UserAllianceHelpData AllianceHelpData;

        /// <summary>
        /// Replaces every field with the value from other and merges nothing, so a null in other
        /// clears the field here. Lists and dictionaries are assigned by reference, so afterwards
        /// both objects share the same collection instances.
        /// </summary>
        public void Update(UserEditGuard user, UserAllianceData other)
        {
            AllianceId = other.AllianceId;
            RankId = other.RankId;
            CanUseAntigen = other.CanUseAntigen;
            CanMakeDiplomaticDecisions = other.CanMakeDiplomaticDecisions;
            Requests = other.Requests;
            Invitations = other.Invitations;
            MobilizersCount = other.MobilizersCount;
            MobilizersWasGiven = other.MobilizersWasGiven;
            JoinDate = other.JoinDate;
            TrialFinishExpectedDate = other.TrialFinishExpectedDate;
            TrialFinishedRealDate = other.TrialFinishedRealDate;
            AchievementsWereGranted = other.AchievementsWereGranted;
            BoughtExtensions = other.BoughtExtensions;
            IsTrial = other.IsTrial;
            TowerUpdatesToday = other.TowerUpdatesToday;
            LeavingDate = other.LeavingDate;
            LastAllianceId = other.LastAllianceId;
            TroopsTrainedPowerPoints = other.TroopsTrainedPowerPoints;
            RaidLocationsCompleted = other.RaidLocationsCompleted;
            ResourcesRobbed = other.ResourcesRobbed;
            DailyQuestsCompleted = other.DailyQuestsCompleted;
            OpponentLossesPowerPoints = other.OpponentLossesPowerPoints;
            AllianceMissions = other.AllianceMissions;
            AllianceChatRooms = other.AllianceChatRooms;
            LastHistoryProcessedDate = other.LastHistoryProcessedDate;
            LastAllianceHistoryProcessedDate = other.LastAllianceHistoryProcessedDate;
            AllianceHelpData = other.AllianceHelpData;
            
            // These calls come after every field is assigned, including AllianceChatRooms. The
            // chat refresh and the queued handlers therefore see only the new state, never a mix
            // of old and new values.
            AppModel.Chat.UpdateAllianceRoomIds();
            user.Alliance.OnChanged.Enqueue();
            user.Alliance.Tactics.OnChanged.Enqueue();
        }

        /// <summary>
        /// Each step computes (result * 397) ^ value, because * binds tighter than ^. For example,
        /// with result 1 and a next value of 2, 397 ^ 2 gives 399. TrialFinishExpectedDate,
        /// TrialFinishedRealDate and LastAllianceHistoryProcessedDate are not folded in, so a
        /// change to only those fields leaves the hash unchanged.
        /// </summary>
        public int CalcHash()
        {
            var result = AllianceId.GetHashCode();
            result = result * 397 ^ RankId.GetHashCode();
            result = result * 397 ^ CanUseAntigen.GetHashCode();
            result = result * 397 ^ CanMakeDiplomaticDecisions.GetHashCode();
            // Int fields are XORed in directly, while bools, dates, nullables and doubles go
            // through GetHashCode.
            result = result * 397 ^ MobilizersCount;
            result = result * 397 ^ MobilizersWasGiven.GetHashCode();
            result = result * 397 ^ JoinDate.GetHashCode();
            result = result * 397 ^ AchievementsWereGranted.GetHashCode();
            result = result * 397 ^ TowerUpdatesToday;
            result = result * 397 ^ LeavingDate.GetHashCode();
            result = result * 397 ^ IsTrial.GetHashCode();
            // A null list contributes 0. A non-null list goes through CalcHash, while the
            // collections from AllianceMissions onward use their own GetHashCode instead.
            result = result * 397 ^ (Requests == null ? 0 : Requests.CalcHash());
            result = result * 397 ^ (Invitations == null ? 0 : Invitations.CalcHash());
            result = result * 397 ^ (BoughtExtensions == null ? 0 : BoughtExtensions.CalcHash());
            result = result * 397 ^ (LastAllianceId == null ? 0 : LastAllianceId.GetHashCode());
            result = result * 397 ^ TroopsTrainedPowerPoints.GetHashCode();
            result = result * 397 ^ RaidLocationsCompleted;
            result = result * 397 ^ ResourcesRobbed.GetHashCode();
            result = result * 397 ^ DailyQuestsCompleted;
            result = result * 397 ^ OpponentLossesPowerPoints.GetHashCode();
            result = result * 397 ^ (AllianceMissions == null ? 0 : AllianceMissions.GetHashCode());
            result = result * 397 ^ (AllianceChatRooms == null ? 0 : AllianceChatRooms.GetHashCode());
            result = result * 397 ^ (LastHistoryProcessedDate == null ? 0 : LastHistoryProcessedDate.GetHashCode());
            result = result * 397 ^ (AllianceHelpData == null ? 0 : AllianceHelpData.GetHashCode());
            
            return result;
        }
    }
}
