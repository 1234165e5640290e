/*
 * Builds the main scene's list of active effects by merging selected user effects with active
 * black market items, ordered by expiry time with the soonest first. Subscribe makes Refresh run
 * again whenever black market items or user effects change, and each refresh replaces the whole
 * list. Clicking the control opens the my items form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.ActiveEffects
{
    public class MainSceneActiveEffectsContext : RefreshableContext
    {
        public readonly ContextList<MainSceneEffectItemContext> ActiveEffects = new ContextList<MainSceneEffectItemContext>();

        /// <summary>
        /// Only effects of these types are shown; any other active effect is filtered out.
        /// </summary>
        private readonly EffectTypeId[] _effectsList =
        {
            EffectTypeId.UserAttackPowerBonus,
            EffectTypeId.UserDefensePowerBonus,
            EffectTypeId.UserAttackAndDefensePowerBonus,
            EffectTypeId.UserFullProtection,
            EffectTypeId.UserProtectionIntelligence,
            EffectTypeId.MoneyConsumptionReduce,
            EffectTypeId.MoneyMiningBoost,
            EffectTypeId.UraniumMiningBoost,
            EffectTypeId.TitaniteMiningBoost,
        };

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var activeEffectsParams = GetActiveEffectsList(user);
            var bmItemsParams = GetBlackMarketItemsList(user);

            // Concat followed by OrderBy is a stable sort on Until, so when expiry times are
            // equal, effects stay ahead of black market items.
            ActiveEffects.Set(user, activeEffectsParams.Concat(bmItemsParams).OrderBy(param => param.Until));
        }

        private IEnumerable<MainSceneEffectItemContext.Params> GetActiveEffectsList(UserReadGuard user)
        {
            var list = user.Effect.GetAllActiveEffects();

            // Effects with no active state are dropped because Until is read from it. Each kept
            // effect is tagged with the EffectItems black market type id.
            return list.Where(effect => _effectsList.Contains(effect.TypeId) && effect.ActiveState != null)
                .Select(effect =>
                    new MainSceneEffectItemContext.Params
                    {
                        Effect = effect,
                        Until = effect.ActiveState.Until,
                        BmTypeId = BlackMarketItemTypeId.EffectItems
                    });
        }

        private static IEnumerable<MainSceneEffectItemContext.Params> GetBlackMarketItemsList(UserReadGuard user)
        {
            // Yields an empty sequence when the helper's list of active items is null.
            if (BlackMarketItemHelper.MyItemsActiveBMItems == null)
                yield break;

            for (var i = 0; i < BlackMarketItemHelper.MyItemsActiveBMItems.Length; i++)
            {
                var bmType = BlackMarketItemHelper.MyItemsActiveBMItems[i];
                var bmItemDuration = BlackMarketItemHelper.GetActiveEffectDuration(user, bmType);

                
                // Skips items with no end time, and items whose end time is at or before the
                // current normalized time.
                if (!bmItemDuration.HasValue || bmItemDuration <= user.Normalization.Time)
                    continue;

                // Black market entries carry no Effect, and the item context uses that to treat
                // them as non-effects.
                yield return new MainSceneEffectItemContext.Params
                {
                    BmTypeId = bmType,
                    Until = bmItemDuration.Value
                };
            }
        }
        
        public void OnClick()
        {
            AppViewModel.Forms.Open(FormType.MyItemsForm);
        }
    }
}
