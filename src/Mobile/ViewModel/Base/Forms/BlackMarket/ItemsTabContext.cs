/*
 * Builds the shop's items tab. Each Refresh rebuilds every item list from the provider with
 * buyable items, and each list is given its own row type. Virtual hooks let a flavour replace the
 * boost and auto-hide lists. LoadData computes the slot key flag before Refresh publishes it. The
 * category description key is pushed to listeners when a category is accepted and whenever the tab
 * index changes.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Shield;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Teleport;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    /// <summary>
    /// Items tab of the shop: every item that can be bought outside the troops, hospital and
    /// resources tabs, in the category groups given to it. Each tab switch reports that tab's
    /// description key through OnCategoryChange.
    /// </summary>
    public class ItemsTabContext : MultiTabContext<Categories>, BlackMarketBaseContext.IBMTabContext
    {
        /// <summary>
        /// The delegate behind OnCategoryChange. Notify skips all work while it is null.
        /// </summary>
        private Action<string> _onCategoryChange;
        public event Action<string> OnCategoryChange { add { _onCategoryChange += value; } remove { _onCategoryChange -= value; } }

        #region Contexts

        public readonly ContextList<BlackMarketItemBaseContext> VipItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipActivatorsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipPointsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> InventoryKeys = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketBoostItemContext> ConstructionItemsCollection = new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketBoostItemContext> SendingTroopsBoostItemsCollection = new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketItemBaseContext> TeleportItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AllianceCityTeleportItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ShieldItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AdditionalRaidLocationsItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> IncreasePowerItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> CancelUnitItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AutoHideItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ResetDailyCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> GemChestsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> GemRemovalsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<SectorSkinItemContext> Skins = new ContextList<SectorSkinItemContext>();

        public readonly BoolProperty IsSlotKeyEnabled = new BoolProperty();

        #endregion

        /// <summary>
        /// Whether one more gem slot key may be bought: fewer than 3 active gems and keys in
        /// stock together.
        /// </summary>
        protected bool SlotKeyEnabled;

        /// <summary>
        /// The groups become the tabs' Links. Notify reads the first category of the shown group to
        /// choose the description.
        /// </summary>
        public ItemsTabContext(params GroupLink[] groups) : base(groups)
        {
        }

        /// <summary>
        /// The description is reported only when the base accepted the category.
        /// </summary>
        public override bool TrySetData(Categories cat)
        {
            // A rejected category reports nothing, so listeners keep the last description.
            var res = base.TrySetData(cat);
            if (res)
                Notify();
            return res;
        }

        protected override void Initialize(UserReadGuard user)
        {
            // Hooking the tab index here reports a fresh description key on every tab switch.
            TabIndex.OnChange += Notify;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        /// <summary>
        /// LoadData must run first, since it computes SlotKeyEnabled, which is published right
        /// after.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            LoadData(user);
            IsSlotKeyEnabled.Set(SlotKeyEnabled);
        }

        /// <summary>
        /// Each GetSetter(...).Set&lt;T&gt;() call builds rows of the named concrete type. The
        /// lists are typed by the base row, and that type decides which buy and use behaviour each
        /// row gets.
        /// </summary>
        protected virtual void LoadData(UserReadGuard user)
        {
            const BlackMarketItemsProvider.State buyable = BlackMarketItemsProvider.State.BuyableItems;

            VipItemsCollection.GetSetter(BlackMarketItemsProvider.GetVipItems(user, buyable)).Set<BlackMarketVipItemContext>();
            VipActivatorsCollection.GetSetter(BlackMarketItemsProvider.GetVipActivators(user, buyable)).Set<BlackMarketVipItemContext>();
            VipPointsCollection.GetSetter(BlackMarketItemsProvider.GetVipPoints(user, buyable)).Set<BlackMarketVipItemContext>();
            InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, buyable)).Set<BlackMarketInventoryKeyContext>();

            // Runs through a virtual hook, so a flavour can fill the boost lists with other rows,
            // such as the extended ones.
            SetBoostItems(user);

            TeleportItemsCollection.GetSetter(BlackMarketItemsProvider.GetTeleportItems(user, buyable)).Set<BlackMarketTeleportItemContext>();
            AllianceCityTeleportItems.GetSetter(BlackMarketItemsProvider.GetAllianceCityTeleportItems(user, buyable)).Set<BlackMarketAllianceCityTeleportItemContext>();
            ShieldItems.GetSetter(BlackMarketItemsProvider.GetShieldItems(user, buyable)).Set<BlackMarketShieldItemContext>();
            AdditionalRaidLocationsItems.GetSetter(BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user, buyable)).Set<BlackMarketAdditionalRobberyItemContext>();
            IncreasePowerItems.GetSetter(BlackMarketItemsProvider.GetEffectItems(user, buyable, null, true, BlackMarketItemsProvider.GetIncreasePowerIds()))
                .Set<BlackMarketIncreasePowerItemContext>();
            CancelUnitItemsCollection.GetSetter(BlackMarketItemsProvider.GetCancelUnitItems(user, buyable)).Set<BlackMarketCancelUnitItem>();
            // Like the boosts, auto-hide rows come through virtual hooks: overriding
            // GetAutoHideItems changes the source, and overriding SetAutoHideItems changes the row
            // type.
            SetAutoHideItems(user);

            ResetDailyCollection.GetSetter(BlackMarketItemsProvider.GetResetDailyItems(user, buyable, ResourceTypeId.GoldMoney)).Set<BlackMarketResetDailyItemContext>();
            GemChestsCollection.GetSetter(BlackMarketItemsProvider.GetGemChestItems(user, buyable)).Set<BlackMarketGemChestRemovalItemContext>();
            GemRemovalsCollection.GetSetter(BlackMarketItemsProvider.GetGemRemovalItems(user, buyable, true)).Set<BlackMarketGemChestRemovalItemContext>();

            // Active gems plus the count returned for 800, checked against 3. For example, 2 + 0
            // gives true, while 2 + 1 = 3 gives false.
            SlotKeyEnabled = (user.Gem.ActiveGemsCount + user.BlackMarket.GetItemsCount(800)) < 3;
        }

        /// <summary>
        /// The construction and troop sending boosts, as plain boost rows.
        /// </summary>
        protected virtual void SetBoostItems(UserReadGuard user)
        {
            // These lists hold the boost row type itself, so they are set directly without
            // choosing a row type.
            ConstructionItemsCollection.Set(BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.BuyableItems));
            SendingTroopsBoostItemsCollection.Set(BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.BuyableItems));
        }

        /// <summary>
        /// The source of the auto-hide rows; SetAutoHideItems reads it.
        /// </summary>
        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadGuard user)
        {
            return BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.BuyableItems);
        }

        protected virtual void SetAutoHideItems(UserReadGuard user)
        {
            AutoHideItems.GetSetter(GetAutoHideItems(user)).Set<BlackMarketAutoHideItemContext>();
        }

        /// <summary>
        /// Listeners receive a key on every call. An invalid index, an empty group or an unlisted
        /// category sends an empty key.
        /// </summary>
        private void Notify()
        {
            if (_onCategoryChange == null)
                return;

            var descLocKey = string.Empty;
            // The key follows the first category of the shown group; other groups report an
            // empty key.
            if (TabIndex.Value >= 0 && TabIndex.Value < Links.Length && Links[TabIndex.Value].Datas.Length > 0)
            {
                // Example: if tab 2's group starts with Boosts, the acceleration description key
                // is sent. A group starting with Teleports sends the VIP items description key.
                switch (Links[TabIndex.Value].Datas[0])
                {
                    case Categories.InventoryKeys:
                    case Categories.Artefacts:
                        descLocKey = "forms-blackMarket-artifacts-description";
                        break;
                    case Categories.VipItems:
                    case Categories.VipActivators:
                        descLocKey = "forms-blackMarket-tabDescription-items-paragon";
                        break;
                    case Categories.Boosts:
                        descLocKey = "forms-blackMarket-items-accelerationItemDescription";
                        break;
                    case Categories.Teleports:
                        descLocKey = "forms-blackMarket-items-vipItemsDescription";
                        break;
                }
            }

            _onCategoryChange(descLocKey);
        }
    }
}
