/*
 * The ratings panel for one user. Set fetches that user's ratings from the server. When the fetch
 * succeeds, one row is built for each of four categories from the cached AppModel.Ratings for the
 * current period. Facebook sharing is enabled only for a last-week top-three place. Period changes
 * reuse the cache without a new request.
 */
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class OwnRatingSimpleContext : SimpleContext
	{
		/// <summary>
		/// Stored places below this value, that is 0, 1 or 2, count as a top-three finish.
		/// </summary>
		private const int MaxSharingPlace = 3;

		public readonly UserNoteContext UserNote = new UserNoteContext();
		public readonly ContextList<OwnRatingItemContext> OwnRatingItems = new ContextList<OwnRatingItemContext>();
		public readonly BoolProperty CanShareToFacebook = new BoolProperty();
		
		private long _userId;
		private RatingPeriod _period = RatingPeriod.ThisWeek;
		/// <summary>
		/// True between the start and the finish of the user-ratings request. It stops
		/// SetRatingsData from reading the cache before it is filled.
		/// </summary>
		private bool _commandExecuting;

		public OwnRatingSimpleContext ()
		{
		}

		public void Set (long userId, RatingPeriod period = RatingPeriod.ThisWeek)
		{
			_userId = userId;
			_period = period;
			UserNote.Set(userId);
			
			// The old rows and share state are cleared immediately, so nothing from a previous
			// user shows while the request runs.
			OwnRatingItems.Clear();
			CanShareToFacebook.Set(false);

			var getUserRatingCmd = new GetUserRatingsCmd(_userId);
			getUserRatingCmd
				.IfStarting(cmd => _commandExecuting = true)
				.IfOk (cmd => LoadCurrentPeriodRatings())
				.IfFinished(cmd => _commandExecuting = false)
				.Execute ();
		}
		
		public void SetRatingsData (RatingPeriod period)
		{
			// The same period is ignored, which avoids rebuilding identical rows.
			if (_period == period)
			{
				return;
			}
			
			_period = period;
			// During a request only the period is stored. The pending success callback builds the
			// rows for it.
			if (!_commandExecuting)
			{
				LoadCurrentPeriodRatings();
			}
		}
		
		private void LoadCurrentPeriodRatings ()
		{
			var items = new List<RatingItemParameters>();
			var userRatings = AppModel.Ratings[_userId, _period];
			
			// With no cached ratings for this user and period, the list is set empty.
			if (userRatings != null)
			{
				var attackerRating = new RatingItemParameters
				{
					RatingName = Localizer.Instance.Localize("controls-ratings-attackRatingDropDownItem"),
					Points = userRatings.AttackerRating.Points,
					Place = userRatings.AttackerRating.Place + 1,
					RatingType = (int)RatingType.UserAttacker,
					Period = _period
				};
				items.Add(attackerRating);
				
				var defenderRating = new RatingItemParameters
				{
					RatingName = Localizer.Instance.Localize("controls-ratings-defenseRatingDropDownItem"),
					Points = userRatings.DefenderRating.Points,
					Place = userRatings.DefenderRating.Place + 1,
					RatingType = (int)RatingType.UserDefender,
					Period = _period
				};
				items.Add(defenderRating);
				
				var robberRating = new RatingItemParameters
				{
					RatingName = Localizer.Instance.Localize("controls-ratings-robberyRatingDropDownItem"),
					Points = userRatings.RobberRating.Points,
					Place = userRatings.RobberRating.Place + 1,
					RatingType = (int)RatingType.UserRobber,
					Period = _period
				};
				items.Add(robberRating);
				
				var raidsRating = new RatingItemParameters
				{
					RatingName = Localizer.Instance.Localize("controls-ratings-raidsRatingDropDownItem"),
					Points = userRatings.RaidsRating.Points,
					Place = userRatings.RaidsRating.Place + 1,
					RatingType = (int)RatingType.UserRaids,
					Period = _period
				};
				items.Add(raidsRating);
				
				SetFacebookSharingStatus(userRatings);
			}
			OwnRatingItems.Set(items);
		}
		
		private void SetFacebookSharingStatus(UserRatings ratings)
		{
			// True if any of the four categories is in the top three.
			var ratingPlace = ratings.AttackerRating.Place < MaxSharingPlace ||
									ratings.DefenderRating.Place < MaxSharingPlace ||
									ratings.RaidsRating.Place < MaxSharingPlace ||
									ratings.RobberRating.Place < MaxSharingPlace;

			// Sharing also needs the feature flag, a connected Facebook session, and the LastWeek
			// period.
			var canShare = AppModel.Settings.Features.FbSharingEnabled
							&& AppViewModel.Facebook.IsConnected
							&& _period == RatingPeriod.LastWeek
							&& ratingPlace;
			
			CanShareToFacebook.Set(canShare);
		}
	}
}
