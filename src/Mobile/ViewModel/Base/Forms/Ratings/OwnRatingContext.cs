/*
 * The form showing one user's own ratings, with a period drop-down. The form's State carries the
 * user id and period. Initialize fills the title, the drop-down and the ratings sub-context from
 * that State. A period change writes into State and marks the form dirty. Refresh then passes the
 * stored period to the sub-context and the drop-down.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class OwnRatingContext : FormContext<OwnRatingContext.State>
	{
		public readonly RatingsDropDownContext RatingPeriodDropDownItems = new RatingsDropDownContext();
		public readonly OwnRatingSimpleContext RatingSimpleContext = new OwnRatingSimpleContext();

		public OwnRatingContext ()
		{
		}
		
		protected override void Initialize (UserReadGuard user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms_RaitingForm_myRatingTitle"));
			CheckEmptyState();
			RatingPeriodDropDownItems.Set(CurrentState.Period, true);
			RatingSimpleContext.Set(CurrentState.UserId, CurrentState.Period);
		}
		
		protected override void OnEnabled ()
		{
			RatingPeriodDropDownItems.OnItemSelected += RatingPeriodChanged;
		}
		
		protected override void OnDisabled ()
		{
			RatingPeriodDropDownItems.OnItemSelected -= RatingPeriodChanged;
		}

		protected override void Refresh(UserReadGuard user)
		{
			CheckEmptyState();
			RatingSimpleContext.SetRatingsData(CurrentState.Period);
			RatingPeriodDropDownItems.SetPeriod(CurrentState.Period);
		}
		
		private void RatingPeriodChanged ()
		{
			CurrentState.Period = RatingPeriodDropDownItems.SelectedPeriod;
			// The period is only stored here. The reload goes through Refresh, which reads
			// CurrentState.Period.
			MarkAsDirty();
		}
		
		public void Share()
		{
			AppViewModel.Facebook.Share(ShareActionBuilder.Build(ShareActionBuilder.OGStoryType.PlaceInRanking));
		}
		
		public class State
		{
			/// <summary>
			/// -1 until a caller supplies a real user id.
			/// </summary>
			public long UserId = -1;
			public RatingPeriod Period = RatingPeriod.ThisWeek;
		}
	}
}
