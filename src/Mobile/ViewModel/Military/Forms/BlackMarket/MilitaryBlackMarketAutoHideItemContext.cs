/*
 * Auto-hide black market item that decides whether using it may go ahead. TryGetAlert returns true
 * when the helper reports the effect as already active. Otherwise it allows use only with an
 * active bunker in the sector, and without one it shows a red localized message box before
 * returning false.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Common.Localization;
using static Assets.Core.ViewModel.AppViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    internal class MilitaryBlackMarketAutoHideItemContext : BlackMarketAutoHideItemContext
    {
        public MilitaryBlackMarketAutoHideItemContext()
        {
        }

        protected override bool TryGetAlert(UserReadGuard user)
        {
            // An already active effect passes without the bunker check.
            if (BlackMarketItemHelper.CheckIfActive(user))
            {
                return true;
            } else
            {
                var hasBuilding = user.Sector.HasActiveBunker();
                if (!hasBuilding) 
                {
                    // The user is told why the item cannot be used; the method still returns
                    // false.
                    var lowLvlMessage = Localizer.Instance.Localize("items-blackMarketItem-autoHide-lowLevel");
                    Dialogs.OpenMessageBox(lowLvlMessage, DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                }
                return hasBuilding;
            }
        }
    }
}
