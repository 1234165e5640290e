/*
 * Shows the VIP level-up popup when the player's VIP level changes, or once after sign-in when the
 * model flags a level-up. Initialize records whether the VIP feature is enabled and the starting
 * level. Subscribe and Refresh do nothing when the feature is disabled. Refresh compares the
 * stored level with the current one on each call.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class MainSceneVipContext : RefreshableContext
    {
        private int _currentLevel;

        private bool _openedVipLevelPopupAfterSignIn;
        private bool _enabled;

        public MainSceneVipContext()
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            _enabled = AppModel.Settings.Features.Vip.IsEnabled(user);
            _currentLevel = user.Vip.VipLevel;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (_enabled)
            {
                Subscriber.Enable(user.Vip.VipLevelChanged);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (!_enabled)
            {
                return;
            }

            // The stored level is updated before the CanShowVipLevelUp check. For example, a
            // change from 3 to 4 that the check blocks is not shown later, because the next
            // refresh at level 4 sees no change.
            var prevLevel = _currentLevel;
            _currentLevel = user.Vip.VipLevel;

            if (!CanShowVipLevelUp(user))
            {
                return;
            }

            if (!user.Vip.LevelUpOnSignIn && prevLevel == _currentLevel)
            {
                return;
            }

            // Clearing the flag limits the sign-in popup to one showing. After that, only a real
            // level change opens it.
            if (user.Vip.LevelUpOnSignIn)
            {
                user.Vip.LevelUpOnSignIn = false;
            }

            AppViewModel.Alerts.OpenSync(PopupType.VipLevelUpPopup, StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel));
        }

        protected virtual bool CanShowVipLevelUp(UserReadGuard user)
        {
            return true;
        }
    }
}
