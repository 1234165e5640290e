/*
 * Tracks the timing of one construction or troop job for a view. Level and start and finish times
 * come in through chainable Set overloads, together with an optional unit reference and troops
 * group. When a unit reference is set, remaining time, progress and the in-progress flag come from
 * that unit instead of the stored times. The troops group only feeds GetTotalQeueueTime. Stored
 * times are measured against the user's normalised time, so each query takes a UserReadGuard.
 */
using System;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
	public class ConstructionViewModelInfo
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public int Level;
		public DateTime? ConstructionStartTime;
		public DateTime? ConstructionFinishTime;
		public bool InstantFinish;

		private TroopsGroupId? _troopsGroupId;
		private UserRef<Unit> _unitsRef;

		public ConstructionViewModelInfo Set(DateTime? start, DateTime? finish)
		{
			ConstructionStartTime = start;
			ConstructionFinishTime = finish;
			return this;
		}

		/// <summary>
		/// Copies level, times and InstantFinish but not the unit reference or the troops group; a
		/// null argument leaves everything unchanged.
		/// </summary>
		public ConstructionViewModelInfo Set(ConstructionViewModelInfo other)
		{
			if (other != null)
			{
				Level = other.Level;
				ConstructionStartTime = other.ConstructionStartTime;
				ConstructionFinishTime = other.ConstructionFinishTime;
				InstantFinish = other.InstantFinish;
			}
			return this;
		}

		public ConstructionViewModelInfo Set(ConstructionObjInfo other)
		{
			if (other != null)
			{
				Level = other.Level;
				ConstructionStartTime = other.ConstructionStartTime;
				ConstructionFinishTime = other.ConstructionFinishTime;
				InstantFinish = other.InstantFinish;
			}
			return this;
		}

		/// <summary>
		/// Only stores the group id for GetTotalQeueueTime; user is not read.
		/// </summary>
		public ConstructionViewModelInfo Set(UserReadGuard user, TroopsGroupId troopsGroupId)
		{
			_troopsGroupId = troopsGroupId;
			return this;
		}

		public ConstructionViewModelInfo Set(UserRef<Unit> unitsRef)
		{
			_unitsRef = unitsRef;
			return this;
		}

		public TimeSpan? GetLeftTime(UserReadGuard user)
		{
			if (!_unitsRef.IsNull)
			{
				return _unitsRef.Get(user).LeftTime;
			}
			if (ConstructionFinishTime == null)
			{
				return null;
			}
			// Negative once the finish time has passed.
			return ConstructionFinishTime.Value - user.Normalization.Time;
		}

		public bool GetIsInProgress(UserReadGuard user)
		{
			if (!_unitsRef.IsNull)
			{
				return _unitsRef.Get(user).Progress != null;
			}
			// Counts as in progress only when both times are set.
			return ConstructionFinishTime != null && ConstructionStartTime != null;
		}

		/// <summary>
		/// Percent done, computed from the stored times. For example, start at 0 s, finish at 100 s
		/// and now at 25 s gives 75 s left of 100 s, so 100 * (1 - 0.75) = 25.
		/// </summary>
		public float? GetProgress(UserReadGuard user)
		{
			if (!_unitsRef.IsNull)
			{
				var progress = _unitsRef.Get(user).Progress;
				return progress == null ? (float?)null : progress.Value;
			}

			if (ConstructionFinishTime == null || ConstructionStartTime == null)
			{
				return null;
			}

			var normalizedTime = user.Normalization.Time;
			// A time past the finish is logged and reported as 100, unless InstantFinish is set.
			if (!InstantFinish && normalizedTime > ConstructionFinishTime.Value)
			{
				Log.Error("Construction finish time < NormalizationTime");
				return 100;
			}

			// passedTime holds the seconds still left before the finish.
			var passedTime = (ConstructionFinishTime.Value - normalizedTime).TotalSeconds;
			var totalWaitTime = (ConstructionFinishTime.Value - ConstructionStartTime.Value).TotalSeconds;

			return (float)(100 * (1 - passedTime / totalWaitTime));
		}

		public TimeSpan GetTotalQeueueTime(UserReadGuard user)
		{
		    // No troops group gives zero.
		    if (_troopsGroupId == null)
		        return TimeSpan.Zero;
		    return GetTotalQeueueTime(user, user.Troops.Factory.GetOrders(_troopsGroupId.Value));
		}

	    public static TimeSpan GetTotalQeueueTime(UserReadGuard user, TroopsOrder[] orders, bool includeWaiting = false)
	    {
	        // Sums each order's time left and skips orders whose time left is null; an empty array
	        // gives zero. includeWaiting is passed through to the factory.
	        return orders.Select(o => user.Troops.Factory.GetOrderTotalTimeLeft(o, includeWaiting))
	            .Where(timeLeft => timeLeft != null)
	            .Aggregate(new TimeSpan(), (current, timeLeft) => current + (timeLeft == null ? TimeSpan.Zero : timeLeft.Value));
	    }
	}
}
