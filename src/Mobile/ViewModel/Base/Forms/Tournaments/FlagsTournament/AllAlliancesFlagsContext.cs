/*
 * Shows alliance ratings on a flags tournament tab, with two drop-down filters, league (own or
 * all) and order (by points or by flags amount), plus a toggle that lists only the own alliance's
 * flag location instead. Set stores the quest state reference and restores the saved drop-down
 * indices, league prototype id and current alliance league. Filtering and listing happen in
 * overrides of base class hooks: CheckOwnLeagueDisplayRequested, Sort and SetAlliancesList.
 * Selections are saved in OnDisabled and reapplied on the next Set, so they survive the tab being
 * hidden. Drop-down handlers are added in Subscribe and removed in OnDisabled, so the two must
 * stay paired.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
	public class AllAlliancesFlagsContext : AlliancesWithFlagsBaseContext, IContext, ITournamentTabContext
	{
		public readonly ContextList<AllianceFlagsItemContext> AlliancesList = new ContextList<AllianceFlagsItemContext>();

		public readonly DropDownContext AlliancesLeagueDropDown = new DropDownContext();

		public readonly DropDownContext AlliancesOrderDropDown = new DropDownContext();

		public readonly BoolProperty IsOwnAllianceFlagShown = new BoolProperty();

		/// <summary>
		/// Order must match the index checks: index 0 is own league, index 1 is all leagues.
		/// </summary>
		private readonly string[] _alliancesLeagueFilterStrings = new string[2]
		{
			"forms-tournament-allianceFlags-filter-allianceLeague-ownLeague",
			"forms-tournament-allianceFlags-filter-allianceLeague-allLeagues"
		};

		/// <summary>
		/// Index 0 orders by points and index 1 by flags amount, matching
		/// CheckOrderByPointRequested.
		/// </summary>
		private readonly string[] _alliancesOrderFilterStrings = new string[2]
		{
			"forms-tournament-allianceFlags-filter-alliancesOrder-orderByPoints",
			"forms-tournament-allianceFlags-filter-alliancesOrder-orderByFlagsAmount"
		};

		/// <summary>
		/// Saved selections that outlive a disable; written by SetDefaultParams and OnDisabled,
		/// read by Set and Initialize.
		/// </summary>
		private int _aliancesLeagueDropDownIndex;

		private int _alliancesOrderDropDownIndex;

		/// <summary>
		/// When true, the list shows the own alliance's flag location instead of the ratings; reset
		/// to false on disable.
		/// </summary>
		private bool _showMyFlagRequested;

		/// <summary>
		/// Stored by Set and read again by Subscribe and SetAlliancesList; only Subscribe checks it
		/// for a null reference.
		/// </summary>
		private UserRef<QuestState> _questStateRef;

		public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
		{
			_questStateRef = questStateRef;
			QuestState questState = _questStateRef.Get(user);
			QuestCompletionTournament completionByTournament = user.Quests.GetCompletionByTournament(questState);
			// Without tournament completion data nothing is restored, and the prototype id and
			// league keep their earlier values.
			if (completionByTournament != null)
			{
				AlliancesLeagueDropDown.Index = _aliancesLeagueDropDownIndex;
				AlliancesOrderDropDown.Index = _alliancesOrderDropDownIndex;
				base.PrototypeId = user.Alliance.Tactics.GetActiveTournamentPrototypeId();
				base.CurrentAllianceLeague = completionByTournament.AllianceLeague;
			}
		}

		public void SetDefaultParams(bool showAllLeague)
		{
			// Example: true selects index 1, all leagues. It takes effect at the next Set or
			// Initialize.
			_aliancesLeagueDropDownIndex = ((!showAllLeague) ? 0 : 1);
		}

		protected override void Initialize(UserReadGuard user)
		{
			AlliancesLeagueDropDown.Set(_alliancesLeagueFilterStrings, _aliancesLeagueDropDownIndex, true, true);
			// The order filter starts at index 0 here even when a saved index exists; only Set
			// applies the saved order index.
			AlliancesOrderDropDown.Set(_alliancesOrderFilterStrings, 0, true, true);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Alliance.City.OnChanged);
			// Quest state changes are watched only when a quest reference was stored.
			if (!_questStateRef.IsNull)
			{
				Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
			}
			AlliancesLeagueDropDown.OnItemSelected += CallLoadRatingsOnLeagueChange;
			AlliancesOrderDropDown.OnItemSelected += CallLoadRatings;
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();
			_showMyFlagRequested = false;
			// Saves the current selections so the next Set restores them.
			_aliancesLeagueDropDownIndex = AlliancesLeagueDropDown.Index;
			_alliancesOrderDropDownIndex = AlliancesOrderDropDown.Index;
			AlliancesLeagueDropDown.OnItemSelected -= CallLoadRatingsOnLeagueChange;
			AlliancesOrderDropDown.OnItemSelected -= CallLoadRatings;
		}

		protected override bool CheckOwnLeagueDisplayRequested()
		{
			return AlliancesLeagueDropDown.Index == 0;
		}

		private bool CheckOrderByPointRequested()
		{
			return AlliancesOrderDropDown.Index == 0;
		}

		protected override List<RatingItemEntity> Sort(UserReadGuard user, List<RatingItemEntity> items, long prototypeId)
		{
			// Null items stay null. Both orders are descending, highest first; the flags order
			// reads each alliance's flag amount through the user's tactics. LINQ ordering is
			// stable, so ties keep their rating order.
			return (items == null) ? null : ((!CheckOrderByPointRequested()) ? items.OrderByDescending((RatingItemEntity item) => user.Alliance.Tactics.GetFlagsAmount(user, item.AllianceId)).ToList() : items.OrderByDescending((RatingItemEntity item) => item.Points).ToList());
		}

		protected override void SetAlliancesList(UserReadGuard user, List<RatingItemEntity> ratingItemsList)
		{
			QuestState questState = _questStateRef.Get(user);
			System.Collections.Generic.IEnumerable<AllianceFlagsItemContext.Params> items;
			// The toggle picks between the full rating list and the own alliance's flag location;
			// in the latter case ratingItemsList is not used.
			if (!_showMyFlagRequested)
			{
				System.Collections.Generic.IEnumerable<AllianceFlagsItemContext.Params> tournamentAllianceRatingList = GetTournamentAllianceRatingList(ratingItemsList, questState.PrototypeId);
				items = tournamentAllianceRatingList;
			}
			else
			{
				IEnumerable<AllianceFlagsItemContext.Params> currentAllianceFlagLocation = TournamentHelper.GetCurrentAllianceFlagLocation(user, questState);
				items = currentAllianceFlagLocation;
			}
			AlliancesList.Set(user, items);
			IsOwnAllianceFlagShown.Set(_showMyFlagRequested);
		}

		private static IEnumerable<AllianceFlagsItemContext.Params> GetTournamentAllianceRatingList(IEnumerable<RatingItemEntity> ratingItems, int prototypeId)
		{
			// Returns null rather than an empty list when no ratings are present.
			if (ratingItems == null)
			{
				return null;
			}
			List<AllianceFlagsItemContext.Params> flagsItems = new List<AllianceFlagsItemContext.Params>();
			foreach (RatingItemEntity ratingItem in ratingItems)
			{
				LocationNote note = null;
				AllianceNote allianceNote = AppModel.AllianceNotes[ratingItem.AllianceId];
				// An alliance with no note or no city id still gets a row, built with a null
				// location note.
				if (allianceNote != null && allianceNote.AllianceCityId.HasValue)
				{
					// The note is looked up by the absolute value of the city id, so a negative id
					// maps to the same note as its positive form.
					note = AppModel.LocationNotes[System.Math.Abs(allianceNote.AllianceCityId.Value)];
				}
				flagsItems.Add(TournamentHelper.GetAllianceFlagsItemParams(allianceNote, note, prototypeId, ratingItem.LeagueId));
			}
			return flagsItems;
		}

		public void ClickOwnAllianceFilter()
		{
			// Clicks are ignored while loading. Otherwise the toggle clears the loaded flag and
			// the parameters, then marks the context dirty.
			if (!base.IsLoading)
			{
				_showMyFlagRequested = !_showMyFlagRequested;
				base.RatingsLoaded = false;
				ResetParameters();
				MarkAsDirty();
			}
		}

		private void CallLoadRatingsOnLeagueChange()
		{
			ResetParameters();
			// Unlike an order change, a league change also drops the cached rating items before
			// loading.
			base.AllianceRatingItems = null;
			CallLoadRatings();
		}
	}
}
