/*
 * Drives a tournament rating tab that shows either the personal top list (the user's league or
 * group) or the super league top list, loading data from the game server on demand. Set captures
 * the quest state and league details, then marks the context dirty. Refresh compares the league to
 * show with the last one requested, starts the rating command and, when none is running, the prize
 * command. It builds the list only once ratings have loaded and no prize request is in progress.
 * The command callbacks flip these flags and mark the context dirty again, so Refresh keeps
 * running until data arrives.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Ratings.Tournaments;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.SperLeague;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.User;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.UserGroups;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentPersonalRatingsContext : RefreshableContext, ITournamentTabContext
    {
        /// <summary>
        /// Rating types for the prototype's user leagues, indexed by drop-down position;
        /// GetSelectedRatingType reads it with bounds checks.
        /// </summary>
        private RatingType[] _leagueRatingIds;
        private RatingType? _leagueRatingType;
        /// <summary>
        /// _userLeagueIdInList is the drop-down index of the user's league, while
        /// _userLeagueOriginalId keeps the league id from the completion for the league name.
        /// </summary>
        private int _userLeagueIdInList;
        private int _userLeagueOriginalId;
        private int _questPrototypeId;
        /// <summary>
        /// League index that ratings were last requested for; OnEnabled resets it to -1, so a real
        /// index counts as a change on the next Refresh.
        /// </summary>
        private int _currentLeagueIndex;
        /// <summary>
        /// Top size asked for by the last rating request, also used as the bound when checking
        /// whether the user appears in the loaded top.
        /// </summary>
        private int _topUsersCount;
        private bool _isSuperRatingTab;
        /// <summary>
        /// _ratingsLoaded is set by the rating command's success callback and cleared on league or
        /// tab changes; _loadingInProgress spans the prize command from start to finish.
        /// </summary>
        private bool _ratingsLoaded;
        private bool _loadingInProgress;
        private BonusScale _leagueBonuses;
        private UserRef<QuestState> _questStateRef;
        private bool _isNewTournamentRatings;
        /// <summary>
        /// Set by ShowUserInRating and consumed by the next Refresh that builds the list, which
        /// then selects the user's row instead of the first.
        /// </summary>
        private bool _findMeRequested;

        public readonly StringProperty LeagueName = new StringProperty();

        public readonly StringProperty PlaceInRating = new StringProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly ContextList<TournamentUserRatingItemContext> RatingList = new ContextList<TournamentUserRatingItemContext>();
        public readonly DropDownContext LeagueDropDown = new DropDownContext();
        public readonly IntProperty SelectedIndex = new IntProperty();
        public readonly BoolProperty IsNewTournamentRatings = new BoolProperty();
        /// <summary>
        /// Toggled rather than set to a fixed value, so every call changes it.
        /// </summary>
        public readonly BoolProperty ResetVloc = new BoolProperty();

        public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            // Returns without touching earlier state when the reference is null or the first
            // completion has no tournament data.
            if (questStateRef.IsNull) return;

            var questState = questStateRef.Get(user);
            if (questState.Completions == null || questState.Completions[0].Tournament == null) return;

            var quest = user.Quests[questState.QuestId];
            var completion = questState.Completions[0].Tournament;

            // Stores a fresh reference that Subscribe, Refresh and ShowUserInRating resolve again
            // later.
            _questStateRef = UserRef.Make(user, questState);
            _questPrototypeId = questState.PrototypeId;
            _userLeagueOriginalId = completion.UserLeague;
            _userLeagueIdInList = GlobalEventsHelper.GetGlobalMissionLeagueIdInList(completion.UserLeague);
            _leagueRatingIds = AppModel.Ratings.GetUserLeagueRatingIds(questState.PrototypeId);
            _leagueRatingType = GetSelectedRatingType();
            // New-style ratings are used when the quest defines group rating bonuses; this flag
            // decides the league source, the command, the prize lookup and the rating top source
            // everywhere below.
            _isNewTournamentRatings = !EnumerableUtility.IsNullOrEmpty(quest.TournamentGroupRatingBonuses);
            IsNewTournamentRatings.Set(_isNewTournamentRatings);
            
            LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _userLeagueIdInList, true, true);
            if (!_isNewTournamentRatings) LeagueName.Set(GlobalEventsHelper.GetGlobalMissionLeagueName(_userLeagueOriginalId));
            MarkAsDirtyAndResubscribe();
        }

        /// <summary>
        /// Re-applies the drop-down items with the user's league preselected, using the index
        /// stored by Set.
        /// </summary>
        protected override void Initialize(UserReadGuard user)
        {
            LeagueDropDown.Set(GlobalEventsHelper.LeaguesNames, _userLeagueIdInList, true, true);
        }

        /// <summary>
        /// Selecting a drop-down item only marks the context dirty; Refresh then sees the new
        /// index. Cached prizes and the top size are dropped so they are reloaded.
        /// </summary>
        protected override void OnEnabled()
        {
            LeagueDropDown.OnItemSelected += MarkAsDirty;
            _leagueBonuses = null;
            _topUsersCount = 0;
            _currentLeagueIndex = -1;
        }

        /// <summary>
        /// Undoes the OnEnabled subscription, empties the list and flips ResetVloc.
        /// </summary>
        protected override void OnDisabled()
        {
            LeagueDropDown.OnItemSelected -= MarkAsDirty;
            RatingList.Clear();
            ResetVloc.Set(!ResetVloc);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (_questStateRef.IsNull) return;
            var questState = _questStateRef.Get(user);
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_questStateRef.IsNull) return;

            var questState = _questStateRef.Get(user);
            if (questState.Completions == null || questState.Completions[0].Tournament == null) return;

            var completion = questState.Completions[0].Tournament;
            var quest = user.Quests[questState.QuestId];
            if (quest == null) return;

            // New style follows the user's league from the completion, old style the drop-down.
            // Example: old style with drop-down index 2 and _currentLeagueIndex at -1 marks
            // ratings as not loaded.
            var currentIndex = _isNewTournamentRatings ? completion.UserLeague : LeagueDropDown.Index;
            // A league change is not taken while a rating request is running; after that request
            // finishes and marks the context dirty, the next Refresh sees the mismatch and
            // reloads.
            if (currentIndex != _currentLeagueIndex && !IsLoading)
            {
                _currentLeagueIndex = currentIndex;
                _ratingsLoaded = false;
            }

            // Ratings and prizes are requested together. A second prize request is skipped while
            // one is in flight, because _loadingInProgress is set when a request starts and
            // cleared when it finishes.
            if (!_ratingsLoaded && !IsLoading)
            {
                UpdateRatingsTop(quest, completion);
                if (!_loadingInProgress)
                {
                    UpdateLeaguePrizes(questState.PrototypeId, completion);
                }
            }

            // Waits for both loads; the success callbacks mark the context dirty, which brings
            // execution back here.
            if (_loadingInProgress || !_ratingsLoaded) return;

            // A find-me request switches the drop-down back to the user's league, but only when
            // the user falls within the loaded top.
            if (_findMeRequested && CheckUserInRatingTop(completion))
            {
                LeagueDropDown.SetIndex(_userLeagueIdInList);
            }

            PlaceInRating.Set(TournamentHelper.GetUserPlaceInRatingString(completion, _isSuperRatingTab));

            RatingTop ratingTop;

            if (_isNewTournamentRatings)
            {
                ratingTop = GetSelectedLeagueRatingNew(_questPrototypeId, completion.UserLeague);
            }
            else
            {
                ratingTop = GetSelectedLeagueRatingOld();
                // Old style shows nothing when the drop-down index has no matching rating type.
                if (!_leagueRatingType.HasValue) return;
            }

            if (ratingTop == null) return;

            // The personal tab uses the prizes fetched by UpdateLeaguePrizes, while the super tab
            // uses the quest's own super league bonuses.
            RatingList.Set(TournamentHelper.GetTournamentRatingList(ratingTop,
                !_isSuperRatingTab ? _leagueBonuses : quest.TournamentSuperleagueBonuses));
            ResetVloc.Set(!ResetVloc);
            // Selects the first row, or with a find-me request the user's position for the current
            // tab; the flag is then cleared so later rebuilds start at the top.
            SelectedIndex.Set(!_findMeRequested
                ? 0
                : !_isSuperRatingTab
                    ? completion.UserRatingPosition
                    : completion.SuperLeagueRatingPosition);

            _findMeRequested = false;
        }

        /// <summary>
        /// On success, old style reads the user prize for _currentLeagueIndex + 1, turning the
        /// zero-based drop-down index into a league number (index 0 gives league 1). New style
        /// reads the group prize for the user's group and expects UserGroup to have a value.
        /// </summary>
        private void UpdateLeaguePrizes(int questPrototypeId, QuestCompletionTournament completion)
        {
            new GetTournamentRatingBonusesCmd(questPrototypeId)
                .IfStarting(cmd => { _loadingInProgress = true; })
                .IfFinished(cmd => { _loadingInProgress = false; })
                .IfOk(cmd =>
                {
                    _leagueBonuses = !_isNewTournamentRatings
                        ? AppModel.Ratings.GetTournamentUserPrize(questPrototypeId, _currentLeagueIndex + 1)
                        : AppModel.Ratings.GetTournamentGroupPrize(questPrototypeId, completion.UserGroup.Value);
                    _loadingInProgress = false;
                    MarkAsDirty();
                })
                .Execute();
        }

        /// <summary>
        /// Picks the command by mode and tab: the super league top, the user's group top within the
        /// league, or in old style the top of the league chosen in the drop-down. Each branch first
        /// stores the requested top size in _topUsersCount.
        /// </summary>
        private void UpdateRatingsTop(Quest quest, QuestCompletionTournament completion)
        {
            TournamentsRatingsCmd cmd;
            if (_isNewTournamentRatings)
            {
                if (_isSuperRatingTab)
                {
                    _topUsersCount = TournamentHelper.GetSuperLeagueTopUsersAmount(quest.TournamentSuperleagueBonuses);
                    cmd = new GetSuperLeagueTournamentRatingCmd(_questPrototypeId, completion.UserLeague,
                        _topUsersCount);
                }
                else
                {
                    _topUsersCount = TournamentHelper.GetGroupTopUsersAmount(quest.TournamentGroupRatingBonuses,
                        completion.UserGroup.Value);
                    cmd = new GetUserGroupsTournamentRatingCmd(_questPrototypeId, completion.UserLeague,
                        completion.UserGroup.Value, _topUsersCount);
                }
            }
            else
            {
                var selectedLeagueRatingId =
                    GlobalEventsHelper.ConvertDropDownIndexIntoRatingId(LeagueDropDown.Index);
                _topUsersCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentUserRatingToBonuses,
                    selectedLeagueRatingId);
                cmd = new GetUsersTournamentRatingCmd(_questPrototypeId, selectedLeagueRatingId, _topUsersCount);
            }

            // IsLoading brackets the request; success sets _ratingsLoaded and marks the context
            // dirty, so Refresh then reads the top from AppModel.Ratings.
            cmd
                .IfStarting(c => { IsLoading.Set(true); })
                .IfFinished(c => { IsLoading.Set(false); })
                .IfOk(c =>
                {
                    _ratingsLoaded = true;
                    MarkAsDirty();
                })
                .Execute();
        }

        /// <summary>
        /// Resolves the rating type from the drop-down again and returns the all-time top for it,
        /// or null when the index has no rating type.
        /// </summary>
        private RatingTop GetSelectedLeagueRatingOld()
        {
            _leagueRatingType = GetSelectedRatingType();
            if (!_leagueRatingType.HasValue)
                return null;

            return AppModel.Ratings[RatingPeriod.AllTime, _leagueRatingType.Value];
        }

        /// <summary>
        /// Uses the group league rating id for the personal tab or the super league id otherwise,
        /// cast to RatingType for the all-time lookup.
        /// </summary>
        private RatingTop GetSelectedLeagueRatingNew(int prototypeId, int league)
        {
            var ratingType =
                (RatingType) (!_isSuperRatingTab ? AppModel.Ratings.GetUserGroupLeagueRatingId(prototypeId, league) :
                    AppModel.Ratings.GetSuperLeagueRatingId(_questPrototypeId));

            return AppModel.Ratings[RatingPeriod.AllTime, ratingType];
        }

        /// <summary>
        /// Returns null for a negative index, missing ids or an index past the end; with three ids,
        /// index 3 yields null.
        /// </summary>
        private RatingType? GetSelectedRatingType()
        {
            var ddIndex = LeagueDropDown.Index;
            if (ddIndex < 0 || _leagueRatingIds == null || ddIndex >= _leagueRatingIds.Length)
                return null;

            return _leagueRatingIds[ddIndex];
        }

        /// <summary>
        /// Both tab switches do nothing when that tab is already shown; otherwise they force a
        /// reload for the other tab on the next Refresh.
        /// </summary>
        public void ShowPersonalRating()
        {
            if (!_isSuperRatingTab) return;
            _isSuperRatingTab = false;
            _ratingsLoaded = false;
            MarkAsDirty();
        }

        public void ShowSuperRating()
        {
            if (_isSuperRatingTab) return;
            _isSuperRatingTab = true;
            _ratingsLoaded = false;
            MarkAsDirty();
        }

        /// <summary>
        /// Checks the user's position against the loaded top size, using the super league check on
        /// the super tab.
        /// </summary>
        private bool CheckUserInRatingTop(QuestCompletionTournament completion)
        {
            return !_isSuperRatingTab
                ? TournamentHelper.CheckUserInRatingTop(completion, _topUsersCount)
                : TournamentHelper.CheckUserInSuperRatingTop(completion, _topUsersCount);
        }

        /// <summary>
        /// Reads the completion inside a using block that disposes the read guard before the check.
        /// The request is recorded only when the user is inside the loaded top, so Refresh can
        /// select that row.
        /// </summary>
        public void ShowUserInRating()
        {
            QuestCompletionTournament completion;
            using (var user = AppModel.ReadUser())
            {
                var questState = _questStateRef.Get(user);
                if (questState.Completions == null || questState.Completions[0].Tournament == null)
                    return;

                completion = questState.Completions[0].Tournament;
            }

            if (!CheckUserInRatingTop(completion))
                return;

            _findMeRequested = true;
            MarkAsDirty();
        }

        public void OnClickShowTop()
        {
            // Ignored when the list is empty; otherwise it jumps back to the first row.
            if (RatingList.Count == 0) return;
            SelectedIndex.Set(0);
            MarkAsDirty();
        }
    }
}
