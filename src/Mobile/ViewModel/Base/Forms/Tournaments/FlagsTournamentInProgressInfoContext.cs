/*
 * Builds the in-progress view of a flags tournament for the user's alliance: the flag collection
 * requirement, the alliance flag requirement, the reward, the list of flag weight categories and a
 * general info text. Set fills them only when a quest state is given, the alliance has a city id,
 * the quest exists and tournament completion data is found. In every other case all parts keep
 * their previous values. Listeners of OnOpenFlagsTab receive the id of the tab to open from the
 * requirement callbacks.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class FlagsTournamentInProgressInfoContext : SimpleContext, ISettableContext2<QuestState>
	{
		public readonly TournamentRequirmentItemContext FlagCollectionRequirment = new TournamentRequirmentItemContext();

		public readonly FlagsTournament.AllianceFlagRequirmentContext AllianceFlagRequirment = new FlagsTournament.AllianceFlagRequirmentContext();

		public readonly FlagsTournament.TournamentAllianceEffectsRewardContext Reward = new FlagsTournament.TournamentAllianceEffectsRewardContext();

		public readonly ContextList<FlagPointsWeightItemContext> FlagPoints = new ContextList<FlagPointsWeightItemContext>();

		public readonly StringProperty GeneralInfoText = new StringProperty();

		/// <summary>
		/// The lambda in Set reads this field when it runs, so it also reaches handlers added
		/// later. AllianceFlagRequirment instead receives the delegate value current at Set time,
		/// because delegates are immutable.
		/// </summary>
		private Action<int> _onOpenFlagsTab;

		public event Action<int> OnOpenFlagsTab
		{
			add
			{
				_onOpenFlagsTab = (Action<int>)Delegate.Combine(_onOpenFlagsTab, value);
			}
			remove
			{
				_onOpenFlagsTab = (Action<int>)Delegate.Remove(_onOpenFlagsTab, value);
			}
		}

		public void Set(UserReadGuard user, QuestState questState)
		{
			if (questState != null && user.Alliance.City.Id.HasValue)
			{
				Quest quest = user.Quests[questState.QuestId];
				if (quest != null)
				{
					QuestCompletionTournament completionByTournament = user.Quests.GetCompletionByTournament(questState);
					if (completionByTournament != null)
					{
						LocationNoteManager locationNotes = AppModel.LocationNotes;
						// Id has a value here because of the HasValue check above.
						long? id = user.Alliance.City.Id;
						LocationNote note = locationNotes[id.Value];
						FlagCollectionRequirment.Set(new TournamentRequirmentItemContext.Params
						{
							StatisticsType = TournamentStatsType.AllianceCityFlags,
							CollectedPoints = (int)user.Alliance.Tactics.GetOwnTournamentPoints(user, questState.PrototypeId),
							PointsVisibility = true,
							// The flag points are won on the other alliances' flags.
							Callback = () => { if (_onOpenFlagsTab != null) _onOpenFlagsTab((int)FlagsTournament.TournamentFlagsTabContext.Tab.OtherAlliancesFlags); }
						});
						AllianceFlagRequirment.Set(user, questState, note, _onOpenFlagsTab);
						Reward.Set(user, questState);
						FlagPoints.Set(GetFlagPointsInfoParams(user));
						GeneralInfoText.Set(GetGeneralTextInfo(user, quest, questState));
					}
				}
			}
		}

		private static string GetGeneralTextInfo(UserReadGuard user, Quest quest, QuestState questState)
		{
			// A missing quest, an empty statistics weight list or a missing quest state gives an
			// empty text.
			if (quest == null || quest.StatisticsWeights.Count == 0 || questState == null)
			{
				return string.Empty;
			}
			// Reads only the first completion, so Completions must hold at least one entry.
			QuestCompletionTournament tournament = questState.Completions[0].Tournament;
			System.Collections.Generic.List<BonusScale> tournamentAlliancePointsBonuses = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
			// Without alliance points bonuses the required points are 0 and the placeholder is
			// never chosen. Example: with bonuses, required 500 and alliance user points 320 give
			// the placeholder text with 500.
			int requiredPoints = (tournamentAlliancePointsBonuses == null) ? 0 : quest.UserRequiredPoints;
			bool pointsMissing = tournamentAlliancePointsBonuses != null && tournament.AllianceUserPoints < requiredPoints;
			if (pointsMissing)
			{
				return Localizer.Instance.Localize("form-tournament-generalInfo-allianceReward-placeholder", requiredPoints);
			}
			return Localizer.Instance.Localize("form-tournament-generalInfo");
		}

		private static System.Collections.Generic.IEnumerable<FlagPointsWeightItemContext.Params> GetFlagPointsInfoParams(UserReadGuard user)
		{
			// Each unique weight becomes a row whose category id is its index, e.g. weights [10,
			// 25] give rows (0, 10) and (1, 25); a null list gives no rows. Rows are yielded
			// lazily, so the weights are read only when the sequence is enumerated.
			System.Collections.Generic.List<int> flagsPointsWeight = user.Alliance.Tactics.GetUniqueAllianceFlagWeights();
			if (flagsPointsWeight != null)
			{
				for (int i = 0; i < flagsPointsWeight.Count; i++)
				{
					yield return new FlagPointsWeightItemContext.Params
					{
						FlagWeightCategoryId = i,
						Value = flagsPointsWeight[i]
					};
				}
			}
		}
	}
}
