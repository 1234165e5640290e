/*
 * Builds the resources tab of the black market. It fills the kit, boost, construction-block and
 * construction-kit lists from BlackMarketItemsProvider, then shows how many limited resource kits
 * the user may still buy today. Once the daily count equals the level-based cap, that text becomes
 * a countdown to the next server UTC day. Refresh always loads the lists before setting that text.
 * Subscribe turns on normalized ticks only while the cap is hit, and RefreshOnNormalized puts the
 * remaining-kits text back once the countdown is over. Tab changes and accepted categories raise
 * OnCategoryChange with a tab description key, and the extended subclass adds upgrade items and a
 * default three-group layout.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket {
    public class BlackMarketResourcesContext : MultiTabContext<Categories>, BlackMarketBaseContext.IBMTabContext {
        /// <summary>
        /// Backing delegate for OnCategoryChange; Notify returns early while it is null, so raising
        /// with no handlers does nothing.
        /// </summary>
        private Action<string> _onCategoryChange;
        public event Action<string> OnCategoryChange { add { _onCategoryChange += value; } remove { _onCategoryChange -= value; } }

        #region Contexts

        public readonly ContextList<BlackMarketConstructionBlocksContext> ConstructionBlocks = new ContextList<BlackMarketConstructionBlocksContext>();
        public readonly ContextList<BlackMarketConstructionItemsContext> ConstructionItemsKitCollection = new ContextList<BlackMarketConstructionItemsContext>();
        public readonly ContextList<BlackMarketResourceBoostContext> ResourceAccelerationCollection = new ContextList<BlackMarketResourceBoostContext>();
        public readonly ContextList<BlackMarketConsumptionBoostItemContext> ConsumptionBoostsCollection = new ContextList<BlackMarketConsumptionBoostItemContext>();

        /// <summary>
        /// These three lists share one item context type, and LoadMainResources fills each one with
        /// the kits for a single resource type.
        /// </summary>
        public readonly ContextList<BlackMarketResourcesItemsContext> UraniumKitCollection = new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketResourcesItemsContext> TitaniteKitCollection = new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketResourcesItemsContext> MoneyKitCollection = new ContextList<BlackMarketResourcesItemsContext>();

        public readonly BoolProperty ShowConstructionBlocks = new BoolProperty();
        /// <summary>
        /// The same property holds either the remaining-kits text or the countdown text, whichever
        /// SetParameters or RefreshOnNormalized last wrote.
        /// </summary>
        public readonly StringProperty AvailableResourceKitsAmount = new StringProperty();
        #endregion

        #region MultiTabContext<Categories> implementation
        public BlackMarketResourcesContext(params GroupLink[] groups) : base(groups) {
        }

        /// <summary>
        /// The description is pushed only when the base class accepted the category; a rejected
        /// category changes nothing and raises nothing.
        /// </summary>
        public override bool TrySetData(Categories cat) {
            var res = base.TrySetData(cat);
            if (res) {
                Notify();
            }
            return res;
        }

        protected override void Initialize(UserReadGuard user) {
            // Tab switches made through TabIndex also refresh the description, not only switches
            // made through TrySetData.
            TabIndex.OnChange += Notify;
        }

        protected override void Subscribe(UserReadGuard user) {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            var limit = GetLimit(user);
            // Ticking is enabled only when the bought count exactly equals the cap. When no limit
            // entry matches the user's level, ticking is never enabled.
            if (limit != null && user.BlackMarket.BoughtLimitedResourceItemsCount == limit.MaxKitsBoughtPerDay) {
                Subscriber.EnableOnNormalized();
            }
            // Changes to the purchase limits also trigger this context's update cycle, so the text
            // follows a new cap.
            Subscriber.Enable(user.BlackMarket.ResourcePacksLimitChanged);
        }

        protected override void Refresh(UserReadGuard user) {
            // Lists are loaded before SetParameters, which only writes the limit text and the
            // construction-blocks flag.
            LoadData(user);
            SetParameters(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user) {
            // When the countdown reaches or passes zero, ticking stops and the remaining-kits text
            // comes back.
            if (GetLeftTimeToUnlockBuying(user) <= TimeSpan.Zero) {
                Subscriber.DisableOnNormalized();
                ShowResKitBuyingLimit(user, GetLimit(user));
            } else {
                ShowLeftTimeToUnlockBuing(user);
            }
        }
        #endregion

        #region Logic
        protected virtual void LoadData(UserReadGuard user) {
            LoadMainResources(user);
            ResourceAccelerationCollection.Set(BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.BuyableItems));
            ConsumptionBoostsCollection.Set(BlackMarketItemsProvider.GetConsumptionBoostItems(user, BlackMarketItemsProvider.State.BuyableItems));
            ConstructionBlocks.Set(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.BuyableItems));
            // Construction item kits come from the same kit factory as the uranium, titanite and
            // money kits.
            ConstructionItemsKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.ConstructionItems));
        }

        /// <summary>
        /// Virtual so a subclass can change which main resource kits are shown.
        /// </summary>
        protected virtual void LoadMainResources(UserReadGuard user) {
            UraniumKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Uranium));
            TitaniteKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Titanite));
            MoneyKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Money));
        }

        protected void SetParameters(UserReadGuard user) {
            var limit = GetLimit(user);
            // With no matching limit entry, the method returns before ShowConstructionBlocks is
            // set, so both the text and the flag keep their old values.
            if (limit == null) {
                return;
            }
            if (user.BlackMarket.BoughtLimitedResourceItemsCount == limit.MaxKitsBoughtPerDay) {
                ShowLeftTimeToUnlockBuing(user);
            } else {
                ShowResKitBuyingLimit(user, limit);
            }
            ShowConstructionBlocks.Set(user.Invitation.IsMaxConstructionBlocks());
        }

        private static ResourcesKitLimit GetLimit(UserReadGuard user) {
            // Takes the first entry whose UpperUserLevel is at or above the user's level, so list
            // order matters. With entries ordered 10, 20, 30, a level-15 user gets the 20 entry,
            // and a level-31 user gets null.
            return StaticData.Current.ResourcesKitsLimits.FirstOrDefault(l => user.Experience.Level <= l.UpperUserLevel);
        }

        private void ShowResKitBuyingLimit(UserReadGuard user, ResourcesKitLimit limit = null) {
            if (limit == null) {
                return;
            }
            // Example: a cap of 5 with 3 kits bought shows the buying-limit label followed by 2.
            AvailableResourceKitsAmount.Set( string.Format("{0} {1}",
                Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingLimit"),
                limit.MaxKitsBoughtPerDay - user.BlackMarket.BoughtLimitedResourceItemsCount )
            );
        }

        private void ShowLeftTimeToUnlockBuing(UserReadGuard user) {
            AvailableResourceKitsAmount.Set(string.Format("{0} {1}",
            Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingAvailableIn"),
            FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false, false, false)));
        }

        private static TimeSpan GetLeftTimeToUnlockBuying(UserReadGuard user) {
            // Start of the next UTC day by the server clock, minus the user's normalization time.
            // If both read 22:30, the result is 1 hour 30 minutes. A zero or negative value means
            // buying is open again.
            var nextDayBeginningTime = AppModel.ServerTime.UtcNow.Date.AddDays(1);
            return nextDayBeginningTime - user.Normalization.Time;
        }
        #endregion

        #region Notifications
        private void Notify() {
            if (_onCategoryChange == null) {
                return;
            }

            var descLocKey = string.Empty;
            // Indices 0 to 2 map to the resources, boosts and misc descriptions. Any other index
            // leaves the key as string.Empty, which is still passed to the handlers.
            switch (TabIndex.Value) {
            case 0:
                descLocKey = "forms-blackMarket-tabDescription-resources-resources";
                break;
            case 1:
                descLocKey = "forms-blackMarket-tabDescription-resources-boosts";
                break;
            case 2:
                descLocKey = "forms-blackMarket-tabDescription-resources-misc";
                break;
            }

            _onCategoryChange(descLocKey);
        }
        #endregion
    }
    
    /// <summary>
    /// Adds an upgrade-items list on top of the base resources tab, plus a parameterless
    /// constructor with a fixed tab grouping.
    /// </summary>
    public class BlackMarketResourcesExtendedContext : BlackMarketResourcesContext {

        public readonly ContextList<MiscItems.BlackMarketUpgradeItemContext> UpgradeItems = new ContextList<MiscItems.BlackMarketUpgradeItemContext>();

        #region BlackMarketBaseContext<Categories, ITabsStatus> implementation

        public BlackMarketResourcesExtendedContext(params GroupLink[] groups) : base(groups) {
        }

        /// <summary>
        /// Three groups: resource kits, resource acceleration, then upgrades with construction
        /// blocks and items. They are listed in the same order as the three description keys in
        /// Notify.
        /// </summary>
        public BlackMarketResourcesExtendedContext() : base(
                new GroupLink(Categories.UraniumKits, Categories.TitaniteKits, Categories.MoneyKits),
                new GroupLink(Categories.ResourceAcceleration),
                new GroupLink(Categories.UpgradeItems, Categories.ConstructionBlocks, Categories.ConstructionItems)) {
        }

        protected override void LoadData(UserReadGuard user) {
            base.LoadData(user);
            // Upgrade items use the AllItems state, whereas every base list uses BuyableItems.
            UpgradeItems.Set(BlackMarketItemsProvider.GetSpecialItems(user, BlackMarketItemsProvider.State.AllItems));
        }

        #endregion
    }

}
