/*
 * Drives one black-market boost entry in a boost list. Set fills the bound properties from a State
 * that describes the item, its stock count and what the boost targets. OnUseItem later reads the
 * same stored State to pick and run the matching command. Items are told apart by the data they
 * carry: troop-sending boosts and construction boosts use BoostData, while tower upgrade boosts
 * use BoostTowerUpgradeData. Every command that runs raises the State's OnStart and OnFinish
 * events, so the caller learns when the boost begins and ends. Set must run first, because
 * OnUseItem does nothing while no item is stored.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Boost
{
	public class BoostItemContext : SimpleContext, ISettableContext<BoostItemContext.State>
	{
		/// <summary>
		/// Flat time a boost removes, in seconds. It is 0 for percentage boosts, for construction
		/// boosts and for troop boosts on troops already going back.
		/// </summary>
		public double AccelerationSeconds { get; private set; }

		/// <summary>
		/// The item's raw speed-up coefficient, or the tower boost value when that value is a
		/// coefficient.
		/// </summary>
		public double AccelerationCoefficient { get; private set; }

		/// <summary>
		/// Kept after Set, because OnUseItem, BoostUnitsReturn and the command callbacks all read
		/// it later.
		/// </summary>
		private BoostItemContext.State _currentState;

		public readonly IntProperty AccelerationIconId = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty AccelerationValue = new StringProperty();
		public readonly StringProperty AmountInStock = new StringProperty();
		public readonly BoolProperty BoostSendingTroopsFlag = new BoolProperty();
		/// <summary>
		/// Whole-number percent shown without the sign; it stays 0 for construction boosts and for
		/// tower boosts given in seconds.
		/// </summary>
		public readonly IntProperty AccelerationValueWithoutPercent = new IntProperty();
		/// <summary>
		/// True only for items carrying BoostTowerUpgradeData.
		/// </summary>
		public readonly BoolProperty EmitterBoost = new BoolProperty();

		public void Set(BoostItemContext.State state)
		{
			_currentState = state;
			// Without an item the method returns before touching any property, so the view keeps
			// what the previous Set showed.
			if (_currentState.Item == null)
				return;
			var item = _currentState.Item;
			var boostSendingValues = BlackMarketItemHelper.GetSendingTroopsBoostValues(item);
			var acceleration = 0;
			// The helper returns a value set only for troop-sending boosts; for construction
			// boosts it returns null.
			var isSendingTroopsBoost = boostSendingValues != null;
			bool isEmitterBoost;
			string boostValue;

			if (_currentState.Item.BoostData != null)
			{
				if (isSendingTroopsBoost)
				{
					// The percent saved is 1 minus the coefficient, so 0.75 gives (1 - 0.75) * 100
					// = 25, and the int cast truncates any fraction.
					acceleration = (int)((1 - item.BoostData.SpeedUpCoeficient) * 100);
				}
				boostValue = boostSendingValues == null
					? BlackMarketItemHelper.GetConstructionTimeAcceleration(_currentState.Item)
					: BlackMarketItemHelper.GetSendingTroopsBoostValues(_currentState.Item).BoostExplanation;
				// Seconds apply only to outbound troop boosts; construction boosts and returning
				// troops get 0.
				AccelerationSeconds = isSendingTroopsBoost && !state.IsTroopsGoingBack ? _currentState.Item.BoostData.TimeSeconds : 0;
				AccelerationCoefficient = _currentState.Item.BoostData.SpeedUpCoeficient;
				AccelerationIconId.Set(boostSendingValues == null
					? BoostsHelper.GetAccelerationBoostIconId(item)
					: boostSendingValues.IconId);
				isEmitterBoost = false;
			}
			else if (_currentState.Item.BoostTowerUpgradeData != null)
			{
				// A tower boost value is either a coefficient or a number of seconds, never both.
				// Coefficient 0.2 gives acceleration 20, text "20%" and AccelerationSeconds 0. A
				// seconds value leaves the coefficient at 0 and is formatted as a duration.
				if (item.BoostTowerUpgradeData.IsCoefficient)
				{
					acceleration = (int)(item.BoostTowerUpgradeData.BoostValue * 100);
				}
				AccelerationCoefficient = _currentState.Item.BoostTowerUpgradeData.IsCoefficient ? _currentState.Item.BoostTowerUpgradeData.BoostValue : 0;
				AccelerationSeconds = _currentState.Item.BoostTowerUpgradeData.IsCoefficient ? 0 : _currentState.Item.BoostTowerUpgradeData.BoostValue;
				boostValue = _currentState.Item.BoostTowerUpgradeData.IsCoefficient
					? string.Format("{0}%", acceleration)
					: FormatHelper.GetDateTimeString(TimeSpan.FromSeconds((int)_currentState.Item.BoostTowerUpgradeData.BoostValue), DateFormatModes.Full);
				AccelerationIconId.Set(BoostsHelper.GetTowerBoostIconId(item));
				isEmitterBoost = true;
			}
			else
			{
				// Items with neither kind of data show an empty value and icon 0.
				// AccelerationSeconds and AccelerationCoefficient are not assigned here, so they
				// keep what an earlier Set gave them.
				boostValue = string.Empty;
				AccelerationIconId.Set(0);
				isEmitterBoost = false;
			}
			AmountInStock.SetLocalizedValue("forms-blackMarket-items-inStock", state.Count);
			BoostSendingTroopsFlag.Set(isSendingTroopsBoost);
			// Troop boosts carry their own name; every other item uses the shared construction
			// boost header.
			Name.Set(boostSendingValues == null
				? Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostHeader")
				: boostSendingValues.BoostName);
			AccelerationValueWithoutPercent.Set(acceleration);
			AccelerationValue.Set(boostValue);
			EmitterBoost.Set(isEmitterBoost);
		}

		public void OnUseItem()
		{
			// Nothing happens without a stored item or while the app is inactive.
			if (_currentState.Item == null || !AppModel.IsActive)
				return;
			BuyBoostCmd cmd = null;
			// BoostTypeId decides which State reference goes into the command. IdToUse is passed
			// in every case, and the tower cases cast it to BlackMarketItemId.
			switch (_currentState.BoostTypeId)
			{
				case BoostContext.State.BoostActionType.Technology:
					cmd = new BuyTechnologyBoostCmd(_currentState.SoRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.Building:
					cmd = new BuyBuildingBoostCmd(_currentState.SoRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.InventoryItem:
					cmd = new BuyInventoryBoostCmd(_currentState.SoRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.Skill:
					cmd = new BuySkillBoostCmd(_currentState.SkillRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.TroopsOrder:
					cmd = new BuyTroopsOrderBoostCmd(_currentState.OrderRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.DailyQuest:
					cmd = new BuyDailyBoostCmd(_currentState.QuestStateRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.TroopsQueue:
				    // A queue boost needs a troops group; without one, cmd stays null and nothing
				    // runs.
				    if (_currentState.TroopsGroupId != null)
				        cmd = new BuyTroopsQueueBoostCmd(_currentState.TroopsGroupId.Value, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.DragonAbility:
					cmd = new BuyAbilityBoostCmd(_currentState.AbilityRef, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.ExternalBuilding:
					cmd = new BuyExternalBuildingBoostCmd(_currentState.ExternalBuildingId, false, _currentState.IdToUse);
					break;
				case BoostContext.State.BoostActionType.UnitsMoving:
					// Unit movement boosts may need the player to confirm first, so they take
					// their own path and return.
					BoostUnitsReturn();
					return;
				case BoostContext.State.BoostActionType.EmitterUpgrading:
					// Tower upgrade commands are built and run inline, then return, so they skip
					// the shared call below.
					new BoostTowerUpgradeCmd(_currentState.LocationId, (BlackMarketItemId)_currentState.IdToUse)
						.IfStarting(c => _currentState.OnStart.Enqueue())
						.IfFinished(c => _currentState.OnFinish.Enqueue())
						.Execute();
					return;
				case BoostContext.State.BoostActionType.FortificationUpgrading:
					new BoostTowerUpgradeCmd(_currentState.LocationId, _currentState.FortificationTypeId, (BlackMarketItemId)_currentState.IdToUse)
						.IfStarting(c => _currentState.OnStart.Enqueue())
						.IfFinished(c => _currentState.OnFinish.Enqueue())
						.Execute();
					return;
			}
			// Any BoostTypeId not matched above leaves cmd null, so nothing is executed.
			if(cmd != null)
			cmd.IfStarting(c => _currentState.OnStart.Enqueue())
				.IfFinished(c => _currentState.OnFinish.Enqueue())
				.Execute();
		}

		/// <summary>
		/// Picks between a fixed-time return boost and a speed-coefficient boost for the unit in
		/// UnitRef; only the coefficient path may warn the player first.
		/// </summary>
		private void BoostUnitsReturn()
		{
			if (_currentState.UnitRef.IsNull)
				return;
			
			// A positive TimeSeconds takes priority, and the return command runs with no checks.
			if (_currentState.Item.BoostData.TimeSeconds > 0)
			{
				var cmd = new UnitReturnBoostCmd(_currentState.UnitRef, _currentState.IdToUse);
				cmd.IfStarting(c => _currentState.OnStart.Enqueue())
					.IfFinished(c => _currentState.OnFinish.Enqueue())
					.Execute();
			}
			else if (_currentState.Item.BoostData.SpeedUpCoeficient > 0)
			{
				bool isUnderFullProtection, isUnderIntelligenceProtection, enoughTimeForBoost;
				TroopsOrderId unitOrderId;
				// Values are copied into locals inside the using block, so the user guard is
				// disposed before any dialog or command starts.
				using (var user = AppModel.ReadUser())
				{
					var targetUserId = _currentState.UnitRef.Get(user).TargetUserId;
					isUnderFullProtection = ShieldHelper.IsUnderShield(targetUserId, EffectTypeId.UserFullProtection);
					isUnderIntelligenceProtection = ShieldHelper.IsUnderShield(targetUserId, EffectTypeId.UserProtectionIntelligence);
					unitOrderId = _currentState.UnitRef.Get(user).TroopsPayload.Order;
					enoughTimeForBoost = _currentState.UnitRef.Get(user).EnoughTimeForBoost;
				}
				// Checks run in this order and only the first match is shown: full protection
				// against an aggressive order, then intelligence protection against an
				// intelligence order, then too little time left. If none match, the boost applies
				// at once.
				if (isUnderFullProtection && ShieldHelper.IsAggressiveOrder(unitOrderId))
				{
					ShowMsgBox("controls-alertPopup-targetUnderFullProtection");
				}
				else if (isUnderIntelligenceProtection && unitOrderId == TroopsOrderId.Intelligence)
				{
					ShowMsgBox("controls-alertPopup-targetUnderIntelligenceProtection");
				}
				else if (!enoughTimeForBoost)
				{
					ShowMsgBox("forms-unitMovingProgressControl-boostSendingTroopsTimeWarning");
				}
				else
				{
					ApplyMovementBoost();
				}
			}
		}

		/// <summary>
		/// Warning dialog with Ok and No buttons. Ok still applies the movement boost; any other
		/// result drops it.
		/// </summary>
		private void ShowMsgBox(string msg)
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(msg),
				DialogResult.Ok | DialogResult.No,
				true,
				result =>
				{
					if (result == DialogResult.Ok)
					{
						ApplyMovementBoost();
					}
				},
				null, null, false, ButtonColor.Red);
		}

		/// <summary>
		/// Shared by the path with no warning and the path where the player confirmed a warning.
		/// </summary>
		private void ApplyMovementBoost()
		{
			new ApplyMovementBoostCmd(_currentState.UnitRef, _currentState.IdToUse)
				.IfStarting(cmd => _currentState.OnStart.Enqueue())
				.IfFinished(cmd => _currentState.OnFinish.Enqueue())
				.Execute();
		}

		/// <summary>
		/// Input for Set and OnUseItem. Only the reference fields that match BoostTypeId are read,
		/// for example SkillRef for Skill, or LocationId and FortificationTypeId for
		/// FortificationUpgrading.
		/// </summary>
		public class State
		{
			public BlackMarketItem Item;
			public int Count;
			public BoostContext.State.BoostActionType BoostTypeId;
			public TroopsGroupId? TroopsGroupId;
			public UserRef<QuestState> QuestStateRef;
			public UserRef<SceneObject> SoRef;
			public UserRef<TroopsOrder> OrderRef;
			public UserRef<Skill> SkillRef;
			public UserRef<Ability> AbilityRef;
			public UserRef<Unit> UnitRef;
			public long LocationId;
			public TowerFortificationTypeId FortificationTypeId;
			public int ExternalBuildingId;
			public bool IsTroopsGoingBack;
			public int IdToUse;
			
			/// <summary>
			/// Enqueued when the chosen command starts and when it finishes.
			/// </summary>
			public EventNoExcept OnStart = new EventNoExcept();
			public EventNoExcept OnFinish = new EventNoExcept();
		}
	}
}
