/*
 * Holds a user's serialized session chest state, with Update to take over the values of a newer
 * copy and CalcHash to compare copies.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Json;


namespace Assets.Core.Model.Gameplay.SessionChest
{
    public class UserSessionChestData : IUpdatable<UserSessionChestData>
    {
        [JsonAttribute("c")]
        public int CompletedChestCount;

        [JsonAttribute("t")]
        public DateTime NextChestFinishTime;

        [JsonAttribute("l")]
        public DateTime LastCompletedChestTime;

        [JsonAttribute("d")]
        public int CompletedChestCountToday;

        [JsonAttribute("o")]
        public bool CompletedInitialSequence;

        [JsonAttribute("p")]
        public UserPrize AvailableChestReward;

        /// <summary>
        /// Copies all six fields from other; AvailableChestReward is assigned as it is.
        /// </summary>
        public void Update(UserEditGuard user, UserSessionChestData other)
        {
			CompletedChestCount = other.CompletedChestCount;
			LastCompletedChestTime = other.LastCompletedChestTime;
			CompletedChestCountToday = other.CompletedChestCountToday;
			CompletedInitialSequence = other.CompletedInitialSequence;
            AvailableChestReward = other.AvailableChestReward;
            NextChestFinishTime = other.NextChestFinishTime;
        }

        /// <summary>
        /// Folds in each field as hash * 397 ^ value, where * binds tighter than ^. A count of 2
        /// starts at 2, then becomes 794 XOR the finish-time hash. A null reward adds 0, and int
        /// overflow wraps in the default unchecked context.
        /// </summary>
        public int CalcHash()
        {
            int hash = CompletedChestCount;
			hash = hash * 397 ^ NextChestFinishTime.GetHashCode();
			hash = hash * 397 ^ LastCompletedChestTime.GetHashCode();
            hash = hash * 397 ^ CompletedChestCountToday;
			hash = hash * 397 ^ CompletedInitialSequence.GetHashCode();
            hash = hash * 397 ^ (AvailableChestReward == null ? 0 : AvailableChestReward.GetHashCode());
            return hash;
        }
    }
}
