/*
 * Describes one unit travelling to a user or location, serialized as JSON under short keys. Its
 * movement lives in several nullable state fields and its cargo in nullable payload fields.
 * Transition methods clear all states through ResetState before setting one, and SetPayload clears
 * all payloads before setting one. Update copies a server copy into this instance and raises
 * notifications from the difference between the old and new states. CalcHash folds those fields
 * into one number, and the time properties compare the moving state, forward before back, with
 * server time.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Gameplay.Units.States;
using Json;

namespace Assets.Core.Model.Gameplay.Units
{
	public class Unit : IMapObject, IUpdatable<Unit>
	{
		[JsonAttribute("i")]
		public long UnitId;

		[JsonAttribute("o")]
		public long OwnerUserId;

		[JsonAttribute("t")]
		public long TargetUserId;

		[JsonAttribute("u")]
		public MapObjectTypeId TargetTypeId;

		[JsonAttribute("sf")]
		public UnitStateMoving StateMovingForward;

		[JsonAttribute("sb")]
		public UnitStateMoving StateMovingBack;

		[JsonAttribute("ss")]
		public UnitStateInSector StateInTargetSector;

		[JsonAttribute("sp")]
		public UnitStatePendingArrival StatePendingArrival;

		[JsonAttribute("sr")]
		public UnitStatePendingDepartureBack StatePendingDepartureBack;

		[JsonAttribute("sc")]
		public UnitStateCanceling StateCanceling;

		[JsonAttribute("sa")]
		public UnitStateCancelationFailed StateCancelationFailed;

		[JsonAttribute("pd")]
		public TradingPayload TradingPayload;

		[JsonAttribute("po")]
		public TradingOfferPayload TradingOfferPayload;

		[JsonAttribute("pt")]
		public TroopsPayload TroopsPayload;

		[JsonAttribute("b")]
		public List<int> UsedBlackMarketItems;

		[JsonAttribute("c")]
		public List<int> CompensationBlackMarketItems;

		/// <summary>
		/// The external slot of the target user that the unit goes to or stands at, if any.
		/// </summary>
		[JsonAttribute("es")]
		public int? TargetExternalSlotId;

		private MapId _mapId;

		public Unit() { }

		/// <summary>
		/// The MapId is built from UnitId, OwnerUserId and TargetUserId on the first call and then
		/// reused from _mapId.
		/// </summary>
		public MapId GetMapId()
		{
			return _mapId ?? (_mapId = new MapId(new UnitNoteId(UnitId, OwnerUserId, TargetUserId)));
		}

		/// <summary>
		/// A negative TargetUserId encodes a location, and TargetLocationId negates it, so location
		/// 7 is stored as -7. A zero id counts as neither a location nor a user.
		/// </summary>
		public bool TargetIsLocation
		{
			get { return TargetUserId < 0; }
		}

		public bool TargetIsUser
		{
			get { return TargetTypeId == MapObjectTypeId.UserOrLocation && TargetUserId > 0; }
		}

		public long TargetLocationId
		{
			get { return -TargetUserId; }
			set { TargetUserId = -value; }
		}

		/// <summary>
		/// The old states are tested before they are overwritten below, so notifications fire only
		/// on transitions. Losing the forward state means arrival at the target, and losing the
		/// back state means arrival home. A unit that was moving forward, pending, or at the target
		/// and now has no forward state gets its local notification rescheduled from the incoming
		/// copy.
		/// </summary>
		public void Update(UserEditGuard user, Unit other)
		{
			UnitId = other.UnitId;
			OwnerUserId = other.OwnerUserId;
			TargetUserId = other.TargetUserId;
			TargetTypeId = other.TargetTypeId;
			TargetExternalSlotId = other.TargetExternalSlotId;

			if (StateMovingForward != null && other.StateMovingForward == null)
				user.Notifications.UnitArrivedToTarget(this);
			if ((StateMovingForward != null || StatePendingArrival != null || 
					StateInTargetSector != null || StatePendingDepartureBack != null) &&
				other.StateMovingForward == null)
				AppModel.LocalNotifications.ScheduleUnit(other);

			if (StateMovingBack != null && other.StateMovingBack == null)
				user.Notifications.UnitArrivedToOwner(this);

			StateMovingForward = other.StateMovingForward;
			StateMovingBack = other.StateMovingBack;
			StateInTargetSector = other.StateInTargetSector;
			StatePendingArrival = other.StatePendingArrival;
			StatePendingDepartureBack = other.StatePendingDepartureBack;
			StateCanceling = other.StateCanceling;
			StateCancelationFailed = other.StateCancelationFailed;
			TradingPayload = other.TradingPayload;
			TradingOfferPayload = other.TradingOfferPayload;
			TroopsPayload = other.TroopsPayload;

			// Listeners are told after every update, whether or not any field changed.
			user.Units.OnUnitStateChanged.Enqueue(this);
		}

		/// <summary>
		/// Combines the identity fields and every state and payload field with the multiply-by-397
		/// and XOR pattern; a null field contributes 0.
		/// </summary>
		public int CalcHash()
		{
			var hash = UnitId.GetHashCode();
			hash = (hash * 397) ^ OwnerUserId.GetHashCode();
			hash = (hash * 397) ^ TargetUserId.GetHashCode();
			hash = (hash * 397) ^ (int)TargetTypeId;
			hash = (hash * 397) ^ TargetExternalSlotId.GetHashCode();
			hash = (hash * 397) ^ (StateMovingForward != null ? StateMovingForward.GetHashCode() : 0);
			hash = (hash * 397) ^ (StateMovingBack != null ? StateMovingBack.GetHashCode() : 0);
			hash = (hash * 397) ^ (StateInTargetSector != null ? StateInTargetSector.GetHashCode() : 0);
			hash = (hash * 397) ^ (StatePendingArrival != null ? StatePendingArrival.GetHashCode() : 0);
			hash = (hash * 397) ^ (StatePendingDepartureBack != null ? StatePendingDepartureBack.GetHashCode() : 0);
			hash = (hash * 397) ^ (StateCanceling != null ? StateCanceling.GetHashCode() : 0);
			hash = (hash * 397) ^ (StateCancelationFailed != null ? StateCancelationFailed.GetHashCode() : 0);
			hash = (hash * 397) ^ (TradingPayload != null ? TradingPayload.GetHashCode() : 0);
			hash = (hash * 397) ^ (TradingOfferPayload != null ? TradingOfferPayload.GetHashCode() : 0);
			hash = (hash * 397) ^ (TroopsPayload != null ? TroopsPayload.GetHashCode() : 0);
			return hash;
		}

		/// <summary>
		/// Every transition below calls this first, so only its own state remains set afterwards.
		/// </summary>
		private void ResetState()
		{
			StateMovingForward = null;
			StateMovingBack = null;
			StateInTargetSector = null;
			StatePendingArrival = null;
			StatePendingDepartureBack = null;
			StateCanceling = null;
			StateCancelationFailed = null;
		}

		public void WaitArrival()
		{
			ResetState();
			StatePendingArrival = new UnitStatePendingArrival();
		}

		public void StayInSector()
		{
			ResetState();
			StateInTargetSector = new UnitStateInSector();
		}

		/// <summary>
		/// Arrival is departure plus the travel time, which is also kept as OriginalTravelTime for
		/// the progress properties; MoveForward does not set that field.
		/// </summary>
		public void MoveBack(DateTime departureTime, TimeSpan timespan, bool hideInBunker = false)
		{
			ResetState();
			StateMovingBack = new UnitStateMoving
			{
				DepartureTime = departureTime,
				ArrivalTime = departureTime + timespan,
				HideInBunker = hideInBunker,
                OriginalTravelTime = timespan
			};
		}

		public void MoveForward(DateTime departureTime, TimeSpan timespan)
		{
			ResetState();
			StateMovingForward = new UnitStateMoving
			{
				DepartureTime = departureTime,
				ArrivalTime = departureTime + timespan,
			};
		}

		public void ResetPayloads()
		{
			TradingPayload = null;
			TradingOfferPayload = null;
			TroopsPayload = null;
		}

		/// <summary>
		/// Both overloads assign a new TroopsPayload that keeps the old Order and holds the
		/// combined troops, and both need TroopsPayload to be non-null.
		/// </summary>
		public void MergeTroopsPayload(TroopsPayload payload)
		{
			var troopsPayload = TroopsPayload;
			TroopsPayload = new TroopsPayload
			{
				Order = troopsPayload.Order,
				Troops = Troops.Troops.AddTroops(troopsPayload.Troops, payload.Troops),
			};
		}

		public void MergeTroopsPayload(Troops.Troops troops)
		{
			var troopsPayload = TroopsPayload;
			var changedTroops = new Troops.Troops(troopsPayload.Troops);
			changedTroops.AddTroops(troops);
			TroopsPayload = new TroopsPayload
			{
				Order = troopsPayload.Order,
				Troops = changedTroops,
			};
		}

		/// <summary>
		/// ResetPayloads runs first, so the unit carries only the payload just set.
		/// </summary>
		public void SetPayload(TradingPayload payload)
		{
			ResetPayloads();
			TradingPayload = payload;
		}

		public void SetPayload(TroopsPayload payload)
		{
			ResetPayloads();
			TroopsPayload = payload;
		}

		/// <summary>
		/// The new trading payload keeps the caravan count and speed but carries no resources and
		/// no drawing part.
		/// </summary>
		public void FlushTradingPayload()
		{
			var tradingPayload = TradingPayload;
			TradingPayload = new TradingPayload
			{
				NumberOfCaravans = tradingPayload.NumberOfCaravans,
				CaravanSpeed = tradingPayload.CaravanSpeed,
				Resources = null,
				DrawingPart = null,
			};
		}

		/// <summary>
		/// The forward state wins when both moving states are set; TravelTime and DepartureTime use
		/// the same order.
		/// </summary>
		public DateTime? ArrivalTime
		{
			get
			{
				if (StateMovingForward != null)
					return StateMovingForward.ArrivalTime;
				if (StateMovingBack != null)
					return StateMovingBack.ArrivalTime;
				return null;
			}
		}

		public TimeSpan? TravelTime
		{
			get
			{
				if (StateMovingForward != null)
					return StateMovingForward.OriginalTravelTime;
				if (StateMovingBack != null)
					return StateMovingBack.OriginalTravelTime;
				return null;
			}
		}

		private DateTime? DepartureTime
		{
			get
			{
				if (StateMovingForward != null)
					return StateMovingForward.DepartureTime;
				if (StateMovingBack != null)
					return StateMovingBack.DepartureTime;
				return null;
			}
		}

		/// <summary>
		/// Percent of the trip done. Example: 100 s of travel with 25 s left gives 100 * (1 - 0.25)
		/// = 75. Past arrival, or with less than one whole second left because the cast truncates,
		/// it reports 100.
		/// </summary>
		public int? Progress
		{
			get
			{
				if (ArrivalTime == null || TravelTime == null)
					return null;

				var now = AppModel.ServerTime.UtcNow;
				if (now > ArrivalTime.Value)
					return 100;
				var leftTimeSeconds = (ArrivalTime.Value - now).TotalSeconds;
				if ((int)leftTimeSeconds == 0)
					return 100;
				var travelTimeSeconds = TravelTime.Value.TotalSeconds;
				return (int)(100d * (1 - leftTimeSeconds / travelTimeSeconds));
			}
		}

		/// <summary>
		/// Same computation as Progress, on a 0 to 1 scale.
		/// </summary>
		public float? ProgressNormalized
		{
			get
			{
				if (ArrivalTime == null || TravelTime == null)
					return null;

				var now = AppModel.ServerTime.UtcNow;
				if (now > ArrivalTime.Value)
					return 1;
				var leftTimeSeconds = (ArrivalTime.Value - now).TotalSeconds;
				if ((int)leftTimeSeconds == 0)
					return 1;
				var travelTimeSeconds = TravelTime.Value.TotalSeconds;
				return (float)(1 - leftTimeSeconds / travelTimeSeconds);
			}
		}

		/// <summary>
		/// Turns negative once arrival has passed; the value is not clamped.
		/// </summary>
		public TimeSpan? LeftTime
		{
			get
			{
				if (ArrivalTime == null)
					return null;

				var now = AppModel.ServerTime.UtcNow;
				return ArrivalTime.Value - now;
			}
		}

		/// <summary>
		/// Only a moving unit within its first 60 seconds after departure can be cancelled: 30 s
		/// after departure gives true, 60 s gives false. A unit with a trading payload is refused
		/// when the unit settings exist and disable trading cancellation; missing settings count as
		/// enabled.
		/// </summary>
		public bool IsCancelable
		{
			get
			{
				if (DepartureTime == null)
					return false;

				var hasCaravan = TradingPayload != null;
				var unitSettings = AppModel.Settings.Features.Unit;
				var isCancelableTradeUnitEnabled = unitSettings == null || unitSettings.TradingUnitCancellationEnabled;
				if (hasCaravan && !isCancelableTradeUnitEnabled) return false;

				const int minPassedTime = 60; // 1 min
				var duration = TimeSpan.FromSeconds(minPassedTime);

				var startTime = DepartureTime; // units which are waiting at resource sector has null as DepartureTime
				var passedTime = startTime != null ? (TimeSpan?)(AppModel.ServerTime.UtcNow - startTime.Value) : null;
				return passedTime != null && passedTime < duration;
			}
		}

		/// <summary>
		/// True when at least 60 seconds remain until arrival, exactly 60 included; false for a
		/// unit with no arrival time.
		/// </summary>
		public bool EnoughTimeForBoost
		{
			get
			{
				if (ArrivalTime == null)
					return false;

				const int minPassedTime = 60; // 1 min
				var duration = TimeSpan.FromSeconds(minPassedTime);
				var startTime = ArrivalTime;
				var leftTime = startTime != null ? (TimeSpan?) (startTime.Value - AppModel.ServerTime.UtcNow) : null;
				return leftTime == null || leftTime >= duration;
			}
		}
	}
}
