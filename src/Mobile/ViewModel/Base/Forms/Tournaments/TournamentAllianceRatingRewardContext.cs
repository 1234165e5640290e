/*
 * Fills a tournament reward panel for the alliance rating and adds a countdown until the alliance
 * rating reward expires. Set runs the base setup and then computes the countdown; after that,
 * every user normalization recomputes it through RefreshOnNormalized. Each override maps its base
 * hook onto the alliance data: the alliance rating position, the alliance league prize scale, and
 * the matching description text.
 */
using System;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class TournamentAllianceRatingRewardContext : TournamentRatingRewardBaseContext
	{
		public readonly StringProperty RewardExistenceDeadline = new StringProperty();
		private bool _onlyAdditionalBuffReward;

		public TournamentAllianceRatingRewardContext()
		{
		}

		public override void Set(UserReadGuard user, Quest quest, QuestState questState, bool showOwnReward)
		{
			// The base setup runs first; the countdown is only filled in when the quest state has
			// a tournament completion.
			base.Set(user, quest, questState, showOwnReward);
			QuestCompletionTournament completion = user.Quests.GetCompletionByTournament(questState);
			if (completion == null) return;
			RewardExistenceDeadline.Set(SetRewardExistenceDeadline(user, questState));
		}

		/// <summary>
		/// Refreshing happens only on user normalization, so the countdown text is recomputed each
		/// time the normalized time advances.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			if (QuestRef.IsNull) return;
			Subscriber.EnableOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (QuestRef.IsNull) return;
			QuestState questState = QuestRef.Get(user);
			QuestCompletionTournament completion = user.Quests.GetCompletionByTournament(questState);
			if (completion == null) return;
			RewardExistenceDeadline.Set(SetRewardExistenceDeadline(user, questState));
		}

		/// <summary>
		/// The shown place is the stored position plus one, so a stored 0 is displayed as place 1.
		/// </summary>
		protected override int GetRatingPosition(QuestCompletionTournament completion)
		{
			return completion.AllianceRatingPosition + 1;
		}

		protected override string GetDescriptionText(QuestCompletionTournament completion)
		{
			// When the flag is set, the text says only the additional buff was earned and omits
			// the place.
			if (_onlyAdditionalBuffReward)
				return Localizer.Instance.Localize("forms-tournament-noEarnedAllianceRatingReward-onlyAdditionalBuff");
			return Localizer.Instance.Localize("forms-tournament-earnedAllianceRatingReward-info", GetRatingPosition(completion));
		}

		protected override BonusScale GetRatingBonusScale(QuestState questState, QuestCompletionTournament completion, Quest quest)
		{
			return AppModel.Ratings.GetTournamentAlliancePrize(questState.PrototypeId, completion.AllianceLeague, Assets.Mobile.ViewModel.Base.Helpers.TournamentHelper.IsAllianceFlagTournament(quest));
		}

		/// <summary>
		/// Remaining time is the quest deadline plus the configured bonus duration, minus the
		/// normalized user time. For example, a deadline at 12:00 with a 24-hour duration checked
		/// at 10:00 the next day gives 2 hours; an elapsed or missing deadline gives an empty
		/// string.
		/// </summary>
		private static string SetRewardExistenceDeadline(UserReadGuard user, QuestState questState)
		{
			if (questState?.TimeDeadline == null) return string.Empty;

			DateTime deadline = questState.TimeDeadline.Value.AddHours(AppModel.Settings.Features.AllianceCityFlag.BonusesDurationHours);
			TimeSpan time = deadline - user.Normalization.Time;
			return time.TotalSeconds < 0d ? string.Empty: FormatHelper.GetDateTimeString(time);
		}
	}
}
