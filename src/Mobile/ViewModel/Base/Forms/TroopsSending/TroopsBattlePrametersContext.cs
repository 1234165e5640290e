/*
 * Holds the bindable summary figures for a troop selection: attack, defense, intelligence, speed,
 * travel time, consumption against its limit, bunker power against its limit, troop count,
 * resource capacity and, for dynamic mine attacks, the time to fill. Set stores the order, map
 * object, target and flags. RefreshParameters then recomputes every figure from a Params snapshot
 * supplied by the caller, reading those stored values. Most numbers come from the troops helpers;
 * this class combines them with limits, mine coefficients and localized fallback texts.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	public class TroopsBattlePrametersContext : SimpleContext
	{
		public readonly DoubleProperty TotalAttack = new DoubleProperty();
		public readonly DoubleProperty TotalDefense = new DoubleProperty();
		public readonly DoubleProperty TotalIntelligence = new DoubleProperty();
		public readonly StringProperty Speed = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty TotalConsumption = new StringProperty();
		public readonly StringProperty TotalPower = new StringProperty();
		public readonly StringProperty ResourceCapacity = new StringProperty();
		public readonly StringProperty ResourceCapacityTitle = new StringProperty();
		public readonly IntProperty Capacity = new IntProperty();
		public readonly IntProperty ClampedCapacity = new IntProperty();

		public readonly LongProperty TroopsCount = new LongProperty();
		public readonly StringProperty FillingTime = new StringProperty();

		public readonly BoolProperty ConsumptionVisibility = new BoolProperty();
		public readonly BoolProperty ShowQuantity = new BoolProperty();
		public readonly BoolProperty OverLimit = new BoolProperty();
		public readonly BoolProperty OverPowerLimit = new BoolProperty();
		public readonly BoolProperty IsPowerLimitReached = new BoolProperty();

		private TroopsOrderId _troopsOrderId;
		private MapObjectTypeId _mapObjectTypeId;
		private Int64 _targetId;
		private Boolean _ignoreConsumptionLimit;
		private Boolean _hasKindSeparation;

		/// <summary>
		/// RefreshParameters reads the values stored here, so call this first for them to apply.
		/// ShowQuantity is the inverse of the helper's capacity flag.
		/// </summary>
		public void Set(TroopsOrderId troopsOrderId,
			MapObjectTypeId mapObjectTypeId,
			Int64 targetId,
			Boolean ignoreConsumptionLimit,
			Boolean hasKindSeparation)
		{
			ResourceCapacityTitle.Set(TroopsSendingHelper.GetCapabilityText(troopsOrderId, mapObjectTypeId, targetId));
			ConsumptionVisibility.Set(!ignoreConsumptionLimit);
			_hasKindSeparation = hasKindSeparation;
			_troopsOrderId = troopsOrderId;
			_mapObjectTypeId = mapObjectTypeId;
			_targetId = targetId;
			_ignoreConsumptionLimit = ignoreConsumptionLimit;

			ShowQuantity.Set(!TroopsSendingHelper.GetShowCapacityFlag(troopsOrderId, mapObjectTypeId, targetId));
		}

		public void RefreshParameters(UserReadGuard user, Params data)
		{
			// A missing payload is allowed: the troops are passed on as null, the bunker check is
			// false, and a null helper result falls back to an empty TroopsInfo.
			var hasTroopsPayload = data.GeneralTroopsPayload != null;
			var troopsPayload = !hasTroopsPayload ? null : data.GeneralTroopsPayload.Troops;
		    // Counts as bunker when the order is Bunker or the filter is ThisUserInBunker; the
		    // negation of this is passed to GetTroopsInfo.
		    var isForBunker = hasTroopsPayload &&
		                      (data.GeneralTroopsPayload.Order == TroopsOrderId.Bunker || data.FilterCategory == TroopsFilterCategories.ThisUserInBunker);
		    var parameters = TroopsParametersHelper.GetTroopsInfo(user, troopsPayload, !isForBunker) ??
		                     new TroopsParametersHelper.TroopsInfo();

			TotalAttack.Set(parameters.Attack);
			TotalDefense.Set(parameters.Defence);
			TotalIntelligence.Set(parameters.Intelligence);

			Speed.Set(TroopsParametersHelper.GetSpeedString(user, troopsPayload, data.IsDinamicMineAttack));
			var time = TroopsParametersHelper.GetTroopsTime(user, data.GeneralTroopsPayload, _mapObjectTypeId, _targetId, data.LoadLocations, data.IsDinamicMineAttack);
			// The travel time is still computed, but when the consumption limit is ignored the
			// localized immediate text is shown instead.
			Time.Set(!_ignoreConsumptionLimit ? time : Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade"));

			ResourceCapacity.Set(TroopsSendingHelper.GetCapabilityValue(user, _troopsOrderId, _mapObjectTypeId, _targetId, troopsPayload));

			// Consumption is rounded up for both display and comparison: 12.2 against a limit of
			// 12 shows "13/12" and sets OverLimit.
			var consumption = Math.Ceiling(data.SelectedTroopsConsumption);
			TotalConsumption.Set($"{consumption}/{data.ConsumptionLimit}");
			OverLimit.Set(consumption > data.ConsumptionLimit);

		    var isNeedToShowPower = _troopsOrderId == TroopsOrderId.Bunker;
		    // A power limit that is present and equal to zero counts as reached.
		    var isPowerLimitReachedForBunker = data.PowerLimit.HasValue && data.PowerLimit.Value == 0;

            TotalPower.Set(GetPowerString(data.PowerLimit, data.SelectedTroopsPower, isNeedToShowPower));
		    // Since && binds tighter than ||, this is over when the power exceeds a known limit or
		    // the limit is zero. Unlike consumption, power is not rounded: limit 100 with power
		    // 100.4 gives true, and limit 0 gives true even with power 0.
		    OverPowerLimit.Set(data.PowerLimit.HasValue && data.SelectedTroopsPower > data.PowerLimit.Value || isPowerLimitReachedForBunker);
            // Reached is reported only for bunker orders, while OverPowerLimit applies to any
            // order.
            IsPowerLimitReached.Set(isNeedToShowPower && isPowerLimitReachedForBunker);

			TroopsCount.Set(TroopsParametersHelper.GetTotalTroopsAmount(troopsPayload));

			// Without kind separation, capacity counts all troops; with it, only attacking troops
			// count.
			var totalResCapacity = TroopsParametersHelper.GetTotalResCapacity(user, troopsPayload,
				!_hasKindSeparation ? TroopsKindId.All : TroopsKindId.Attacking);

			// When dynamic-mine coefficients exist, capacity is scaled by the one for the resource
			// type: 1000 with a coefficient of 0.5 gives 500.
			var coeffs = AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs();
			if (coeffs != null)
				totalResCapacity *= coeffs.FromType(data.ResourceType);

			// Both values are truncated to Int32. ClampedCapacity is also capped at the resource
			// count, so capacity 500 with 300 resources left gives 300.
			Capacity.Set((Int32)totalResCapacity);
			ClampedCapacity.Set((Int32)(totalResCapacity > data.ResourceCount ? data.ResourceCount : totalResCapacity));

			if (data.IsDinamicMineAttack)
			{
				// The filler is the smaller of the remaining resources and the integer capacity.
				var filler = Math.Min(data.ResourceCount, Capacity);
				// A zero mining speed is treated as 1 so the division below cannot divide by zero.
				var speed = data.MiningSpeed != 0 ? data.MiningSpeed : 1;
				// Hours are the configured mining delay plus filler divided by speed, or 0 when
				// capacity is zero or less. With a delay of 2, filler 300 and speed 100, this
				// gives 5 hours.
				var hours = Capacity <= 0 ? 0 : AppModel.Settings.Features.DynamicMines.GetMiningDelayHours() + filler / speed;

				// Adding the hours to DateTime's zero value and taking its ticks turns them into a
				// TimeSpan of that length for formatting.
				FillingTime.Set(FormatHelper.GetDateTimeString(new TimeSpan(new DateTime().AddHours(hours).Ticks),
					DateFormatModes.Short, false, true));
			}
		}

		/// <summary>
		/// Returns empty when there is no limit or the order does not show power. A nonzero limit
		/// gives rounded-up power over the limit (87.3 of 100 becomes "88/100"), and a zero limit
		/// gives the localized reached message.
		/// </summary>
		private static String GetPowerString(Int64? powerLimit, Double selectedTroopsPower, Boolean isPowerLimitRequired)
		{
			if (!powerLimit.HasValue || !isPowerLimitRequired)
				return String.Empty;

			if (powerLimit.Value != 0)
				return $"{Math.Ceiling(selectedTroopsPower)}/{powerLimit.Value}";

			return Localizer.Instance.Localize("forms-troopsSending-bunkerPowerLimitIsReached");
		}

		/// <summary>
		/// A snapshot of the caller's selection and limits for RefreshParameters. A null PowerLimit
		/// means no power limit applies, and LoadLocations is handed to the travel-time
		/// calculation.
		/// </summary>
		public struct Params
		{
			public TroopsPayload GeneralTroopsPayload;

			public Action LoadLocations;
			public Double SelectedTroopsConsumption;
			public Double ConsumptionLimit;
			public Double SelectedTroopsPower;
			public Int64? PowerLimit;
			public Boolean IsDinamicMineAttack;
			public Double ResourceCount;
			public Double MiningSpeed;
			public ResourceTypeId ResourceType;
			public TroopsFilterCategories FilterCategory;
		}
	}
}
