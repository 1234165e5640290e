/*
 * Holds a user's effect list and the wrappers through which gameplay code reads and edits it.
 * EffectData is the serialized list plus an id counter, stored on the user's game data.
 * EffectWrapperReadonly queries it and adds synthetic effects built from construction mining and
 * consumption boosts, cached until marked dirty. An effect counts as active while its
 * ActiveState.Until lies after the user's normalization time. EffectWrapper adds the edits:
 * merging server results, moving ended states of the current user's effects to finished, pruning,
 * and dropping protection effects when troops are sent.
 */
using System;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Core.Model.Gameplay.Effects
{
    public class EffectData : IUpdatable<EffectData>
    {
        [Json.JsonAttribute("s")] public List<EffectItem> EffectItems;

        /// <summary>
        /// It's needed to pre-generate ids without ids exhaust collisions on applying successful command to user.
        /// </summary>
        [Json.JsonAttribute("n")]
        public long NextObjectId;

        public EffectData() {}

        public void Update(UserEditGuard user, EffectData other)
        {
            // Items are matched by Identical, not by reference; both change callbacks only enqueue
            // OnEffectsChanged.
            UpdatableUtils.UpdateAll(user, ref EffectItems, other.EffectItems, Identical,
                (u, i) => u.Effect.OnEffectsChanged.Enqueue(),
                (u, i) => u.Effect.OnEffectsChanged.Enqueue());
            NextObjectId = other.NextObjectId;
        }

        /// <summary>
        /// Identity key of an entry: items with equal type, owner and target are the same entry
        /// whatever their states.
        /// </summary>
        private static bool Identical(EffectItem current, EffectItem other)
        {
            return current.TypeId == other.TypeId 
                && current.OwnerUserId == other.OwnerUserId
                && current.TargetUserId == other.TargetUserId;
        }
        
        public int CalcHash()
        {
            // Unchecked, so the multiplication wraps on overflow; the long-to-int cast keeps only
            // the low 32 bits of NextObjectId.
            unchecked
            {
                var hashCode = (int)NextObjectId;
                hashCode = (397 * hashCode) ^ (EffectItems == null ? 0 : EffectItems.GetHashCode());
                return hashCode;
            }
        }
    }
    
    public abstract class EffectWrapperReadonly
    {
        public static readonly EffectTypeId[] TroopsTrainingBoostEffects = new EffectTypeId[] { 
            EffectTypeId.DragonInfantryTrainingBoost, 
            EffectTypeId.DragonArmoredTrainingBoost,
            EffectTypeId.DragonArtilleryTrainingBoost,
            EffectTypeId.DragonAirTrainingBoost   
        };
		
        protected UserGameData GameData;

        /// <summary>
        /// Synthetic items built from construction boosts; UpdateAdditionalEffects clears and
        /// refills them whenever AdditionalEffectsIsDirty is set, which it is from construction, so
        /// the first read builds them.
        /// </summary>
        protected readonly List<EffectItem> AdditionalEffects = new List<EffectItem>();
        protected bool AdditionalEffectsIsDirty = true;

        /// <summary>
        /// Enqueued by the shown commands, by the normalization event and by
        /// MarkAsDirtyAdditionalEffects after effects change.
        /// </summary>
        public UserEvent OnEffectsChanged = new UserEvent("EffectWrapper.OnChanged");

        public EffectWrapperReadonly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        /// <summary>
        /// Reads and writes straight through to the game data; null means the user has no effect
        /// data yet, as HasData reports.
        /// </summary>
        protected EffectData EffectData
        {
            get { return GameData.EffectData; }
            set { GameData.EffectData = value; }
        }

        public bool HasData => EffectData != null;

        public List<EffectItem> EffectItems
        {
            // With no data a new empty list is returned on each call, so adding to it stores
            // nothing; InitIfNeeded must create the data first.
            get { return HasData ? EffectData.EffectItems : new List<EffectItem>(); }
        }

        public bool IsActiveEffectForCurrentUser(EffectTypeId typeId)
        {
            return IsActiveEffect(typeId, AppModel.UserId);
        }

        /// <summary>
        /// Scans only stored items, not the synthetic additional effects. Active means a non-null
        /// ActiveState whose Until is strictly after normalization time: with Until at t=100 the
        /// effect is active at t=99 and not at t=100.
        /// </summary>
        public bool IsActiveEffect(EffectTypeId typeId, long targetUserId)
        {
            if (!HasData)
            {
                return false;
            }
            
            var currentTime = GameData.NormalizationTime;

            foreach (var effectItem in EffectData.EffectItems)
            {
                var isFitEffect = effectItem.TypeId == typeId && effectItem.TargetUserId == targetUserId;
                var isActive = effectItem.ActiveState != null && effectItem.ActiveState.Until > currentTime;
                if (isFitEffect && isActive)
                {
                    return true;
                }
            }
            
            return false;
        }


        public EffectItem GetActiveEffectForCurrentUser(EffectTypeId typeId)
        {
            return GetActiveEffect(typeId, AppModel.UserId);
        }

        /// <summary>
        /// Returns the first matching active item in list order, or null; like IsActiveEffect it
        /// ignores additional effects.
        /// </summary>
        public EffectItem GetActiveEffect(EffectTypeId typeId, long targetUserId)
        {
            if (!HasData)
            {
                return null;
            }
            
            var currentTime = GameData.NormalizationTime;

            foreach (var effectItem in EffectItems)
            {
                var isFitEffect = effectItem.TypeId == typeId && effectItem.TargetUserId == targetUserId;
                var isActive = effectItem.ActiveState != null && effectItem.ActiveState.Until > currentTime;
                if (isFitEffect && isActive)
                {
                    return effectItem;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Matches type, owner and target regardless of state, so ended or finished entries are
        /// found too; AddOrMergeEffect uses it to find the entry to merge into.
        /// </summary>
        public EffectItem FindEffect(EffectTypeId typeId, long ownerUserId, long targetUserId)
        {
            if (!HasData)
            {
                return null;
            }
            
            foreach (var effectItem in EffectData.EffectItems)
            {
                var isFitEffect = effectItem.TypeId == typeId && effectItem.TargetUserId == targetUserId && effectItem.OwnerUserId == ownerUserId;
                if (isFitEffect)
                {
                    return effectItem;
                }
            }
            
            return null;
        }

        public List<EffectItem> GetActiveEffectsAppliedToCurrentUser()
        {
            return GetActiveEffects(AppModel.UserId);
        }

        /// <summary>
        /// Unlike IsActiveEffect, this includes the synthetic additional effects, because it walks
        /// GetAllEffects.
        /// </summary>
        public List<EffectItem> GetActiveEffects(long targetUserId)
        {
            var result = new List<EffectItem>();
            
            if (!HasData)
            {
                return result;
            }
            
            var currentTime = GameData.NormalizationTime;

            foreach (var effectItem in GetAllEffects())
            {
                var isFitEffect = effectItem.TargetUserId == targetUserId;
                var isActive = effectItem.ActiveState != null && effectItem.ActiveState.Until > currentTime;
                if (isFitEffect && isActive)
                {
                    result.Add(effectItem);
                }
            }
            
            return result;
        }
        
        public IEnumerable<EffectItem> GetAllActiveEffects(bool includeDragonEffects = true)
        {
            if (!HasData)
            {
                return Enumerable.Empty<EffectItem>();
            }

            var currentTime = GameData.NormalizationTime;

            // The filter runs lazily when the result is enumerated, against the currentTime
            // captured here.
            return GetAllEffects().Where(e =>
                (includeDragonEffects || !GetIsDragonEffect(e))
                && e.ActiveState != null
                && e.ActiveState.Until > currentTime);
        }

        public List<EffectItem> GetExpiredEffects(bool includeDragonEffects = true)
        {
            var result = new List<EffectItem>();
            
            if (!HasData)
            {
                return result;
            }
            
            var currentTime = GameData.NormalizationTime;

            foreach (var effectItem in EffectItems.Where(item => includeDragonEffects || !GetIsDragonEffect(item)))
            {
                // Add expired effects only for current player
                var isFitEffect = effectItem.OwnerUserId == AppModel.UserId;
                // Expired here means a finished state ending at or before normalization time, for
                // effects owned by the current user; active states are not examined.
                var isFinished = effectItem.FinishedState != null && effectItem.FinishedState.Until <= currentTime;
                if (isFitEffect && isFinished)
                {
                    result.Add(effectItem);
                }
            }
            
            return result;
        }

        public IEnumerable<EffectItem> GetAllEffects(bool includeDragonEffects = true)
        {
            if (!HasData)
            {
                return Enumerable.Empty<EffectItem>();
            }

            var additionalEffects = GetAdditionalEffects();
            // Additional effects come first, so first-match lookups such as GetPowerEffect take a
            // synthetic item before a stored one of the same type.
            return additionalEffects.Concat(EffectItems).Where(item => includeDragonEffects || !GetIsDragonEffect(item));
        }

        private bool GetIsDragonEffect(EffectItem effect)
        {
            // Type ids with numeric values 16 through 32 inclusive count as dragon effects.
            return (int)effect.TypeId >= 16 && (int)effect.TypeId <= 32;
        }

        /// <summary>
        /// Returns the cached list instance itself, rebuilt first when marked dirty, so all callers
        /// share one list.
        /// </summary>
        public List<EffectItem> GetAdditionalEffects()
        {
            if (AdditionalEffectsIsDirty)
            {
                UpdateAdditionalEffects();
            }
            return AdditionalEffects;
        }

        protected void UpdateAdditionalEffects()
        {
            // Rebuilt from scratch in a fixed order: three consumption reductions (money, uranium,
            // titanite), then three mining boosts (uranium, titanite, money); absent boosts are
            // skipped, so the list holds zero to six items.
            AdditionalEffects.Clear();

            var resourcesConsumptionMoney = GetConsumptionReduceEffectItem(BoostTypeId.ResourcesConsumptionMoney);
            if (resourcesConsumptionMoney != null)
            {
                AdditionalEffects.Add(resourcesConsumptionMoney);
            }
            var resourcesConsumptionUranium = GetConsumptionReduceEffectItem(BoostTypeId.ResourcesConsumptionUranium);
            if (resourcesConsumptionUranium != null)
            {
                AdditionalEffects.Add(resourcesConsumptionUranium);
            }
            var resourcesConsumptionTitanite = GetConsumptionReduceEffectItem(BoostTypeId.ResourcesConsumptionTitanite);
            if (resourcesConsumptionTitanite != null)
            {
                AdditionalEffects.Add(resourcesConsumptionTitanite);
            }
            var miningUranium = GetMiningBoostItem(BoostTypeId.ResourcesUranium);
            if (miningUranium != null)
            {
                AdditionalEffects.Add(miningUranium);
            }
            var miningTitanite = GetMiningBoostItem(BoostTypeId.ResourcesTitanite);
            if (miningTitanite != null)
            {
                AdditionalEffects.Add(miningTitanite);
            }
            var money = GetMiningBoostItem(BoostTypeId.ResourcesMoney);
            if (money != null)
            {
                AdditionalEffects.Add(money);
            }
            AdditionalEffectsIsDirty = false;
        }

        /// <summary>
        /// Wraps the consumption bonus boost that construction data returns for the resource as an
        /// active effect owned by the current user, using the boost's Until and BoostPercentage as
        /// Until and Power; null when no boost is returned.
        /// </summary>
        protected EffectItem GetConsumptionReduceEffectItem(BoostTypeId boostType)
        {
            var boost = GameData.ConstructionData.GetActiveConsumptionBonusBoost(boostType);
            if (boost == null)
            {
                return null;
            }

            var state = new EffectItemState {
                Until = boost.Until,
                Power = boost.BoostPercentage,
            };

            var result = new EffectItem {
                OwnerUserId = AppModel.UserId,
                TypeId = EffectTypeId.MoneyConsumptionReduce,
                ActiveState = state,
                FinishedState = null
            };
            return result;
        }

        public EffectItem GetMiningBoostItem(BoostTypeId boostTypeId)
        {
            // Only the three resource boosts map to effect types; any other BoostTypeId returns
            // null before construction data is consulted.
            EffectTypeId effectTypeId;
            switch (boostTypeId)
            {
                case BoostTypeId.ResourcesMoney:
                    effectTypeId = EffectTypeId.MoneyMiningBoost;
                    break;
                case BoostTypeId.ResourcesUranium:
                    effectTypeId = EffectTypeId.UraniumMiningBoost;
                    break;
                case BoostTypeId.ResourcesTitanite:
                    effectTypeId = EffectTypeId.TitaniteMiningBoost;
                    break;
                default:
                    return null;
            }

            var boost = GameData.ConstructionData.GetMiningBoost(boostTypeId);
            if (boost == null)
            {
                return null;
            }
            
            var state = new EffectItemState {
                Until = boost.Until,
                Power = boost.BoostPercentage,
            };
            
            var result = new EffectItem {
                TypeId = effectTypeId,
                OwnerUserId = AppModel.UserId,
                ActiveState = state,
                FinishedState = null,
            };
            return result;
        }

        /// <summary>
        /// Adds the powers of the attack, combined attack-and-defense and, with the dragon feature
        /// on, dragon offence effects; a missing effect adds 0, so 10 + 5 + 0 gives 15.
        /// </summary>
        public double GetAttackPowerBonus()
        {
            var effectTotalValue = GetPowerEffect(EffectTypeId.UserAttackPowerBonus);
            effectTotalValue += GetPowerEffect(EffectTypeId.UserAttackAndDefensePowerBonus);
            if (AppModel.Settings.Features.Dragon.Enabled)
            {
                effectTotalValue += GetPowerEffect(EffectTypeId.DragonOffencePowerBoost);
            }

            return effectTotalValue;
        }

        /// <summary>
        /// Same sum as the attack bonus, using the defense and dragon defense types.
        /// </summary>
        public double GetDefensePowerBonus()
        {
            var effectTotalValue = GetPowerEffect(EffectTypeId.UserDefensePowerBonus);
            effectTotalValue += GetPowerEffect(EffectTypeId.UserAttackAndDefensePowerBonus);
            if (AppModel.Settings.Features.Dragon.Enabled)
            {
                effectTotalValue += GetPowerEffect(EffectTypeId.DragonDefensePowerBoost);
            }

            return effectTotalValue;
        }

        /// <summary>
        /// Dragon speed boost power, or 0 whenever the dragon feature is off.
        /// </summary>
        public double GetSpeedBonus()
        {
            if (AppModel.Settings.Features.Dragon.Enabled)
            {
                return GetPowerEffect(EffectTypeId.DragonTroopsSpeedBoost);
            }

            return 0;
        }

        /// <summary>
        /// Takes the first active effect of the type in GetAllEffects order and returns its Power,
        /// or 0 when there is none or Power is null; several active effects of one type are not
        /// summed.
        /// </summary>
        public double GetPowerEffect(EffectTypeId typeId)
        {
            var effect = GetAllActiveEffects().FirstOrDefault(e => e.TypeId == typeId);
            return effect != null ? effect.ActiveState.Power ?? 0 : 0;
        }
        
        public Dictionary<int, double> GetPowerEffectsByTypes(IEnumerable<EffectTypeId> typeIds)
        {
            // Keys are the numeric type ids; a repeated type in typeIds makes ToDictionary throw
            // ArgumentException.
            return typeIds.ToDictionary(t => (int)t, t => GetPowerEffect(t));
        }
    }

    public class EffectWrapper : EffectWrapperReadonly
    {
        public EffectWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// The predicate clears every item's finished state as a side effect, then removes items
        /// left with neither an active nor a next state.
        /// </summary>
        public void RemoveOutdatedStates()
        {
            if (!HasData)
            {
                return;
            }
            EffectData.EffectItems.RemoveAll(x =>
            {
                x.FinishedState = null;
                return x.ActiveState == null && x.NextState == null;
            });
        }

        public void AddOrMergeEffect(EffectItem effect)
        {
            InitIfNeeded();

            // On an existing entry only the active, next and finished states are replaced; its
            // Source and user ids stay as they were.
            var existingEffect = FindEffect(effect.TypeId, effect.OwnerUserId, effect.TargetUserId);
            if (existingEffect == null)
            {
                // The passed object itself is stored, not a copy.
                EffectData.EffectItems.Add(effect);
            }
            else
            {
                existingEffect.FinishedState = null;
                existingEffect.NextState = effect.NextState;
                existingEffect.ActiveState = effect.ActiveState;
            }
        }

        /// <summary>
        /// Forces the next GetAdditionalEffects call to rebuild, and notifies listeners.
        /// </summary>
        public void MarkAsDirtyAdditionalEffects()
        {
            AdditionalEffectsIsDirty = true;
            OnEffectsChanged.Enqueue();
        }
		
        /// <summary>
        /// An active state ending at or before currentTime moves to FinishedState and is reported
        /// when the current user owns the effect; such effects owned by others are removed
        /// outright; all other items stay. Returns null without data, otherwise a possibly empty
        /// list.
        /// </summary>
        public List<ItemExpirationData> RemoveOrDeactivateOutdatedStates(DateTime currentTime)
		{
			if (!HasData)
            {
                return null;
            }
			List<ItemExpirationData> finishedItems = new List<ItemExpirationData>();
            EffectData.EffectItems.RemoveAll(x =>
            {
                var active = x.ActiveState;
				// move reached effect to finished state
                if (active != null && active.Until <= currentTime)
                {
                    if (AppModel.UserId == x.OwnerUserId)
                    {
                        x.FinishedState = x.ActiveState;
                        x.ActiveState = null;
                        
						// The report carries the black-market item type recorded on the finished
						// state and the effect type as an int.
						finishedItems.Add(new ItemExpirationData { TypeId = x.FinishedState.BlackMarketItemTypeId, EffectTypeId = (int)x.TypeId });
                        return false;
                    }
					return true;
                }
                return false;
            });
			return finishedItems;
        }

        /// <summary>
        /// Sending troops against anything but a raid location ends the owner's own active
        /// protection: attack, robbery and occupation drop full protection, intelligence drops
        /// intelligence protection, other orders change nothing.
        /// </summary>
        public void Sent(Unit unit)
        {
            if (unit.TroopsPayload != null)
            {
	            if (unit.TargetTypeId != MapObjectTypeId.RaidLocation)
		            switch (unit.TroopsPayload.Order)
		            {
			            case TroopsOrderId.Attack:
			            case TroopsOrderId.Robbery:
			            case TroopsOrderId.Occupation:
				            Remove(EffectTypeId.UserFullProtection, unit.OwnerUserId, unit.OwnerUserId, activeEffectsOnly: true);
				            break;
			            case TroopsOrderId.Intelligence:
				            Remove(EffectTypeId.UserProtectionIntelligence, unit.OwnerUserId, unit.OwnerUserId, activeEffectsOnly: true);
				            break;
                    }
            }
        }

        /// <summary>
        /// Removes stored items with this type, owner and target; with activeEffectsOnly, only
        /// those whose ActiveState.Until is after normalization time. Without data EffectItems is a
        /// fresh empty list, so nothing is removed.
        /// </summary>
        private void Remove(EffectTypeId typeId, long ownerUserId, long targetUserId, bool activeEffectsOnly = false)
        {
            var now = GameData.NormalizationTime;
            var effectsToRemove = EffectItems.Where(x =>
                x.TypeId == typeId &&
                x.OwnerUserId == ownerUserId && x.TargetUserId == targetUserId &&
                (!activeEffectsOnly || x.ActiveState != null && x.ActiveState.Until > now));

            EffectItems.RemoveAll(x => effectsToRemove.Contains(x));
        }
        
        /// <summary>
        /// Creates empty effect data with NextObjectId 0 when the user has none, so
        /// AddOrMergeEffect has a stored list to add to.
        /// </summary>
        private void InitIfNeeded()
        {
            if (HasData)
            {
                return;
            }

            EffectData = new EffectData {
                EffectItems = new List<EffectItem>(),
                NextObjectId = 0,
            };
        }
    }

    /// <summary>
    /// Report of one expired effect, as handed to the expiry notification.
    /// </summary>
    public class ItemExpirationData
    {
		public int EffectTypeId;
	    public BlackMarketItemId TypeId;
    }
}
