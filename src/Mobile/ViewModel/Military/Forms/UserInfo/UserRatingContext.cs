/*
 * Shows the current user's rating for a period chosen from a drop-down, and lets the user share
 * their ranking on Facebook.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
    public class UserRatingContext : SimpleContext
    {
        public readonly RatingsDropDownContext RatingPeriodDropDownItems = new RatingsDropDownContext();
        public readonly OwnRatingSimpleContext RatingSimpleContext = new OwnRatingSimpleContext();

        public void Set(State data)
        {
            // The drop-down and the rating are set to the same period, so they match.
            RatingPeriodDropDownItems.Set(data.RatingPeriod);
            RatingSimpleContext.Set(AppModel.UserId, data.RatingPeriod);
        }

        protected override void OnEnabled()
        {
            // Period changes are followed only while the context is enabled; OnDisabled removes
            // the handler again.
            RatingPeriodDropDownItems.OnItemSelected += RatingPeriodChanged;
        }

        protected override void OnDisabled()
        {
            RatingPeriodDropDownItems.OnItemSelected -= RatingPeriodChanged;
        }

        private void RatingPeriodChanged()
        {
            // Reloads the user's rating for the newly selected period.
            RatingSimpleContext.Set(AppModel.UserId, RatingPeriodDropDownItems.SelectedPeriod);
        }

        public void Share()
        {
            // Shares a place-in-ranking story through the app's Facebook view model.
            AppViewModel.Facebook.Share(ShareActionBuilder.Build(ShareActionBuilder.OGStoryType.PlaceInRanking));
        }

        public class State
        {
            public RatingPeriod RatingPeriod;
        }
    }
}
