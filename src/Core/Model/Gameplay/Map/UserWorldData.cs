/*
 * Holds a user's world state: units, caravan and trading counters, robbery limits and resource
 * flows, each serialized under a one-letter JSON key. Update copies a newer copy into this object
 * and merges the unit list so that added and removed units raise events. It then schedules or
 * cancels the robbery-available local notification. CalcHash folds every field into one number for
 * comparing states. GetNextEvent picks which timed event, a unit arrival or robbery availability,
 * is due first by a given time.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Map
{
    public class UserWorldData : Normalization.INormalizable, IUpdatable<UserWorldData>
    {
        [Json.Json("i")] public System.Int64                         LastUnitId;
        [Json.Json("u")] public System.Collections.Generic.List<Units.Unit> Units;
        [Json.Json("r")] public System.Int32                         RobberyCounter;
        [Json.Json("z")] public System.Boolean                       WasUserCheatGrabFixed;
        [Json.Json("c")] public System.DateTime                      LastTimeVipActivatorUsed;
        [Json.Json("d")] public System.DateTime?                     NextAvailableRobberyDate;
        [Json.Json("x")] public System.Int32                         DrawingCaravansSentToday;
        [Json.Json("y")] public System.Int32                         ResourceCaravansSentToday;
        [Json.Json("f")] public System.Collections.Generic.List<Users.Data.UserResourceFlow> ResourcesFlow;
        [Json.Json("g")] public Common.Resources           IncomingResourcesToday;
        [Json.Json("o")] public System.Int32               IncomingDrawingsToday;
        [Json.Json("t")] public System.DateTime?           LastIncomingCaravansDate;
        [Json.Json("a")] public System.Int32               TradingOffersToday;
        [Json.Json("n")] public System.Double              TradingCapacityToday;
        [Json.Json("e")] public System.DateTime?           TradingOfferDate;
        [Json.Json("b")] public System.Boolean?            CanNotBeAttacked;
        [Json.Json("j")] public System.DateTime?           LastSectorRobberyDate;
        [Json.Json("q")] public System.Double              ResourcesRobbed;
        [Json.Json("v")] public System.DateTime?           LastResourcesRobbedDate;

        /// <summary>
        /// Scalar fields are copied, and ResourcesFlow takes other's list by reference. Units is
        /// merged rather than replaced, so that per-unit events fire.
        /// </summary>
        public void Update(UserEditGuard user, UserWorldData other)
        {
            LastUnitId                    = other.LastUnitId;
            RobberyCounter                = other.RobberyCounter;
            WasUserCheatGrabFixed         = other.WasUserCheatGrabFixed;
            LastTimeVipActivatorUsed      = other.LastTimeVipActivatorUsed;
            NextAvailableRobberyDate      = other.NextAvailableRobberyDate;
            DrawingCaravansSentToday      = other.DrawingCaravansSentToday;
            ResourceCaravansSentToday     = other.ResourceCaravansSentToday;
            IncomingResourcesToday        = other.IncomingResourcesToday;
            IncomingDrawingsToday         = other.IncomingDrawingsToday;
            LastIncomingCaravansDate      = other.LastIncomingCaravansDate;
            TradingOffersToday            = other.TradingOffersToday;
            TradingCapacityToday          = other.TradingCapacityToday;
            TradingOfferDate              = other.TradingOfferDate;
            CanNotBeAttacked              = other.CanNotBeAttacked;
            LastSectorRobberyDate         = other.LastSectorRobberyDate;
            ResourcesRobbed               = other.ResourcesRobbed;
            LastResourcesRobbedDate       = other.LastResourcesRobbedDate;

            ResourcesFlow = other.ResourcesFlow;

            // Units match only when both UnitId and TargetUserId are equal, so one unit id with
            // two targets counts as two entries. The first callback enqueues OnUnitAdded and also
            // posts a notification when OwnerUserId differs from the context's Id. The second
            // callback enqueues OnUnitRemoved.
            UpdatableUtils.UpdateAll(user, ref Units, other.Units, 
                                     (t, o) => t.UnitId == o.UnitId && t.TargetUserId == o.TargetUserId,
                                     (cx, u) =>
                                     {
                                         cx.Units.OnUnitAdded.Enqueue(u);

                                         if (u.OwnerUserId != cx.Id)
                                         {
                                             cx.Notifications.UnitAdded(u);
                                         }
                                     }, 
                                     (cx, u) => cx.Units.OnUnitRemoved.Enqueue(u));

            // Runs after the copy, so it uses the new NextAvailableRobberyDate. A null date
            // cancels the scheduled reminder.
            if (NextAvailableRobberyDate != null)
            {
                AppModel.LocalNotifications.ScheduleRobberyAvailable(NextAvailableRobberyDate.Value);
            }
            else
            {
                AppModel.LocalNotifications.CancelRobberyAvailable();
            }
        }

        /// <summary>
        /// Combines fields as (hash * 397) ^ value, since * binds tighter than ^. Field order
        /// therefore changes the result, and products that exceed Int32 wrap around in an unchecked
        /// context. Null nullable fields hash to 0 through Nullable.GetHashCode, and null reference
        /// fields are mapped to 0 explicitly.
        /// </summary>
        public System.Int32 CalcHash()
        {
            var hash = LastUnitId.GetHashCode();

            hash = hash * 397 ^ RobberyCounter;
            hash = hash * 397 ^ NextAvailableRobberyDate.GetHashCode();
            hash = hash * 397 ^ DrawingCaravansSentToday;
            hash = hash * 397 ^ ResourceCaravansSentToday;
            hash = hash * 397 ^ (IncomingResourcesToday == null ? 0 : IncomingResourcesToday.GetHashCode());
            hash = hash * 397 ^ IncomingDrawingsToday;
            hash = hash * 397 ^ LastIncomingCaravansDate.GetHashCode();
            hash = hash * 397 ^ TradingOffersToday;
            hash = hash * 397 ^ TradingCapacityToday.GetHashCode();
            hash = hash * 397 ^ TradingOfferDate.GetHashCode();
            hash = hash * 397 ^ CanNotBeAttacked.GetHashCode();
            hash = hash * 397 ^ LastSectorRobberyDate.GetHashCode();
            hash = hash * 397 ^ WasUserCheatGrabFixed.GetHashCode();
            hash = hash * 397 ^ LastTimeVipActivatorUsed.GetHashCode();
            hash = hash * 397 ^ ResourcesRobbed.GetHashCode();
            hash = hash * 397 ^ (LastResourcesRobbedDate == null ? 0 : LastResourcesRobbedDate.GetHashCode());
            hash = hash * 397 ^ (Units == null ? 0 : Units.CalcHash(o => o.CalcHash()));
            hash = hash * 397 ^ (ResourcesFlow == null ? 0 : ResourcesFlow.CalcHash());
            return hash;
        }   

        /// <summary>
        /// Returns the earliest event due at or before time, or null. Robbery wins only when it is
        /// strictly earlier than the earliest arrival; on a tie the unit arrival is returned.
        /// </summary>
        public INEvent GetNextEvent(UserEditGuard user, System.DateTime time)
        {
            
            // unitTime starts as the cutoff, and GetNextArrivedUnit lowers it to the chosen
            // arrival time.
            var unitTime   = time;
            var unit       = GetNextArrivedUnit(ref unitTime);

            var robberyTime = GetNextRobberyAvailableTime(time);
            
            if (robberyTime != null && (unit == null || robberyTime.Value < unitTime))
            {
                return new NEventRobberyAvailable(robberyTime.Value);
            }

            if (unit != null)
            {
                return new NEventUnitArrived(unit, unitTime);
            }

            return null;
        }

        /// <summary>
        /// Finds the unit with the earliest arrival not later than time and writes that arrival
        /// back into time. Each accepted unit lowers the bound, so later units must arrive no later
        /// than it. With cutoff 60 and arrivals 50, 40 and 45, it picks 40. On equal times the
        /// later unit in the list wins.
        /// </summary>
        private Gameplay.Units.Unit GetNextArrivedUnit(ref System.DateTime time)
        {
            Gameplay.Units.Unit unit = null;

            foreach (var u in Units)
            {
                var arrivalTime = GetArrivalTime(u);

                if (arrivalTime == null || (arrivalTime != null && arrivalTime.Value > time))
                    continue;

                unit = u;
                time = arrivalTime.Value;
            }

            return unit;
        }

        /// <summary>
        /// A forward move that is being cancelled is ignored, and the back move, if any, gives the
        /// arrival. Units in neither state return null and are skipped by the caller.
        /// </summary>
        private static System.DateTime? GetArrivalTime(Units.Unit u)
        {
            if (u.StateMovingForward != null && u.StateMovingForward.Canceling == false)
            {
                return u.StateMovingForward.ArrivalTime;
            }

            if (u.StateMovingBack != null)
            {
                return u.StateMovingBack.ArrivalTime;
            }

            return null;
        }

        /// <summary>
        /// Yields the robbery date only once it is due, at or before time. A date still in the
        /// future returns null.
        /// </summary>
        private System.DateTime? GetNextRobberyAvailableTime(System.DateTime time)
        {
            return NextAvailableRobberyDate.HasValue && NextAvailableRobberyDate <= time
                ? NextAvailableRobberyDate
                : null;
        }
    }
}
