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
        /// Only IsAuthenticated is refreshed here.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            IsAuthenticated.Set(AppModel.Social.GameCenter.IsAuthenticated);
        }

        public void Login()

        {
            // Login is skipped unless IsAvailable is true, while ShowAchievements has no such
            // check.
            if(IsAvailable)
                AppModel.Social.GameCenter.Login();
        }


        public void ShowAchievements()
        {
            AppModel.Social.GameCenter.ShowAchievements();
        }
    }
}
