/*
 * Builds the Stormfall items tab of the black market from four category groups and fills it with
 * buyable item lists from the items provider. A text event tells listeners which description fits
 * the current tab. Notify is driven both by tab index changes and by successful category
 * selection, and it raises OnCategoryChange with a localization key.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.BlackMarket
{
    public class StormfallItemsTabContext : ItemsTabContext
    {
        private const Categories DefaultCat = Categories.VipItems;
        public readonly BlackMarketHeroContext HeroItems = new BlackMarketHeroContext();
        public readonly ContextList<BlackMarketVipItemContext> SpecialItems = new ContextList<BlackMarketVipItemContext>();

        /// <summary>
        /// Carries a localization key; Notify does nothing while no handler is attached.
        /// </summary>
        public event Action<string> OnCategoryChange;

        public StormfallItemsTabContext() :
            base(new GroupLink(Categories.InventoryKeys, Categories.Artefacts, Categories.SpecialItems),
                 new GroupLink(Categories.VipItems),
                 new GroupLink(Categories.Boosts),
                 new GroupLink(Categories.Teleports, Categories.ArmyPowerBoosts, Categories.GemChests, Categories.GemRemovals, Categories.Skins,
                               Categories.ReturnArmyItem, Categories.UnitsAutoHideItem, Categories.MiscItems, Categories.ResetDailyItem, Categories.NewLocationsItem))
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            // Each tab index change sends the description text again.
            TabIndex.OnChange += Notify;
        }

        protected override void LoadData(UserReadGuard user)
        {
            SpecialItems.Set(BlackMarketItemsProvider.GetVipItems(user, BlackMarketItemsProvider.State.BuyableItems));
            ConstructionItemsCollection.Set(BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.BuyableItems));
            SendingTroopsBoostItemsCollection.Set(BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.BuyableItems));
            Skins.Set(user, Core.Model.Gameplay.Static.StaticData.Current.SectorSkinTypes);
            // Enabled only while active gems plus owned items counted under 800 stay below 3; for
            // example, 2 active gems and 1 such item give 3, which disables it.
            SlotKeyEnabled = (user.Gem.ActiveGemsCount + user.BlackMarket.GetItemsCount(800)) < 3;
        }

        public override bool TrySetData(Categories cat)
        {
            // With the inventory feature off, Artefacts and InventoryKeys are redirected to
            // VipItems before the base selects data, so Artefacts becomes VipItems.
            bool isArtefactCat = !Core.Model.AppModel.Settings.Features.Inventory.Enabled && (cat == Categories.Artefacts || cat == Categories.InventoryKeys);
            var setData = base.TrySetData(isArtefactCat ? Categories.VipItems : cat);
            // Listeners are told only when the base accepted the category.
            if (setData)
                Notify();
            return setData;
        }

        private void Notify()
        {
            if (OnCategoryChange == null)
                return;

            var txt = string.Empty;
            // Tab values 0 to 3 each choose a key; any other value sends an empty string.
            switch (TabIndex.Value)
            {
                case 0:
                    txt = "forms-blackMarket-artifacts-description";
                    break;
                case 1:
                    txt = "forms-blackMarket-tabDescription-items-paragon";
                    break;
                case 2:
                    txt = "forms-blackMarket-items-accelerationItemDescription";
                    break;
                case 3:
                    txt = "forms-blackMarket-items-vipItemsDescription";
                    break;
            }

            OnCategoryChange(txt);
        }
    }
}
