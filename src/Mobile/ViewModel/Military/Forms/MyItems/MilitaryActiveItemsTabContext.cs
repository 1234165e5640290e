/*
 * Presents the player's currently active Black Market items and effects as one tab of the my-items
 * screen, with a separate item list for each kind of bonus. Subscribe enables refresh on changes
 * to effects, Black Market items and VIP state. FillData then loads every list from the user's
 * data, keyed by Black Market item type and, where given, by effect type and resource. The static
 * GetActiveItemsCount gives the tab's count by adding active effects, an unexpired VIP state and
 * unexpired Black Market item types, so the my-items button can show the same total.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Military.Forms.MyItems
{
    public class MilitaryActiveItemsTabContext : MyItemsBaseTabContext
    {
        #region Fields

        /// <summary>
        /// Each field below is one list of active items that FillData fills. Fields that share an
        /// item-context type are told apart only by the arguments FillData passes to Set.
        /// </summary>
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext> AdditionalConstructionWorkers =
            new ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext> AdditionalResearchers =
            new ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext> AdditionalInventoryDestroyers =
            new ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext> VipActivators =
            new ActiveItemsContext<Base.Forms.BlackMarket.VIPItems.BlackMarketVipItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.ForArmy.BlackMarketIncreasePowerItemContext> OffenceBonuses =
            new ActiveItemsContext<Base.Forms.BlackMarket.ForArmy.BlackMarketIncreasePowerItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.ForArmy.BlackMarketIncreasePowerItemContext> DeffenceBonuses =
            new ActiveItemsContext<Base.Forms.BlackMarket.ForArmy.BlackMarketIncreasePowerItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.Shield.BlackMarketShieldItemContext> SectorProtectionItems =
            new ActiveItemsContext<Base.Forms.BlackMarket.Shield.BlackMarketShieldItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketConsumptionBoostItemContext> MoneyConsumptionReduceItems =
            new ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketConsumptionBoostItemContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketResourceBoostContext> TitaniteMiningItems =
            new ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketResourceBoostContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketResourceBoostContext> UraniumMiningItems =
            new ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketResourceBoostContext>();
        public readonly ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketResourceBoostContext> MoneyMiningItems =
            new ActiveItemsContext<Base.Forms.BlackMarket.ResourceItems.BlackMarketResourceBoostContext>();

        #endregion

        #region Constructors

        /// <summary>
        /// All eleven categories go into a single group link, so the tab shows them as one group
        /// rather than several.
        /// </summary>
        public MilitaryActiveItemsTabContext()
            : base(new[]
            {
                new MultiTabContext<Categories>.GroupLink(new[]
                {
                    Categories.ActiveTemporyWorker, Categories.ActiveTemporyResearcher, Categories.InfantryTroops, Categories.TechnicTroops,
                    Categories.ActiveAttackPowerBoost, Categories.ActiveDefencePowerBoost, Categories.ActiveSectorProtectionItems,
                    Categories.ActiveMoneyConsumption, Categories.ActiveUraniumBoost, Categories.ActiveTitaniteBoost, Categories.ActiveMoneyBoost
                })
            }) { }

        #endregion

        #region Protected Methods

        protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user)
        {
            // Enabling these three events means that a change to effects, Black Market items or
            // VIP activation can each cause the tab to refresh.
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Vip.VipActiveStateChanged);
            VisibleGroup.Set(-1);
        }

        protected override void FillData(Core.Model.Gameplay.UserReadGuard user)
        {
            // The four worker, researcher, destroyer and VIP lists are filtered only by Black
            // Market item type, with no effect filter.
            AdditionalConstructionWorkers.Set(user, BlackMarketItemTypeId.ConstructionWorkerItems);
            AdditionalResearchers.Set(user, BlackMarketItemTypeId.ResercherItems);
            AdditionalInventoryDestroyers.Set(user, BlackMarketItemTypeId.ItemDestroyerItems);
            VipActivators.Set(user, BlackMarketItemTypeId.VipActivatorItems);
            // Offence and defence bonuses share the EffectItems type and differ only in which
            // effect they filter for.
            OffenceBonuses.Set(user, BlackMarketItemTypeId.EffectItems, new[] { EffectTypeId.UserAttackPowerBonus });
            DeffenceBonuses.Set(user, BlackMarketItemTypeId.EffectItems, new[] { EffectTypeId.UserDefensePowerBonus });
            // Sector protection accepts either of two effect types, so items granting full
            // protection or intelligence protection both land in this list.
            SectorProtectionItems.Set(user, BlackMarketItemTypeId.EffectItems, new[] { EffectTypeId.UserFullProtection,
                EffectTypeId.UserProtectionIntelligence });
            MoneyConsumptionReduceItems.Set(user, BlackMarketItemTypeId.ResourceConsumptionItems, new[] { EffectTypeId.MoneyConsumptionReduce });
            // The three mining lists share the ResourceBoostItems type and differ by effect and by
            // resource, which is passed as the extra argument.
            TitaniteMiningItems.Set(user, BlackMarketItemTypeId.ResourceBoostItems, new[] { EffectTypeId.TitaniteMiningBoost }, ResourceTypeId.Titanite);
            UraniumMiningItems.Set(user, BlackMarketItemTypeId.ResourceBoostItems, new[] { EffectTypeId.UraniumMiningBoost }, ResourceTypeId.Uranium);
            MoneyMiningItems.Set(user, BlackMarketItemTypeId.ResourceBoostItems, new[] { EffectTypeId.MoneyMiningBoost }, ResourceTypeId.Money);
        }

        protected override int GetItemsCount(Core.Model.Gameplay.UserReadGuard user)
        {
            // Reuses the static count so the tab and the my-items button show the same number.
            return GetActiveItemsCount(user);
        }

        /// <summary>
        /// The tab's count, also read by the my-items button.
        /// </summary>
        public static int GetActiveItemsCount(Core.Model.Gameplay.UserReadGuard user)
        {
            // The count starts from the active effects. For example, 3 active effects, a VIP state
            // that ends after the current normalized time, and 2 Black Market types whose returned
            // value is later than that time give 3 + 1 + 2 = 6.
            var count = user.Effect.GetAllActiveEffects(false).Count();
            // The VIP state adds one only when it exists and its EndTime is strictly later than
            // the user's normalized time; an expired or missing state adds nothing.
            if (user.Vip.ActiveState != null && user.Vip.ActiveState.EndTime > user.Normalization.Time)
                count++;

            // When the helper has no list of active-item types, the count covers only effects and
            // VIP.
            if (Base.Helpers.BlackMarketItemHelper.MyItemsActiveBMItems == null) return count;

            // Each listed Black Market type adds one when its duration value is set and strictly
            // later than the normalized time. Null values and values that are not yet later are
            // skipped.
            count += Base.Helpers.BlackMarketItemHelper.MyItemsActiveBMItems
                .Select(bmType => Base.Helpers.BlackMarketItemHelper.GetActiveEffectDuration(user, bmType))
                .Count(bmItemDuration => bmItemDuration.HasValue && bmItemDuration.Value > user.Normalization.Time);

            return count;
        }

        #endregion
    }
}
