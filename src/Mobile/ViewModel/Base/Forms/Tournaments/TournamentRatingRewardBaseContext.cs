using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	/// <summary>
	/// The prize of a tournament rating: the player's own place or, before that is known, the
	/// first place. Subclasses say which rating (personal or alliance) and its prize scale.
	/// Hidden when the place earns nothing.
	/// </summary>
	public abstract class TournamentRatingRewardBaseContext : RefreshableContext
	{
		public readonly BoolProperty IsVisible = new BoolProperty();
		public readonly IntProperty RatingPosition = new IntProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly ContextList<TrophyItemRegularContext> Rewards = new ContextList<TrophyItemRegularContext>();

		protected UserRef<QuestState> QuestRef;

		/// <summary>
		/// Raised after each Set that found the tournament's completion.
		/// </summary>
		public event Action<QuestState, QuestCompletionTournament> OnLoaded;

		public virtual void Set(UserReadGuard user, Quest quest, QuestState questState, bool showOwnReward)
		{
			QuestRef = UserRef.Make(user, questState);
			var completion = questState == null ? null : user.Quests.GetCompletionByTournament(questState);
			if (completion == null)
			{
				IsVisible.Set(false);
				return;
			}

			var position = showOwnReward ? GetRatingPosition(completion) : 1;
			var prize = TournamentHelper.GetTournamentRatingPrize(GetRatingBonusScale(questState, completion, quest), position);
			IsVisible.Set(prize != null);
			if (prize != null)
			{
				RatingPosition.Set(position);
				Description.Set(GetDescriptionText(completion));
				Rewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, prize));
			}

			if (OnLoaded != null)
				OnLoaded(questState, completion);
		}

		/// <summary>
		/// The place shown to the player, counted from 1.
		/// </summary>
		protected abstract int GetRatingPosition(QuestCompletionTournament completion);

		protected abstract string GetDescriptionText(QuestCompletionTournament completion);

		protected abstract BonusScale GetRatingBonusScale(QuestState questState, QuestCompletionTournament completion, Quest quest);
	}
}
