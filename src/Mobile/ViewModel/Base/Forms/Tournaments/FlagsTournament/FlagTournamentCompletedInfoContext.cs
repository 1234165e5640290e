/*
 * Fills the finished flags tournament view with alliance rating rewards and the alliance effects
 * reward. When the quest starts closing, it replaces the current form with the embassy's alliance
 * info tab and shows a timing message.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class FlagTournamentCompletedInfoContext : TournamentCompletedInfoContext
    {


        public readonly TournamentAllianceEffectsRewardContext Reward = new TournamentAllianceEffectsRewardContext();

        protected override void SetInfo(UserReadGuard user, QuestState questState, QuestCompletionTournament completion, Quest quest)
        {
            AllianceRatingRewards.Set(user, Quest, questState, true);
            Reward.Set(user, questState);
        }

        protected override void OnQuestCloseStarted()
        {
            // Closes the open form before opening the embassy, then shows the localized time info
            // in a message box with a single red OK button.
            AppViewModel.Forms.Close();
            AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(EmbassyContext.Tab.AllianceInfo));
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-flagsTournament-timeInfo"), DialogResult.Ok, false,null,null, null, false, ButtonColor.Red);
        }

        /// <summary>
        /// Left empty, so nothing more happens once the quest has closed.
        /// </summary>
        protected override void OnQuestClosed()
        {
            
        }
    }
}
