/*
 * Completes a step of a troops training order during normalization. It decides how many units are
 * done, lowers the pending count, moves construction times, and either claims the order or
 * schedules the next unit. PostProcess drives the flow. ProcessBoost turns a pending boost
 * duration into a count of finished units plus leftover time, RefreshLocalNotification reschedules
 * the device notification, and MarkFast uses up the build-faster allowances. The order is shared
 * state edited in place, and both exits of PostProcess enqueue it on OnTroopsOrderChanged.
 */
using System;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventTroopsPack2Finished : NEvent
    {
        private readonly TroopsOrder _order;

        public NEventTroopsPack2Finished(TroopsOrder order, DateTime time) : base(time)
        {
            _order = order;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            var sot = StaticData.GetObjectType(_order.TypeId);

            // InstantFinish works as a one-shot flag: it is cleared here and suppresses the
            // training-completed notification for this step.
            bool displayNotification = true;
            if (_order.ConstructionInfo.InstantFinish)
            {
                _order.ConstructionInfo.InstantFinish = false;
                displayNotification = false;
            }

            // The boost marker is cleared at once, so a later event treats the order as not
            // boosted unless a new boost sets it again.
            var isBoosted = _order.BoostNormalizationTime.HasValue;
            long builtCount;
            if (isBoosted)
            {
                _order.BoostNormalizationTime = null;
                builtCount = ProcessBoost(user, fromTime);
                RefreshLocalNotification(user, sot);
                // In this case ProcessBoost only shifted the times; PendingCount is left alone,
                // but listeners still get the changed order.
                if (builtCount == 0) //Boost time not enought to build 1 item
                {
                    user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
                    return;
                }
            }
            else
            {
                // Without a boost, FinishAll completes every pending unit; otherwise exactly one
                // unit finishes.
                builtCount = _order.FinishAll ? _order.PendingCount : 1L;
            }

            _order.PendingCount -= builtCount;

            MarkFast(user, builtCount);

            // When nothing is left, the construction times are cleared. Boosted or FinishAll
            // orders are claimed right away, and the next order of the same troop group is
            // started. A plain order stays unclaimed and only raises the completion notification.
            if (_order.PendingCount == 0)
            {
                _order.ConstructionInfo.ConstructionStartTime = null;
                _order.ConstructionInfo.ConstructionFinishTime = null;

                if (isBoosted || _order.FinishAll)
                {
                    long newConstructingOrderId;
                    user.Troops.Factory.ClaimOrder(_order.Id, out newConstructingOrderId);

                    user.Troops.Factory.StartNextOrder(sot.TroopsInfo.GroupId);
                }
                else if(displayNotification)
                {
                    user.Notifications.TrainingCompleted(_order, Time);
                }
            }
            else
            {
                // Units remain, so the next unit's construction period is set starting from this
                // event's time.
                user.ConstructionData.SetConstructionPeriod(_order, Time);
            }

            if (_order.PendingCount == 0)
            {
                // Once the order is empty, its notification is cancelled under the order id cast
                // to int, the same key RefreshLocalNotification uses.
                AppModel.LocalNotifications.CancelTroops((int)_order.Id);
            }


            user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
        }

        /// <summary>
        /// Returns how many units the boost finishes. The current unit needs timeLeft (finish minus
        /// fromTime), and each further unit needs one full item duration (boostTimeLeft). Example:
        /// item 10 min, current unit 4 min left, boost 27 min, 5 pending. The current unit takes 4,
        /// leaving 23. Two more units leave 3, so 3 units are built. The finish time becomes
        /// fromTime + 7 min, and the start becomes 3 min before fromTime.
        /// </summary>
        private long ProcessBoost(UserEditGuard user, DateTime fromTime)
        {
            var buildItemTimeLeft = user.ConstructionData.GetConstructionTicks(_order);

            var boostTimeLeft = TimeSpan.FromTicks(buildItemTimeLeft);
            // Assumes BoostTime holds a value whenever the order is boosted; .Value throws
            // InvalidOperationException otherwise. It is cleared here and refilled only in the
            // terminal case.
            var boostTimeLeftInitial = _order.BoostTime.Value;
            _order.BoostTime = null;

            var timeLeft = _order.ConstructionInfo.ConstructionFinishTime.Value - fromTime;

            // A boost exactly equal to timeLeft does not take this branch: it finishes the current
            // unit.
            if (boostTimeLeftInitial < timeLeft)   //boost time not enought to build next item
            {
                _order.ConstructionInfo.ConstructionFinishTime -= boostTimeLeftInitial;
                _order.ConstructionInfo.ConstructionStartTime -= boostTimeLeftInitial;
                return 0;
            }

            var builtCount = 1L;
            boostTimeLeftInitial -= timeLeft;
            // Another unit is counted only while the remaining boost strictly exceeds a whole item
            // and units remain, so an exact leftover of one item duration is carried into the next
            // unit's progress.
            while (boostTimeLeftInitial > boostTimeLeft && _order.PendingCount > builtCount)
            {
                builtCount++;
                boostTimeLeftInitial -= boostTimeLeft;
            }

            if (_order.PendingCount == builtCount)   //terminal case - further building not possible
            {
                // All units are done, so the unused boost is kept on the order.
                _order.BoostTime = boostTimeLeftInitial;
            }
            else
            {
                _order.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(fromTime + (boostTimeLeft - boostTimeLeftInitial));
                _order.ConstructionInfo.ConstructionStartTime = Normalizer.NormalizeTime(_order.ConstructionInfo.ConstructionFinishTime.Value - boostTimeLeft);
            }

            return builtCount;
        }

        /// <summary>
        /// timeLeft is an absolute time: normalization time plus the remaining total time of the
        /// group's first order, or zero when unknown. The old notification is always cancelled, and
        /// a new one is scheduled only when that time lies in the future.
        /// </summary>
        private void RefreshLocalNotification(UserEditGuard user, SceneObjectType sot)
        {
            var timeLeft = user.Normalization.Time +
                           user.Troops.Factory.GetFirstOrderTotalTimeLeft(sot.TroopsInfo.GroupId).GetValueOrDefault();

            AppModel.LocalNotifications.CancelTroops((int)_order.Id);

            if (timeLeft > user.Normalization.Time)
            {
                AppModel.LocalNotifications.ScheduleTroops((int)_order.Id, timeLeft);
            }
        }

        /// <summary>
        /// Counts finished units against the build-faster allowances; a zero or negative count
        /// changes nothing.
        /// </summary>
        private void MarkFast(UserEditGuard user, long builtCount)
        {
            if (builtCount <= 0)
            {
                return;
            }

            if (_order.TypeId == SceneObjectTypeId.Trooper || _order.TypeId == SceneObjectTypeId.TrooperTowerDefense)
            {
                var firstMaxCount = AppModel.Settings.Features.Shop.FirstFastTroopsCount;
                var h2 = user.ConstructionData.BuildTrooperFasterCount;

                // Trooper units raise a counter capped at FirstFastTroopsCount. Example: cap 5,
                // counter 3, 4 built. Only 2 are marked, the counter reaches 5, and the faster
                // flag turns off.
                if (h2 < firstMaxCount)
                {
                    var toMark = (int)builtCount;

                    if (toMark > firstMaxCount - h2)
                    {
                        toMark = firstMaxCount - h2;
                    }

                    user.ConstructionData.BuildTrooperFasterCount += toMark;

                    if (user.ConstructionData.BuildTrooperFasterCount >= firstMaxCount)
                    {
                        user.ConstructionData.BuildTrooperFaster = false;
                    }
                }
            }

            // Dog and spy orders switch their faster flag off after any finished unit, with no
            // counter.
            if (_order.TypeId == SceneObjectTypeId.Dog || _order.TypeId == SceneObjectTypeId.DogTowerDefense)
            {
                user.ConstructionData.BuildDogFaster = false;
            }

            if (_order.TypeId == SceneObjectTypeId.Spy || _order.TypeId == SceneObjectTypeId.SpyTowerDefense)
            {
                user.ConstructionData.BuildReconFaster = false;
            }
        }
    }
}
