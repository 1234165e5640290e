using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;
using Assets.Mobile.Views.Base.Controls;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Controls.MainScene;
using Assets.Mobile.Views.Military.Forms;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The shop's jobs as the Military program runs them, against the game server stand-in
    /// (stubs/GameServer/Areas/Shop.cs) and the store plugin's stand-in, which answers each
    /// purchase as not paid.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// The header's bank button opens the bank, which lists the store's products; a purchase
        /// ends in the code's own unpaid path (its error alert).
        /// </summary>
        [Fact]
        public void BankPurchaseEndsUnpaid() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var header = new GameObject("Header", typeof(HeaderResourcesView)).GetComponent<HeaderResourcesView>().Context;
            header.OnBank();
            session.Until(() => LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened) != null);
            var bank = LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened).Context;
            Assert.Equal(new[] { 500L, 1200L }, bank.BankItems.List.Select(i => i.Amount.Value));

            bank.BankItems.List[0].OnClickBuy();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ErrorPopup && p.IsOpened) != null);
            Assert.False(AppModel.Payments.HasPayments);
        }));

        /// <summary>
        /// The main navigation's black market lists its items; one bought is confirmed in the
        /// purchase confirmation, goes to the server and leaves its price, and the user owns it.
        /// </summary>
        [Fact]
        public void BlackMarketItemBoughtAfterConfirmation() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var items = OpenBlackMarketItems(session);
            Assert.Equal(2, items.ConstructionItemsCollection.Count);

            items.ConstructionItemsCollection.List[1].OnBuy();
            session.Frames(3);
            LoggedIn.Opened<PurchaseConfirmationPopup>(p => p.IsOpened).Context.OnOkClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.BuyItem"));
            session.Frames(10);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(50 - 30, user.Resources.Raw.GoldMoney);
                Assert.Equal(1, user.BlackMarket.GetItemsCount(102));
            }
            Assert.Empty(session.Errors);
        }));

        private static MilitaryItemsTabContext OpenBlackMarketItems(LoggedIn session)
        {
            new GameObject("Navigation", typeof(MilitaryMainNavigationView)).GetComponent<MilitaryMainNavigationView>().Context.OnShowBlackMarketClick();
            session.Until(() => LoggedIn.Opened<MilitaryBlackMarketForm>(f => f.IsOpened) != null);
            var market = LoggedIn.Opened<MilitaryBlackMarketForm>(f => f.IsOpened).Context;
            market.RootTabs.Tabs.TabIndex.Set(0);
            session.Frames(3);
            return (MilitaryItemsTabContext)market.RootTabs.Tabs.First();
        }
    }
}
