/*
 * Pages a tournament's alliance rating in from the server, league by league, and passes the
 * accumulated list to a subclass for display. Refresh starts a page request through
 * UpdateRatingsTop when nothing is loaded. UpateLoadedRating merges each response and moves the
 * cursor forward, either to the last alliance of the page or to the next league. It then chains
 * another request or marks ratings loaded and fetches location notes for the listed alliances'
 * cities. A name search replaces the list with results from a separate command, and clearing the
 * search resets the cursor. IsLoading, RatingsLoaded and _allLeaguesLoaded keep Refresh from
 * starting a page while one is pending, and scrolling to the end clears RatingsLoaded to ask for
 * more.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.Model.Common.Collections;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
	using Assets.Core.Model.Gameplay.Locations.Notes;
	using Assets.Core.Model.Gameplay.Ratings;
	using Assets.Core.Model.Gameplay.Alliances.Notes;
	using Assets.Core.Model.Gameplay.Alliances.Tactics.Commands;
	using Assets.Core.Model.Network.GameServer;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.ViewModel.Common.Navigation;
	using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
	using Assets.Mobile.ViewModel.Base.Controls;
	using Assets.Core.ViewModel.Common.Misc;
	using Assets.Core.ViewModel;
	using Assets.Core.Model;
	using Assets.Core.Model.Common.Localization;

	public abstract class AlliancesWithFlagsBaseContext : RefreshableContext
	{
		/// <summary>
		/// Page size of each rating request; a page shorter than this means the current league has
		/// no more alliances.
		/// </summary>
		private const int OptimalRatingsCount = 53;

		/// <summary>
		/// The search box; its OnSearch event is handled by OnSearchByName while subscribed.
		/// </summary>
		public readonly TextSearchControllContext TestSearch = new TextSearchControllContext();
		/// <summary>
		/// Set by the view; every change runs LoadRatings, which may request the next page.
		/// </summary>
		public readonly IntProperty LastScrollPosition = new IntProperty();
		/// <summary>
		/// Index the view should show after a page is appended, so the list keeps its place.
		/// </summary>
		public readonly IntProperty SelectedIndex = new IntProperty();
		/// <summary>
		/// Flipped rather than set, so every reset raises a change even though only two values
		/// exist.
		/// </summary>
		public readonly BoolProperty ResetVloc = new BoolProperty();

		/// <summary>
		/// Paging cursor: the league to request next, which ResetParameters sets to 1.
		/// </summary>
		private int _latestLoadedAllianceLeague;
		/// <summary>
		/// List size after the previous page, used to compute SelectedIndex when the list grows.
		/// </summary>
		private int _oldCollectionCount;
		/// <summary>
		/// Last alliance id of the previous full page; null means the next request starts at the
		/// top of _latestLoadedAllianceLeague.
		/// </summary>
		private int? _latestLoadedAllianceId;
		/// <summary>
		/// When true, only CurrentAllianceLeague is loaded, paging stops at the end of that league,
		/// and search is limited to it.
		/// </summary>
		private bool _ownLeagueDisplayRequested;
		private bool _allLeaguesLoaded;
		private bool _boolIsManualLoading;
		
		/// <summary>
		/// Tournament prototype chosen by the subclass; while null, Refresh and search do nothing.
		/// </summary>
		protected int? PrototypeId;
		protected int CurrentAllianceLeague;
		protected bool RatingsLoaded;
		protected bool IsLoading;
		/// <summary>
		/// Null means nothing has been loaded or the search was cleared.
		/// </summary>
		protected List<RatingItemEntity> AllianceRatingItems;

		/// <summary>
		/// City ids collected across pages, passed to GetLocationNotesCmd.
		/// </summary>
		private List<long> _allianceCitiesIdList;

		protected AlliancesWithFlagsBaseContext()
		{
		}
		
		/// <summary>
		/// Clears the list so reopening the form starts again from the first page.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			this.TestSearch.OnSearch += this.OnSearchByName;
			this.LastScrollPosition.OnChange += this.LoadRatings;
			this.AllianceRatingItems = null;
			this.ResetParameters();
		}

		/// <summary>
		/// RatingsLoaded is cleared so the next Refresh after re-enabling requests data again.
		/// </summary>
		protected override void OnDisabled()
		{
			this.RatingsLoaded = false;
			this.TestSearch.OnSearch -= this.OnSearchByName;
			this.LastScrollPosition.OnChange -= this.LoadRatings;
			this.ResetParameters();
		}

		protected override void OnEnabled()
		{
			this.ResetVloc.Set(!this.ResetVloc.Value);
		}

		/// <summary>
		/// Receives the sorted list, or null if nothing has loaded yet.
		/// </summary>
		protected abstract void SetAlliancesList(UserReadGuard user, List<RatingItemEntity> ratingItemsList);
		
		protected override void Refresh(UserReadGuard user)
		{
			if (user.Alliance.City.Id == null || this.PrototypeId == null)
			{
				return;
			}

			// Recomputed on every refresh because subclasses decide it, possibly from changing
			// state.
			this._ownLeagueDisplayRequested = this.CheckOwnLeagueDisplayRequested();
			
			// A new page is requested only when paging is unfinished, the current data was
			// invalidated, and no request is in flight.
			if (!this._allLeaguesLoaded && !this.RatingsLoaded && !this.IsLoading)
			{
				if (this._ownLeagueDisplayRequested)
				{
					if (!this._boolIsManualLoading)
					{
						this._boolIsManualLoading = false;
						this.ResetParameters();
					}
					
					// In own-league mode the cursor starts at the user's league instead of league
					// 1.
					this._latestLoadedAllianceLeague = this.CurrentAllianceLeague;
				}

				this.UpdateRatingsTop(this.PrototypeId.Value);
			}

			// While a request is in flight, the previous display is kept rather than pushing a
			// partial list.
			if (this.IsLoading)
			{
				return;
			}

			if (this.AllianceRatingItems != null)
			{
				this.AllianceRatingItems = this.Sort(user, this.AllianceRatingItems, this.PrototypeId.Value);
			}

			this.SetAlliancesList(user, this.AllianceRatingItems);
		}

		/// <summary>
		/// Hook for subclasses; the default keeps the server order.
		/// </summary>
		protected virtual List<RatingItemEntity> Sort(UserReadGuard user, List<RatingItemEntity> items, long prototypeId)
		{
			return items;
		}

		/// <summary>
		/// Default is all leagues; subclasses return true to show only the user's league.
		/// </summary>
		protected virtual bool CheckOwnLeagueDisplayRequested()
		{
			return false;
		}

		/// <summary>
		/// The waiting view blocks input from the start of the request until it succeeds or fails.
		/// </summary>
		private void UpdateRatingsTop(int prototypeId)
		{
			var cmd = new GetNextPageAlliancesInTournamentRatingCmd(prototypeId, this._latestLoadedAllianceId, this._latestLoadedAllianceLeague, OptimalRatingsCount, AllianceRatingDirection.Next);
			cmd
				.IfStarting(_ =>
				{
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
					this.IsLoading = true;
				})
				.IfOk(_ =>
				{
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
					var result = (GetNextPageAlliancesInTournamentRatingCmd)_;
					// Stays true when UpateLoadedRating chained another page, so Refresh keeps
					// waiting.
					this.IsLoading = this.UpateLoadedRating(result.Response.Dto.TopItems, this._latestLoadedAllianceLeague);

					// Once every league is loaded, a search typed in the meantime is run again.
					if (this._allLeaguesLoaded && !string.IsNullOrEmpty(this.TestSearch.SearchText.Value))
					{
						this.OnSearchByName(this.TestSearch.SearchText.Value);
					}
				})
				.IfError(_ =>
				{
					this.IsLoading = false;
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				})
				.Execute();
		}

		private void ExecuteSearchForAlliances(string searchText, int prototypeId)
		{
			// A null league asks the server to search across all leagues.
			int? allianceLeague = this._ownLeagueDisplayRequested ? this.CurrentAllianceLeague : (int?)null;
			var cmd = new FindAllianceInTournamentByNameCmd(searchText, prototypeId, allianceLeague);
			
			cmd
				.IfStarting(_ =>
				{
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
					this.IsLoading = true;
				})
				.IfError(_ =>
				{
					this.IsLoading = false;
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				})
				.IfOk(_ =>
				{
					var result = (FindAllianceInTournamentByNameCmd)_;
					var dto = result.Response.Dto;
					this.IsLoading = false;
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
					// Empty result: the user is told, the search flags are cleared, and the cursor
					// is reset; the current list is left unchanged.
					if (dto == null || dto.AllianceIdToLeague == null || dto.AllianceIdToLeague.Count == 0)
					{
						AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("popups-requestReturnNothingPopup-requestIsEmpty"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
						this.TestSearch.ResetSearchFlags();
						this.ResetParameters();
					}
					else
					{
						using (var myUser = AppModel.ReadUserOrUseCurrent())
						{
							// Points for each found alliance are taken from local tactics data
							// rather than from the response.
							this.AllianceRatingItems = CreateRatingItemEntityList(myUser, dto.AllianceIdToLeague, prototypeId);
						}

						// Marking loaded stops Refresh from paging on top of the search results.
						this.RatingsLoaded = true;
						this.MarkAsDirty();
					}
				})
				.Execute();
		}

		/// <summary>
		/// Stores the list even when empty; the notes request runs only when there are ids.
		/// </summary>
		private void UpdateLocationNotes(List<long> idList, int prototypeId)
		{
			this._allianceCitiesIdList = idList;
			if (this._allianceCitiesIdList.IsNullOrEmpty())
			{
				return;
			}

			var cmd = new GetLocationNotesCmd(this._allianceCitiesIdList);
			cmd
				.IfStarting(_ =>
				{
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
					this.IsLoading = true;
				})
				.IfError(_ =>
				{
					IsLoading = false;
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				})
				.IfOk(_ =>
				{
					var result = (GetLocationNotesCmd)_;

					foreach (var locationNote in result.Response.Dto)
					{
						var cityInfo = locationNote.CityInfo;
						
						if (cityInfo != null && cityInfo.TournamentFlags != null)
						{
							// Keeps only flags from this tournament, so each city shows just its
							// flags here.
							cityInfo.TournamentFlags.RemoveAll(f => f.TournamentId != prototypeId);
						}
					}

					this.IsLoading = false;
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
					this.MarkAsDirty();
				})
				.Execute();
		}

		/// <summary>
		/// An alliance is listed only if its note is known locally and is not marked deleted.
		/// </summary>
		private static bool IsAvailableRatingItem(long allianceId)
		{
			var note = AppModel.AllianceNotes[allianceId];

			return note != null && !note.DeletionTime.HasValue;
		}
		
		/// <summary>
		/// Returns true when it has started another page request, which keeps IsLoading set.
		/// </summary>
		private bool UpateLoadedRating(ICollection<RatingItem> selectedleagueRating, int leagueId)
		{
			if (this.PrototypeId == null)
			{
				return false;
			}

			// An empty page is treated as the end of all leagues.
			if (selectedleagueRating == null || selectedleagueRating.Count == 0)
			{
				this._allLeaguesLoaded = true;
				this.RatingsLoaded = true;
			    
				this.UpdateLocationNotes(UpdateAllianceCityidList(this.AllianceRatingItems, this._allianceCitiesIdList), this.PrototypeId.Value);
				return false;
			}

			if (this.AllianceRatingItems == null)
			{
				this.AllianceRatingItems = new List<RatingItemEntity>();
			}

			// Appends new alliances and skips any already listed; on the first page of own-league
			// mode the list is replaced instead.
			if (!this._ownLeagueDisplayRequested || this._latestLoadedAllianceId != null)
			{
				this.AllianceRatingItems.AddRange(CreateRatingItemEntityList(selectedleagueRating, this.PrototypeId.Value, leagueId)
					.Where(i => this.AllianceRatingItems.FirstOrDefault(ri => ri.AllianceId == i.AllianceId) == null));
			}
			else
			{
				this.AllianceRatingItems = CreateRatingItemEntityList(selectedleagueRating, this.PrototypeId.Value, leagueId);
			}

			// Example: the previous count is 53 and the list grows to 100, so SelectedIndex
			// becomes 51, near the old end. The first page is skipped because the old count is 0.
			if (this._oldCollectionCount != 0 && this.AllianceRatingItems.Count != this._oldCollectionCount)
			{
				this.SelectedIndex.Set(this._oldCollectionCount - 2);
			}

			this._oldCollectionCount = this.AllianceRatingItems.Count;

			// Example: a page of 20 items is under 53, so the next request starts league+1 from
			// the top; in own-league mode paging ends here.
			if (selectedleagueRating.Count < OptimalRatingsCount)
			{
				++this._latestLoadedAllianceLeague;
				this._latestLoadedAllianceId = null;
				this._allLeaguesLoaded = this._ownLeagueDisplayRequested;
			}
			else
			{
				// A full page resumes after its last alliance.
				var lastItem = selectedleagueRating.LastOrDefault();
				this._latestLoadedAllianceId = lastItem == null ? (int?)null : (int)lastItem.EntityId;
			}

			// Keeps chaining requests until at least 53 items are listed, since filtered or short
			// pages can leave fewer; own-league mode never chains.
			if (this.AllianceRatingItems.Count < OptimalRatingsCount && !this._ownLeagueDisplayRequested)
			{
				this.UpdateRatingsTop(this.PrototypeId.Value);
			    return true;
			}

		    this.RatingsLoaded = true;
		    this.UpdateLocationNotes(UpdateAllianceCityidList(this.AllianceRatingItems, this._allianceCitiesIdList), this.PrototypeId.Value);
		    return false;
		}

		/// <summary>
		/// Builds display items from a rating page and drops alliances that fail
		/// IsAvailableRatingItem.
		/// </summary>
		private static List<RatingItemEntity> CreateRatingItemEntityList(IEnumerable<RatingItem> ratingItems, int tournamentId, int leagueId)
		{
			var items = new List<RatingItemEntity>();

			if (ratingItems == null)
			{
				return items;
			}
			
			foreach (var ratingItem in ratingItems)
			{
				if (!IsAvailableRatingItem(ratingItem.EntityId))
				{
					continue;
				}
				
				items.Add(new RatingItemEntity(ratingItem.EntityId, ratingItem.Points, tournamentId, leagueId));
			}

			return items;
		}

		/// <summary>
		/// Builds items from search results; the user's own alliance gets its points from
		/// GetOwnTournamentPoints, and other alliances get theirs by league.
		/// </summary>
		private static List<RatingItemEntity> CreateRatingItemEntityList(UserReadGuard user, Dictionary<long, int> allianceToLeagues, long tournamentId)
		{
			var items = new List<RatingItemEntity>();

			if (allianceToLeagues == null)
			{
				return items;
			}

			foreach (var pair in allianceToLeagues)
			{
				if (!IsAvailableRatingItem(pair.Key))
				{
					continue;
				}

				var points = pair.Key != user.Alliance.Id
					? user.Alliance.Tactics.GetTournamentPoints(pair.Key, pair.Value)
					: user.Alliance.Tactics.GetOwnTournamentPoints(user, tournamentId);
				
				items.Add(new RatingItemEntity(pair.Key, points, tournamentId, pair.Value));
			}

			return items;
		}

		/// <summary>
		/// Adds each listed alliance's city id once; if ratingItems is null, the given list is
		/// returned as is, possibly null.
		/// </summary>
		private static List<long> UpdateAllianceCityidList(IEnumerable<RatingItemEntity> ratingItems, List<long> currentAllianceCitiesIdList)
		{
			if (ratingItems == null)
			{
				return currentAllianceCitiesIdList;
			}

			if (currentAllianceCitiesIdList == null)
			{
				currentAllianceCitiesIdList = new List<long>();
			}

			foreach (var item in ratingItems)
			{
				var allianceNote = AppModel.AllianceNotes[item.AllianceId];
				if (allianceNote == null || !allianceNote.AllianceCityId.HasValue || currentAllianceCitiesIdList.Contains(allianceNote.AllianceCityId.Value))
				{
					continue;
				}

				currentAllianceCitiesIdList.Add(allianceNote.AllianceCityId.Value);
			}
			
			return currentAllianceCitiesIdList;
		}

		private void OnSearchByName(string searchText)
		{
			if (this.PrototypeId == null)
			{
				return;
			}

			// Flipping ResetVloc tells the view to reset before the new results arrive.
			this.ResetVloc.Set(!this.ResetVloc.Value);

			// Empty text returns to the paged rating: the cursor is reset and the list is dropped
			// so Refresh reloads from league 1.
			if (string.IsNullOrEmpty(searchText))
			{
				this.ResetParameters();
				this.AllianceRatingItems = null;
				this.RatingsLoaded = false;
				this.MarkAsDirty();
			}
			else
			{
				this.ExecuteSearchForAlliances(searchText, this.PrototypeId.Value);
			}
		}

		/// <summary>
		/// Resets only the cursor and view state; AllianceRatingItems is not cleared here.
		/// </summary>
		protected void ResetParameters()
		{
			this._allLeaguesLoaded = false;
			this._latestLoadedAllianceId = null;
			this._oldCollectionCount = 0;
			this.SelectedIndex.Set(0);
			this._latestLoadedAllianceLeague = 1;
			this.ResetVloc.Set(!this.ResetVloc.Value);
		}

		private void LoadRatings()
		{
			// Loads only when scrolled to the last item, at position 0, or after all leagues are
			// loaded. Example with 53 items: position 52 loads and position 30 does not.
			if (this.AllianceRatingItems == null || (this.LastScrollPosition.Value < this.AllianceRatingItems.Count - 1 && this.LastScrollPosition.Value != 0 && !this._allLeaguesLoaded))
			{
				return;
			}

			this._boolIsManualLoading = true;
			this.CallLoadRatings();
		}

		/// <summary>
		/// Clearing RatingsLoaded and marking dirty lets the next Refresh request the next page.
		/// </summary>
		protected void CallLoadRatings()
		{
			this.RatingsLoaded = false;
			this.MarkAsDirty();
		}
	}
}
