/*
 * Reads Game Center availability each time the context is enabled and forwards login and
 * achievements requests to the service.
 */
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
        /// IsAvailable follows the service's flag, which the level-up manager sets from level 3 on.
        /// </summary>
        protected override void OnEnabled()
        {
            IsAvailable.Set(AppModel.Social.GameCenter.IsAvaliable);
        }

        public void Login()
        {
            // Checks the flag read at enable time; availability changes after that are not seen
            // until the context is enabled again.
            if(IsAvailable)
                AppModel.Social.GameCenter.Login();
        }
        
        public void ShowAchievements()
        {
            AppModel.Social.GameCenter.ShowAchievements();
        }
    }
}
