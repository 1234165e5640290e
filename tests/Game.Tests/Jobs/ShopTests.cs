using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.Views.Base.Controls;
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
    }
}
