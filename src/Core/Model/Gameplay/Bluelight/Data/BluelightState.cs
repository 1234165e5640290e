/*
 * Serializable per-event bluelight state, with short JSON keys. Update copies every scalar field
 * from another instance and ORs together the results of UpdatableUtils.Update. If any call reports
 * true, the state is enqueued on the user's Bluelight.OnChanged. CalcHash folds the same fields
 * with multiply-by-397-then-xor steps.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Bluelight.Data {
    public class BluelightState : IUpdatable<BluelightState> {
        [JsonAttribute("i")]
        public long EventId;

        [JsonAttribute("gi")]
        public int UserGroupId;

        [JsonAttribute("si")]
        public int StepId;

        /// <summary>
        /// Point thresholds per step; StepId and StepsPoints are carried together by the server
        /// data.
        /// </summary>
        [JsonAttribute("sp")]
        public double[] StepsPoints;

        [JsonAttribute("d")]
        public int LastDepositId;

        [JsonAttribute("pc")]
        public double Points;

        [JsonAttribute("pr")]
        public double PointsRequired;

        [JsonAttribute("st")]
        public DateTime BeginTime;

        [JsonAttribute("et")]
        public DateTime EndTime;

        [JsonAttribute("bs")]
        public BluelightStateId StateId;

        [JsonAttribute("bi")]
        public BlackMarketItemId BonusId;

        /// <summary>
        /// Bonus ids stored as ints; the wrapper casts BlackMarketItemId to int when adding or
        /// removing.
        /// </summary>
        [JsonAttribute("ob")]
        public List<int> ObtainedBonusIds;

        public void Update(UserEditGuard user, BluelightState other) {
            var bluelightEvent = false;

            bluelightEvent |= UpdatableUtils.Update(ref EventId, other.EventId);
            bluelightEvent |= UpdatableUtils.Update(ref UserGroupId, other.UserGroupId);
            bluelightEvent |= UpdatableUtils.Update(ref StepId, other.StepId);
            bluelightEvent |= UpdatableUtils.Update(ref LastDepositId, other.LastDepositId);
            bluelightEvent |= UpdatableUtils.Update(ref Points, other.Points);
            bluelightEvent |= UpdatableUtils.Update(ref PointsRequired, other.PointsRequired);
            bluelightEvent |= UpdatableUtils.Update(ref BeginTime, other.BeginTime);
            bluelightEvent |= UpdatableUtils.Update(ref EndTime, other.EndTime);
            bluelightEvent |= UpdatableUtils.Update(ref StateId, other.StateId);
            bluelightEvent |= UpdatableUtils.Update(ref BonusId, other.BonusId);

            // Only the scalar fields decide whether OnChanged fires; a change to StepsPoints or
            // ObtainedBonusIds alone does not.
            if (bluelightEvent) {
                user.Bluelight.OnChanged.Enqueue(this);
            }

            // Both are assigned by reference, so this state then shares the same array and list
            // instances with other.
            StepsPoints = other.StepsPoints;
            ObtainedBonusIds = other.ObtainedBonusIds;
        }

        public int CalcHash() {
            var hash = EventId.GetHashCode();
            // Each step multiplies, then xors, and wraps on overflow in an unchecked context. For
            // example, a running hash of 1 with UserGroupId 2 gives 397 ^ 2 = 399.
            hash = hash*397 ^ UserGroupId;
            hash = hash*397 ^ StepId;
            hash = hash*397 ^ LastDepositId;
            hash = hash*397 ^ Points.GetHashCode();
            hash = hash*397 ^ PointsRequired.GetHashCode();
            hash = hash*397 ^ BeginTime.GetHashCode();
            hash = hash*397 ^ EndTime.GetHashCode();
            hash = hash*397 ^ StateId.GetHashCode();
            hash = hash*397 ^ BonusId.GetHashCode();
            // Arrays and List<T> do not override GetHashCode, so these two terms reflect instance
            // identity, not contents.
            hash = hash*397 ^ (StepsPoints != null ? StepsPoints.GetHashCode() : 0);
            hash = hash*397 ^ (ObtainedBonusIds != null ? ObtainedBonusIds.GetHashCode() : 0);
            return hash;
        }
    }
}
