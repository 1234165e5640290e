/*
 * Builds the view state for a tournament reward form from a user's quest state: captions,
 * contribution totals, alliance emblem, visibility flags and a tab choice between personal and
 * alliance contribution. Set reads the first quest completion's tournament data, picks the
 * starting tab, and then refreshes the rewards once directly. Every later tab switch raised
 * through TabIndex.OnChange, which OnEnabled subscribes to, refreshes them again. Each refresh
 * resolves the quest state again from a stored user reference and hands the chosen bonus scales,
 * points and multiplier to the subclass's SetRewards.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public abstract class TournamentRewardContextBase : SimpleContext
	{
		/// <summary>
		/// The enum values 0 and 1 are stored in TabIndex and cast back from it, so their order
		/// must match the tab indices the view uses.
		/// </summary>
		public enum Tab
		{
			PersonalContribution,
			AllianceContribution
		}

		public readonly StringProperty Caption = new StringProperty();

		public readonly StringProperty Description = new StringProperty();

		public readonly StringProperty PersonalContributionValue = new StringProperty();

		public readonly StringProperty AllianceContributionValue = new StringProperty();

		public readonly IntProperty TabIndex = new IntProperty();

		public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();

		public readonly BoolProperty PersonalContributionVisibility = new BoolProperty();

		public readonly BoolProperty AllianceContributionExistance = new BoolProperty();

		public readonly BoolProperty RewardVisibility = new BoolProperty();

		public readonly BoolProperty IsRatingOnlyTournament = new BoolProperty();

		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

		public readonly TournamentPersonalRatingContext RatingRewards = new TournamentPersonalRatingContext();

		/// <summary>
		/// Kept so that tab changes, which receive no quest state, can resolve the same state again
		/// against a freshly read user.
		/// </summary>
		private UserRef<QuestState> _questStateRef;

		protected TournamentRewardContextBase()
		{
		}

		/// <summary>
		/// Called on every tab refresh with the bonus scales and points for the selected tab;
		/// subclasses build the reward list from it.
		/// </summary>
		protected abstract void SetRewards(UserReadGuard user, TournamentTrophyGroupParams parameters);

		public void Set(UserReadGuard user, QuestState questState)
		{
			// Only the first completion is inspected; without tournament data the context is left
			// unchanged.
			if (questState.Completions == null || questState.Completions[0].Tournament == null)
			{
				return;
			}
			// Stored before the quest lookup, so a later tab change still has a reference even if
			// this call returns early below.
			_questStateRef = UserRef.Make(user, questState);
			Quest quest = user.Quests[questState.QuestId];
			if (quest == null)
			{
				return;
			}
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			SetTabIndex(quest);
			// Called explicitly because SetTabIndex skips Set when the index is already correct,
			// and the rewards must still be rebuilt for this quest state.
			TabIndexOnChange();
			PersonalContributionValue.Set(TournamentHelper.GetTotalCollectedUserPoints(tournament.GatheredUserPoints));
			AllianceContributionValue.Set(tournament.AllianceOverallPoints);
			SetAllianceAvatar(user);
			PersonalContributionVisibility.Set(quest.TournamentUserPointsBonuses != null);
			AllianceContributionExistance.Set(TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState) != null);
			IsRatingOnlyTournament.Set(quest.IsRatingOnlyTournament);
			// Example: with no personal bonuses but alliance bonuses present, rewards show only
			// while the user is before the tournament middle; personal bonuses alone always make
			// them visible.
			RewardVisibility.Set(PersonalContributionVisibility || (TournamentHelper.IsUserBeforeTournamentMiddle(user, tournament) && AllianceContributionExistance));
			if (quest.IsRatingOnlyTournament)
			{
				RatingRewards.Set(user, quest, questState, false);
			}
		}

		protected override void OnEnabled()
		{
			// Every later tab change made by the view triggers a refresh.
			TabIndex.OnChange += TabIndexOnChange;
		}

		private void SetAllianceAvatar(UserReadGuard user)
		{
			if (user.Alliance == null)
			{
				return;
			}
			var userNote = AppModel.UserNotes[user.Id];
			long? allianceId;
			// Any missing link in the user note, alliance id or alliance note chain leaves the
			// emblem as it was.
			if (userNote == null || (allianceId = userNote.AllianceId) == null)
			{
				return;
			}
			var allianceNote = AppModel.AllianceNotes[allianceId.Value];
			if (allianceNote == null)
			{
				return;
			}
			var data = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
			AllianceEmblem.Set(data, allianceNote.Name);
		}

		private void SetTabIndex(Quest quest)
		{
			// Personal wins whenever user bonuses exist; alliance is chosen only when user bonuses
			// are null and alliance bonuses are not; with neither, personal stays.
			Tab src = Tab.PersonalContribution;
			if (quest.TournamentUserPointsBonuses != null)
			{
				src = Tab.PersonalContribution;
			}
			else if (quest.TournamentAlliancePointsBonuses != null)
			{
				src = Tab.AllianceContribution;
			}
			var tabIndex = (int)src;
			if (tabIndex != TabIndex)
			{
				TabIndex.Set(tabIndex);
			}
		}

		private void TabIndexOnChange()
		{
			Tab tab = (Tab)TabIndex.Value;
			// Opens a user read for the duration of the refresh; the using block releases it
			// afterwards.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				UpdateRewardsInfo(user, tab);
			}
		}

		private void UpdateRewardsInfo(UserReadGuard user, Tab tab)
		{
			if (_questStateRef.IsNull)
			{
				return;
			}
			var state = _questStateRef.Get(user);
			var quest = user.Quests[state.QuestId];
			if (quest == null || state.Completions == null)
			{
				return;
			}
			var tournament = user.Quests.GetCompletionByTournament(state);
			if (tournament == null)
			{
				return;
			}
			Caption.Set(TournamentRewardHelper.GetCaption(tab));
			Description.Set(TournamentRewardHelper.GetDescription(quest, tournament.UserLeague, tab));
			// The tab selects both the bonus scale table and the matching point total, personal
			// summed points or the alliance overall points.
			var bonusScales = tab == Tab.PersonalContribution ? quest.TournamentUserPointsBonuses : quest.TournamentAlliancePointsBonuses;
			var collectedPoints = tab == Tab.PersonalContribution ? TournamentHelper.GetTotalCollectedUserPoints(tournament.GatheredUserPoints) : tournament.AllianceOverallPoints;
			var coff = TournamentHelper.GetTournamentMultiplier(user, quest, state);
			// The same multiplier is published for the view and passed to SetRewards, so both use
			// one value.
			BonusScaleCoef.Set(coff);
			SetRewards(user, new TournamentTrophyGroupParams
			{
				BonusScales = bonusScales,
				QuestState = state,
				Quest = quest,
				BonusScaleCoeff = coff,
				CollectedPoints = collectedPoints
			});
		}
	}
}
