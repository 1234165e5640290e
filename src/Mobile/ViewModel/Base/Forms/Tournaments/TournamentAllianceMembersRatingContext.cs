/*
 * Shows the member ratings of the user's alliance for a tournament quest. `Set` stores the quest
 * reference and prototype id, fills the sort drop-down and resubscribes. `Refresh` discards the
 * loaded rating when the sort choice changes and no load is running. It then requests the alliance
 * users' rating from the server. A successful request flags the rating as loaded and marks the
 * context dirty, so the next refresh builds the list from `AppModel.Ratings`, sorts it by the
 * chosen `SortType` and numbers the items. `OnShowUser` toggles a find-me mode passed to the list
 * builder.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using JetBrains.Annotations;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class TournamentAllianceMembersRatingContext : RefreshableContext, ITournamentTabContext
	{
		/// <summary>
		/// `Refresh` casts the drop-down index to this enum, so its order must match
		/// `AllianceMissionsHelper.SortingListStrings`.
		/// </summary>
		public enum SortType
		{
			Points,
			Rank,
			Level,
			Name
		}

		public readonly StringProperty ButtonText = new StringProperty();
		public readonly BoolProperty ShowMyButtonVisibility = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		/// <summary>
		/// Flipped each time the list is rebuilt; the change itself is the signal, not the value.
		/// </summary>
		public readonly BoolProperty ResetVloc = new BoolProperty();

		public readonly DropDownContext MembersDropDown = new DropDownContext();
		public readonly ContextList<AllianceMissionRatingItemContext> Members = new ContextList<AllianceMissionRatingItemContext>();

		private int _lastSorting = 0;
		private bool _findMeRequested;
		private int _questPrototypeId;
		/// <summary>
		/// Set only by a successful rating command and cleared when the sort choice changes.
		/// </summary>
		private bool _ratingsLoaded;
		private UserRef<QuestState> _questStateRef;

		public TournamentAllianceMembersRatingContext()
		{ }

		public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
		{
			if (questStateRef.IsNull)
			{ return; }

			_questStateRef = questStateRef;
			var questState = questStateRef.Get(user);
			_questPrototypeId = questState.PrototypeId;
			MembersDropDown.Set(AllianceMissionsHelper.SortingListStrings, 0, true, true);

			MarkAsDirtyAndResubscribe();
		}

		protected override void OnEnabled()
		{
			//requeres because tabsContext pre-init this context before assigning standart events
			MembersDropDown.OnItemSelected += MarkAsDirty;

			// -1 never equals a drop-down index, so the first refresh after enabling reloads the
			// rating.
			_lastSorting = -1;
			_findMeRequested = false;

			ButtonText.Set(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-showMeInRating"));
		}

		protected override void OnDisabled()
		{
			// Pairs with the `OnEnabled` subscription so repeated enable cycles don't stack
			// handlers.
			MembersDropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			if (_questStateRef.IsNull)
			{ return; }

			Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
		}

		protected override void Refresh(UserReadGuard user)
		{
			// While the alliance is loading or no quest is set, the current list is left as is.
			if (user.Alliance.IsLoading  || 
				_questStateRef.IsNull)
			{ return; }

			var questData = _questStateRef.Get(user);

			if (questData.Completions == null ||
				questData.Completions[0].Tournament == null)
			{ return; }

			QuestCompletionTournament completion = questData.Completions[0].Tournament;

			if (MembersDropDown.Index != _lastSorting)
			{
				// A sort change during a load is deferred; the refresh after the load sees the
				// mismatch and reloads.
				if(!IsLoading)
				{
					_lastSorting = MembersDropDown.Index;
					_ratingsLoaded = false;
				}
			}

			if (!_ratingsLoaded && !IsLoading)
			{
				UpdateRatingsTop(user);
			}

			// Until a load succeeds the list is untouched; the command's `IfOk` marks the context
			// dirty to run this again.
			if (!_ratingsLoaded)
			{ return; }

			var customRatingList = GetRatingsList(user, completion);

			Members.SetComparer(Helpers.TournamentHelper.GetComparerAllianceRatingMembers((SortType)MembersDropDown.Index));
			Members.Set(customRatingList);
			// Each item's `Index` is its position in `Members` after `Set`.
			for (int i = 0; i < Members.Count; i++)
			{
				Members.List[i].Index = i;
			}
			ResetVloc.Set(!ResetVloc);

			// The show-me button appears only with a non-empty list and more than one alliance
			// member.
			ShowMyButtonVisibility.Set(customRatingList != null &&
									   customRatingList.Count > 0 && 
									   user.Alliance.Membership.Members.Count > 1);
		}

		private List<AllianceMissionRatingItemContext.Params> GetRatingsList([NotNull] UserReadGuard user,
																			 QuestCompletionTournament completion)
		{
			RatingTop ratingsTop = GetRatingTop(user);

			// Returns null when there is no rating, no item with positive points, or the alliance
			// has no overall points.
			if (ratingsTop == null || 
				ratingsTop.Items == null ||
				ratingsTop.Items.Count == 0 ||
				ratingsTop.Items.FirstOrDefault(i=> i.Points > 0) == null ||
				completion == null ||
				completion.AllianceOverallPoints <= 0)
			{ return null; }

			return Helpers.TournamentHelper.GetAllianceMembersRatingList(user, ratingsTop, _findMeRequested).ToList();
		}

		private RatingTop GetRatingTop([NotNull] UserReadGuard user)
		{
			if (user.Alliance == null)
			{ return null; }

			// The rating id comes from the quest prototype and alliance id, read for the all-time
			// period.
			var ratingId = (RatingType) AppModel.Ratings.GetAllianceUsersRatingId(_questPrototypeId, user.Alliance.Id);
			return AppModel.Ratings[RatingPeriod.AllTime, ratingId];
		}

		private void UpdateRatingsTop(UserReadGuard user)
		{
			if (user.Alliance == null || 
				user.Alliance.Membership == null || 
				user.Alliance.Membership.Members == null)
			{ return; }

			// Requests as many entries as the alliance has members.
			var cmd = new GetAlliancesUsersTournamentRatingCmd(user.Alliance.Membership.Members.Count, _questPrototypeId, user.Alliance.Id);
			cmd.IfStarting(cmd2 => { IsLoading.Set(true); })
				.IfFinished(cmd2 => { IsLoading.Set(false); })
				.IfOk(cmd2 =>
				{
					_ratingsLoaded = true;
					MarkAsDirty();
				})
				.Execute();
		}

		/// <summary>
		/// Each call flips find-me mode, swaps the button's localized label and marks the context
		/// dirty to rebuild the list.
		/// </summary>
		public void OnShowUser()
		{
			if(_findMeRequested)
			{
				ButtonText.Set(Localizer.Instance.Localize("forms-allianceMembersForm-showMe"));
				_findMeRequested = false;
				MarkAsDirty();
			}
			else
			{
				ButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-showAll"));
				_findMeRequested = true;
				MarkAsDirty();
			}
		}
	}
}
