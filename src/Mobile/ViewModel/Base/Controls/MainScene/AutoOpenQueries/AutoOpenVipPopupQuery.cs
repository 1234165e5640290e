/*
 * Opens the VIP level-up popup at priority 2 when the user's VIP level rose on sign-in, passing
 * the static info for the current VIP level.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenVipPopupQuery : AutoOpenPopupQuery
    {
        public AutoOpenVipPopupQuery() : base(PopupType.VipLevelUpPopup, 2)
        {
        }

        protected override bool TryOpenImpl(UserReadGuard user)
        {
            if (user.Vip.LevelUpOnSignIn == false)
                return false;

            // Opens through Alerts.OpenSync rather than Popups. Its close is still seen, because
            // AutoFirstOpenContext also listens to Alerts.PopupChanged.
            AppViewModel.Alerts.OpenSync(PopupType.VipLevelUpPopup, StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel));
            return true;
        }
    }
}
