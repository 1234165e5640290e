/*
 * Supplies the four mail tabs for Stormfall: dialogs, military, social and scientific reports,
 * each with its own mail context. Only the dialogs tab carries a callback.
 */
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.MailForm
{
    public class StormfallMailContext : MailBaseContext
    {
        protected override TabItem GetMailTab()
        {
            return new TabItem(new DialogsMailContext(), () => 
            {
                // The callback takes a read guard on the user or on the current one, disposes it
                // after use, and tries to complete the OpenMail client quest.
                using(var user = Core.Model.AppModel.ReadUserOrUseCurrent())
                    QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenMail);
            });
        }

        protected override TabItem GetMilitaryReportsTab()
        {
            return new TabItem(new MilitaryMailContext());
        }

        protected override TabItem GetSocialReportsTab()
        {
            return new TabItem(new SocialMailContext());
        }

        protected override TabItem GetScientificReportsTab()
        {
            return new TabItem(new ScientificMailContext());
        }
    }
}
