/*
 * Alliance mission model. AllianceMissionData keeps the current mission id, the normalization time
 * and the mission list. Its Update builds a map by id from other's list and merges it into
 * MissionsById through UpdatableUtils.UpdateAll, which raises a mission-started notification
 * through its callback. Each AllianceMission copies its fields and queues a mission-changed event
 * only when its state update reports true. AllianceMissionForUser holds one user's view of a
 * mission: alliance, mission, state and last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    #region Data

    public class AllianceMission : IUpdatable<AllianceMission>
    {
        [Json("i")]
        public long Id;
        [Json("a")]
        public AllianceMissionState MissionState;
        [Json("s")]
        public AllianceMissionStatsType StatsType;
        [Json("f")]
        public DateTime DateFrom;
        [Json("t")]
        public DateTime DateTo;
        [Json("v")]
        public double Value;
        [Json("c")]
        public Dictionary<int, DateTime> StepsCompleteTimes;
        [Json("u")]
        public Dictionary<long, double> ValueByUser;
        [Json("l")]
        public int LastCompletedStep;
        [Json("n")]
        public List<long> MembersNotNormalized;

        #region Update

        public void Update(UserEditGuard user, AllianceMission other)
        {
            Id = other.Id;
            StatsType = other.StatsType;
            DateFrom = other.DateFrom;
            DateTo = other.DateTo;
            Value = other.Value;
            ValueByUser = other.ValueByUser;
            LastCompletedStep = other.LastCompletedStep;
            MembersNotNormalized = other.MembersNotNormalized;
            StepsCompleteTimes = other.StepsCompleteTimes;
            // Only MissionState goes through UpdatableUtils.Update, and its bool result decides
            // whether OnMissionChanged is queued with this mission. The other fields are
            // overwritten without any event.
            if (UpdatableUtils.Update(ref MissionState, other.MissionState))
                user.Alliance.Missions.OnMissionChanged.Enqueue(this);
        }

        public int CalcHash()
        {
            return 0;
        }
        #endregion
    }

    public class AllianceMissionData : IUpdatable<AllianceMissionData>
    {
        /// <summary>
        /// Starts at 1 on a newly built instance until Update copies the value from other.
        /// </summary>
        [Json("c")]
        public long CurrentMisssionId = 1;
        [Json("m")]
        public List<AllianceMission> Missions;
        [Json("t")]
        public DateTime? MissionNormalizationTime;
        /// <summary>
        /// Carries JsonSkip instead of a key and is filled by Update from the map built out of
        /// other.Missions.
        /// </summary>
        [JsonSkip]
        public Dictionary<long, AllianceMission> MissionsById;

        #region Update
        public void Update(UserEditGuard user, AllianceMissionData other)
        {
            CurrentMisssionId = other.CurrentMisssionId;
            MissionNormalizationTime = other.MissionNormalizationTime;

            // ToDictionary needs a non-null Missions list and unique ids. A repeated Id throws
            // ArgumentException before any mission is merged.
            var missionById = other.Missions.ToDictionary(m => m.Id);
            // The single lambda receives the guard, key and mission and only raises
            // AllianceMissionStarted; the two remaining callback slots are passed null.
            UpdatableUtils.UpdateAll(user, ref MissionsById, missionById,
                (u, k, t) => u.Notifications.AllianceMissionStarted(), null, null);
        }

        public int CalcHash()
        {
            return 0;
        }
        #endregion
    }
    #endregion

    #region Work

    public class AllianceMissionForUser
    {
        [Json("a")]
        public long AllianceId;
        [Json("m")]
        public long MissionId;
        [Json("s")]
        public AllianceMissionState State;
        [Json("l")]
        public int LastCompletedStep;
    }
    #endregion
}
