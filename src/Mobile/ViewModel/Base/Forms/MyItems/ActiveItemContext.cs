/*
 * Fills the header of an items page with the state of the currently active effect or worker for
 * one black market category: whether an effect is active, its name, lifetime, a numeric value and
 * a remaining-duration string. Set computes everything once from the user and keeps the category
 * and effect types in fields. After Subscribe enables normalized updates, RefreshOnNormalized
 * recomputes only the duration string from those fields and switches the updates off once the
 * string comes back empty. The static helpers pick a value per category: the VIP level, an
 * effect's power, a consumption or mining boost percent, or worker durations taken from static
 * black market data.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class ActiveItemContext : RefreshableContext
    {
        public readonly StringProperty EffectDuration = new StringProperty();
        public readonly StringProperty ActiveEffectName = new StringProperty();
        public readonly StringProperty ActiveEffectLifeTime = new StringProperty();
        public readonly IntProperty ActiveEffectTypeId = new IntProperty();
        public readonly BoolProperty IsActiveEffect = new BoolProperty();
        public readonly DoubleProperty Value = new DoubleProperty();
        /// <summary>
        /// Kept from Set so that RefreshOnNormalized can rebuild the duration string without being
        /// passed the arguments again.
        /// </summary>
        private BlackMarketItemTypeId _bmTypeId;
        private EffectTypeId[] _effectTypes;
        
        public void Set(UserReadGuard user, BlackMarketItemTypeId bmTypeId, EffectTypeId[] effectTypes, ResourceTypeId? resourceTypeId)
        {
            _bmTypeId = bmTypeId;
            _effectTypes = effectTypes;
            // A null effect-type array means no effect is looked up, so the header shows nothing
            // as active.
            var activeEffect = effectTypes == null ? null : user.GetActiveEffectItem(effectTypes);
            var isActive = activeEffect != null && activeEffect.ActiveState != null;
            if (isActive)
            {
                // The type ID is written only when an effect is active, so with no active effect
                // it keeps whatever value it held before.
                ActiveEffectTypeId.Set((int)activeEffect.TypeId);
            }
            IsActiveEffect.Set(isActive);
            Value.Set(GetActiveEffectPercent(user, bmTypeId, effectTypes, resourceTypeId));
            EffectDuration.Set(user.GetActiveEffectDurationString(bmTypeId, null, effectTypes, DateFormatModes.Full));
            ActiveEffectName.Set(GetActiveEffectName(bmTypeId, activeEffect));
            ActiveEffectLifeTime.Set(GetActiveEffectLifetime(user, bmTypeId, activeEffect));
            // Marks the context dirty and resubscribes, so that Subscribe can turn normalized
            // updates back on after RefreshOnNormalized may have switched them off.
            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var duration = user.GetActiveEffectDurationString(_bmTypeId, null, _effectTypes, DateFormatModes.Full);
            // The flag is true when the duration string is null or empty, meaning nothing is left
            // to count down, and in that case the periodic updates are stopped.
            var hasValue = string.IsNullOrEmpty(duration);
            EffectDuration.Set(duration);
            if (hasValue)
            {
                Subscriber.DisableOnNormalized();
            }
        }

        private static string GetActiveEffectName(BlackMarketItemTypeId bmTypeId, EffectItem activeEffect)
        {
            switch (bmTypeId)
            {
                // The VIP category never shows an effect name, even when an active effect was
                // found.
                case BlackMarketItemTypeId.VipActivatorItems:
                    return string.Empty;
            }
            return activeEffect == null ? string.Empty : activeEffect.GetEffectName();
        }

        private static string GetActiveEffectLifetime(UserReadGuard user, BlackMarketItemTypeId bmTypeId, EffectItem activeEffect)
        {
            switch (bmTypeId)
            {
                // Worker categories do not use the active effect; they read the period from the
                // static black market entry of the user's first additional worker, and show empty
                // text when there is no worker or the entry lacks that kind of data.
                case BlackMarketItemTypeId.ResercherItems:
                    var research = GetWorkerBlackMarketItem(user.Researchers.AdditionalWorkerIds);
                    return research == null || research.ResearcherData == null ? string.Empty : research.ResearcherData.Duration.GetUsualPeriodString();
                case BlackMarketItemTypeId.ItemDestroyerItems:
                    var ihnhibitor = GetWorkerBlackMarketItem(user.InventoryDestroyers.AdditionalWorkerIds);
                    return ihnhibitor == null || ihnhibitor.InventoryItemDestroyerData == null ? string.Empty : ihnhibitor.InventoryItemDestroyerData.Duration.GetUsualPeriodString();
                case BlackMarketItemTypeId.ConstructionWorkerItems:
                    var construction = GetWorkerBlackMarketItem(user.Workers.AdditionalWorkerIds);
                    return construction == null || construction.ConstructionWorkersData == null ? string.Empty : construction.ConstructionWorkersData.Duration.GetUsualPeriodString();
                case BlackMarketItemTypeId.VipActivatorItems:
                    return string.Empty;
                default:
                    // Effect categories show the active effect's remaining lifetime, and empty
                    // text when no effect is active.
                    return activeEffect == null ? string.Empty : activeEffect.ActiveState.LifeTime.GetUsualPeriodString();
            }
        }

        private static double GetActiveEffectPercent(UserReadGuard user, BlackMarketItemTypeId bmTypeId, EffectTypeId[] effectTypes, ResourceTypeId? resourceTypeId)
        {
            switch(bmTypeId)
            {
                case BlackMarketItemTypeId.VipActivatorItems:
                    // For VIP items the value is the VIP level rather than a percent, so level 5
                    // shows as 5.
                    return user.Vip.VipLevel;
                case BlackMarketItemTypeId.EffectItems:
                    return GetEffectPercentPercent(user, effectTypes);
                case BlackMarketItemTypeId.ResourceConsumptionItems:
                    var boost = user.ConstructionData.GetActiveConsumptionBonusBoost();
                    return boost == null ? 0 : boost.BoostPercentage;
                case BlackMarketItemTypeId.ResourceBoostItems:
                    return GetResourceBoostPercentPercent(user, resourceTypeId);
                default:
                    // Categories not listed here show 0.
                    return 0;
            }
        }

        private static double GetResourceBoostPercentPercent(UserReadGuard user, ResourceTypeId? resourceTypeId)
        {
            if (!resourceTypeId.HasValue || user.ConstructionData == null || user.ConstructionData.ResourceMiningBoosts == null)
            {
                return 0;
            }
            // The resource is first converted to its mining boost type, so Uranium is looked for
            // as ResourcesUranium; resources other than the three mapped ones convert to null. The
            // first matching boost is used, and if none matches the value is 0.
            var activeBoost = user.ConstructionData.ResourceMiningBoosts.FirstOrDefault(boost => boost.TypeId == ConvertResourceBoostType(resourceTypeId.Value));
            return activeBoost == null ? 0 : activeBoost.BoostPercentage;
        }

        private static double GetEffectPercentPercent(UserReadGuard user, EffectTypeId[] effectTypes)
        {
            if (effectTypes == null)
            {
                return 0;
            }
            // Effect types are tried in array order and the first one with an active power wins:
            // for [A, B] where A is inactive and B has power 25, the result is 25.
            for (var i = 0; i < effectTypes.Length; i++)
            {
                var effect = user.Effect.GetActiveEffectForCurrentUser(effectTypes[i]);
                if (effect != null && effect.ActiveState != null && effect.ActiveState.Power.HasValue)
                {
                    return effect.ActiveState.Power.Value;
                }
            }
            return 0;
        }

        private static Core.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem GetWorkerBlackMarketItem(System.Collections.Generic.List<int> workersIdList)
        {
            // Only the first worker ID is looked up; a null or empty list gives null, which the
            // callers show as empty text.
            return workersIdList == null || workersIdList.Count == 0 ? null : Core.Model.Gameplay.Static.StaticData.Current.BlackMarketData.GetType(workersIdList[0]);
        }

        private static BoostTypeId? ConvertResourceBoostType(ResourceTypeId resourceTypeId)
        {
            switch (resourceTypeId)
            {
                case ResourceTypeId.Titanite:
                    return BoostTypeId.ResourcesTitanite;
                case ResourceTypeId.Uranium:
                    return BoostTypeId.ResourcesUranium;
                case ResourceTypeId.Money:
                    return BoostTypeId.ResourcesMoney;
                default:
                    return null;
            }
        }
    }
}
