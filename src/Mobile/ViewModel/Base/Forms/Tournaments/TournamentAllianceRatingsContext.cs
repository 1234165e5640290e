/*
 * Drives the alliance tournament ratings tab: a league dropdown, the alliance top for the chosen
 * league, the league prizes, a name search and an own-alliance toggle. Set stores the quest
 * reference and the user's own league and marks the context dirty. Refresh then starts two server
 * commands, one for the rating top and one for the prize scale, and exits early until both have
 * finished. Their callbacks set shared flags and call MarkAsDirty, so a later Refresh builds
 * RatingList from the cached items and prizes. Dropdown selection, the search and the own-alliance
 * toggle all work by marking dirty and letting Refresh rebuild the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Ratings.Tournaments;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class TournamentAllianceRatingsContext : RefreshableContext, ITournamentTabContext
	{
		public readonly ContextList<AllianceRatingItemContext> RatingList = new ContextList<AllianceRatingItemContext>();
		public readonly StringProperty LeagueName = new StringProperty();
		public readonly StringProperty PlaceInRating = new StringProperty();
		public readonly StringProperty SearchText = new StringProperty();
		public readonly BoolProperty NoRatingsMessage = new BoolProperty();
		public readonly BoolProperty ShowMyAllianceButton = new BoolProperty();
		public readonly BoolProperty IsOwnAllianceShown = new BoolProperty();
		public readonly DropDownContext LeagueDropDown = new DropDownContext();
		public readonly IntProperty SelectedIndex = new IntProperty();
		public readonly BoolProperty ResetVloc = new BoolProperty();

		/// <summary>
		/// The search string last applied, compared with SearchText so an unchanged search does
		/// nothing.
		/// </summary>
		private string _searchString = string.Empty;
		private bool _searchInProgress;
		private bool _ratingsLoaded;
		private bool _prizeLoadingInProgress;
		/// <summary>
		/// Dropdown index of the user's own alliance league, used to jump back to it.
		/// </summary>
		private int _allianceLeagueIdInList;
		/// <summary>
		/// Reset to -1 in OnEnabled, so the first Refresh sees any other dropdown index as a league
		/// change and reloads.
		/// </summary>
		private int _currentLeagueIndex;
		/// <summary>
		/// Top size of the user's own league, which ShowMyAllianceRating needs before it can turn
		/// the toggle on.
		/// </summary>
		private int _userLeagueTopCount;
		private BonusScale _leagueBonuses;
		private UserRef<QuestState> _questStateRef;
		private List<RatingItem> _leagueRatingTopItems;

		/// <summary>
		/// League id as stored in the completion; dropdown index = id - 1.
		/// </summary>
		protected int AllianceLeagueOriginalId;
		protected bool IsLoading;

		public TournamentAllianceRatingsContext()
		{
		}

		/// <summary>
		/// Does nothing unless the quest and its tournament completion exist; otherwise the
		/// previous state stays.
		/// </summary>
		public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
		{
			if (questStateRef.IsNull) return;
			QuestState questState = questStateRef.Get(user);
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null) return;
			QuestCompletionTournament completion = user.Quests.GetCompletionByTournament(questState);
			if (completion == null) return;
			AllianceLeagueOriginalId = completion.AllianceLeague;
			_questStateRef = questStateRef;
			_allianceLeagueIdInList = GetGlobalMissionLeagueIdInList(AllianceLeagueOriginalId);
			_userLeagueTopCount = GetLeagueTopUsersAmount(quest.TournamentAllianceRatingBonuses, completion.AllianceLeague);
			LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _allianceLeagueIdInList, true, true);
			// The league name is left empty when the quest has group rating bonuses.
			LeagueName.Set(!quest.TournamentGroupRatingBonuses.IsNullOrEmpty() ? string.Empty : GlobalEventsHelper.GetGlobalMissionLeagueName(AllianceLeagueOriginalId));
			MarkAsDirtyAndResubscribe();
		}

		protected override void Initialize(UserReadGuard user)
		{
			LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _allianceLeagueIdInList, true, true);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			if (_questStateRef.IsNull) return;
			QuestState questState = _questStateRef.Get(user);
			// Refreshes whenever this particular quest state changes.
			Subscriber.Enable(user.Quests.QuestStateChanged, questState);
		}

		protected override void OnEnabled()
		{
			// Any dropdown selection only marks the context dirty; Refresh detects the new index
			// itself.
			LeagueDropDown.OnItemSelected += MarkAsDirty;
			_leagueBonuses = null;
			_currentLeagueIndex = -1;
			SearchText.Set(string.Empty);
			IsOwnAllianceShown.Set(false);
		}

		protected override void OnDisabled()
		{
			LeagueDropDown.OnItemSelected -= MarkAsDirty;
		}

		protected override void Refresh(UserReadGuard user)
		{
			if(_questStateRef.IsNull) return;
			QuestState questState = _questStateRef.Get(user);
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null) return;
			QuestCompletionTournament completion = user.Quests.GetCompletionByTournament(questState);
			if (completion == null) return;
			// A league change made while a rating request is running is picked up on a later
			// Refresh, once IsLoading has cleared.
			if (LeagueDropDown.Index != _currentLeagueIndex && !IsLoading)
			{
				_currentLeagueIndex = LeagueDropDown.Index;
				_ratingsLoaded = false;
			}
			// For example, dropdown index 0 becomes rating id 1.
			int ratingId = ConvertDropDownIndexIntoRatingId(_currentLeagueIndex);
			int top = GetLeagueTopUsersAmount(quest.TournamentAllianceRatingBonuses, ratingId);
			if (!_ratingsLoaded && !IsLoading)
			{
				UpdateRatingsTop(top, ratingId, questState.PrototypeId);
				// A prize request already in flight is not started a second time.
				if (!_prizeLoadingInProgress)
				{
					UpdateLeaguePrizes(questState.PrototypeId, quest, ratingId);
				}
			}
			// Waits for both requests to finish; their callbacks call MarkAsDirty so that Refresh
			// runs again.
			if (_prizeLoadingInProgress) return;
			if (!_ratingsLoaded) return;
			// With the own-alliance toggle on and the league inside the top, the dropdown switches
			// back to the user's league.
			if (IsOwnAllianceShown && TournamentHelper.CheckLeagueInRatingTop(completion, top))
			{
				LeagueDropDown.SetIndex(_allianceLeagueIdInList);
			}
			LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(AllianceLeagueOriginalId));
			PlaceInRating.Set(TournamentHelper.GetLeaguePlaceInRatingString(completion));
			ShowMyAllianceButton.Set(user.Alliance.HasAlliance);
			RatingList.Set(user, TournamentHelper.GetTournamentAllianceRatingList(user, _leagueRatingTopItems, _leagueBonuses, SearchText.Value, IsOwnAllianceShown));
			// Flipped on every filled refresh so its value always changes and bound views get
			// notified.
			ResetVloc.Set(!ResetVloc);
			if (!string.IsNullOrEmpty(SearchText.Value))
			{
				// A search that matches nothing shows a message and clears the search text.
				if (RatingList == null || RatingList.Count == 0)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("popups-requestReturnNothingPopup-requestIsEmpty"), DialogResult.Ok, true);
					SearchText.Set(string.Empty);
				}
			}
		}

		/// <summary>
		/// IfStarting and IfFinished bracket the in-progress flag. On success, the prize scale for
		/// the given league is read from AppModel.Ratings and a refresh is requested.
		/// </summary>
		private void UpdateLeaguePrizes(int prototypeId, Quest quest, int leagueId)
		{
			new GetTournamentRatingBonusesCmd(prototypeId)
				.IfStarting(cmd => 
				{
					_prizeLoadingInProgress = true;
				})
				.IfFinished(cmd =>
				{
					_prizeLoadingInProgress = false;
				})
				.IfOk(cmd => 
				{
					_leagueBonuses = AppModel.Ratings.GetTournamentAlliancePrize(prototypeId, leagueId, TournamentHelper.IsAllianceFlagTournament(quest));
					_prizeLoadingInProgress = false;
					MarkAsDirty();
				})
				.Execute();
		}

		private void UpdateRatingsTop(int count, int leagueId, int prototypeId)
		{
			new GetAlliancesTournamentRatingCmd(leagueId, count, prototypeId)
				.IfStarting(cmd =>
				{
					// The UI stays blocked by the waiting view until the command finishes.
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
					IsLoading = true;
				})
				.IfFinished(cmd =>
				{
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
					IsLoading = false;
				})
				.IfOk(cmd =>
				{
					GetAlliancesTournamentRatingCmd ratingCmd = (GetAlliancesTournamentRatingCmd)cmd;
					// If the response has no tops, _ratingsLoaded stays false and a later Refresh
					// requests the data again.
					if (ratingCmd?.Response?.Dto?.Tops == null) return;
					// The server response is keyed by rating type, so the league is first mapped
					// to its alliance rating id.
					int ratingType = (int)AppModel.Ratings.GetAllianceLeagueRatingId(prototypeId, leagueId);
					_leagueRatingTopItems = GetLeagueratingTop(ratingCmd.Response.Dto.Tops, ratingType);
					_ratingsLoaded = true;
					OnRatingLoaded(_leagueRatingTopItems, prototypeId);
				})
				.Execute();
		}

		protected virtual void OnRatingLoaded(List<RatingItem> ratingItems, int prototypeId)
		{
			MarkAsDirty();
		}

		/// <summary>
		/// The bonus list is indexed by league id minus one, and the top size is the last key of
		/// that league's scale. For example, league 2 uses index 1; if its keys are 1, 3, 10 the
		/// result is 10. Out-of-range ids give 0.
		/// </summary>
		protected virtual int GetLeagueTopUsersAmount(List<BonusScale> leaguesRatingsBonuses, int leagueId)
		{
			int index = leagueId - 1;
			if (leaguesRatingsBonuses == null || leaguesRatingsBonuses.Count <= index || index < 0) return 0;
			IList<long> totals = leaguesRatingsBonuses[index].Items.Keys;
			return (int)totals[totals.Count-1];
		}

		protected virtual int GetGlobalMissionLeagueIdInList(int leagueId)
		{
			int index = leagueId - 1;
			// League 1 maps to index 0; ids outside the league name list fall back to 0.
			return (index >= 0 && index < GlobalEventsHelper.LeaguesNames.Length) ? index: 0;
		}

		protected virtual int ConvertDropDownIndexIntoRatingId(int val)
		{
			return val + 1;
		}

		private static List<RatingItem> GetLeagueratingTop(Dictionary<long, RatingTop> tops, int ratingType)
		{
			if (tops == null) return null;
			RatingTop top;
			// Returns null when there are no tops or none for this rating type.
			return tops.TryGetValue(ratingType, out top)? top.Items : null;
		}

		private void ResetSearchFlags()
		{
			SelectedIndex.Set(0);
			_searchInProgress = false;
			_searchString = string.Empty;
		}

		/// <summary>
		/// The completion is read under a read guard that is disposed before MarkAsDirty is called.
		/// Turning the toggle on requires the league to be within the user's league top; turning it
		/// off is always allowed.
		/// </summary>
		public void ShowMyAllianceRating()
		{
			QuestCompletionTournament completion;
			using (UserReadGuard user = AppModel.ReadUser())
			{
				QuestState questState = _questStateRef.Get(user);
				if (questState == null) return;
				completion = user.Quests.GetCompletionByTournament(questState);
				if (completion == null) return;
			}
			if (!IsOwnAllianceShown && !TournamentHelper.CheckLeagueInRatingTop(completion, _userLeagueTopCount)) return;
			IsOwnAllianceShown.Set(!IsOwnAllianceShown.Value);
			MarkAsDirty();
		}

		/// <summary>
		/// This only records the search state; the filtering itself happens in Refresh through
		/// SearchText.Value.
		/// </summary>
		public void OnAllianceSearch()
		{
			if (SearchText.Value == _searchString) return;
			if (string.IsNullOrEmpty(SearchText.Value))
			{
				// Clearing the text empties the list only when a search was active.
				if (!_searchInProgress) return;
				RatingList.Clear();
				ResetSearchFlags();
				MarkAsDirty();
				return;
			}
			ResetSearchFlags();
			_searchString = SearchText.Value;
			_searchInProgress = true;
			MarkAsDirty();
		}
	}
}
