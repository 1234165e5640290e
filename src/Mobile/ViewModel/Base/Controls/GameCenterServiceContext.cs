using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class GameCenterServiceContext : SimpleContext
    {
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly BoolProperty IsAuthenticated = new BoolProperty();

        /// <summary>
        /// Empty override, so enabling does not run the base implementation.
        /// </summary>
        protected override void OnEnabled()
        {
        }

        public void Login()
        {
            // Skipped unless IsAvailable is true.
            if(IsAvailable)
                AppModel.Social.GameCenter.Login();
        }
        
        public void ShowAchievements()
        {
            AppModel.Social.GameCenter.ShowAchievements();
        }
    }
}
