/*
 * Supplies the personal-league variant of the tournament rating reward context. The displayed
 * place is the completion's stored rating position plus one, and the description text is localized
 * with that place. The bonus scale is the tournament user prize for the quest prototype and the
 * user's league.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentPersonalRatingContext : TournamentRatingRewardBaseContext
    {
        protected override int GetRatingPosition(QuestCompletionTournament completion)
        {
            // The stored position is treated as zero-based, so a UserRatingPosition of 0 is shown
            // as place 1.
            return completion.UserRatingPosition + 1;
        }

        protected override string GetDescriptionText(QuestCompletionTournament completion)
        {
            return Localizer.Instance.Localize("forms-tournament-earnedPersonalRatingReward-info",
                GetRatingPosition(completion));
        }

        protected override BonusScale GetRatingBonusScale(QuestState questState, QuestCompletionTournament completion,
            Quest quest)
        {
            return Assets.Core.Model.AppModel.Ratings.GetTournamentUserPrize(questState.PrototypeId,
                completion.UserLeague);
        }
    }
}
