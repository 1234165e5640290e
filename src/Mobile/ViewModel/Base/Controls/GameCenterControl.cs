/*
 * Exposes Game Center availability and sign-in state as bindable flags refreshed from
 * AppModel.Social.GameCenter, and forwards login and achievements requests to that service.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class GameCenterControl : RefreshableContext
    {
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly BoolProperty IsAuthenticated = new BoolProperty();

        /// <summary>
        /// IsAvailable follows the service's flag, which the level-up manager sets from level 3 on.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            IsAvailable.Set(AppModel.Social.GameCenter.IsAvaliable);
            IsAuthenticated.Set(AppModel.Social.GameCenter.IsAuthenticated);
        }

        public void Login()

        {
            // Uses the value from the last Refresh, so login is skipped until a refresh has seen
            // the service as available.
            if(IsAvailable)
                AppModel.Social.GameCenter.Login();
        }


        public void ShowAchievements()
        {
            // Not gated on IsAvailable, unlike Login.
            AppModel.Social.GameCenter.ShowAchievements();
        }
    }
}
