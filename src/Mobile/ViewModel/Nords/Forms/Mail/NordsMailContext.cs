/*
 * Mail form context that supplies the Nords tabs: a dialogs tab plus military, social and
 * scientific report tabs. Each call creates a new context.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.ViewModel.Nords.Forms.Mail
{
    public class NordsMailContext : MailBaseContext
    {
        protected override TabItem GetMailTab()
        {
            // The callback given with the dialogs tab reads the user and tries to complete the
            // OpenMail client quest, passing 5. The using block disposes the read guard
            // afterwards.
            return new TabItem(new DialogsMailContext(), () =>
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenMail, 5);
                }
            });
        }

        protected override TabItem GetMilitaryReportsTab()
        {
            return new TabItem(new NordsMilitaryMailContext());
        }

        protected override TabItem GetSocialReportsTab()
        {
            return new TabItem(new NordsSocialMailContext());
        }

        protected override TabItem GetScientificReportsTab()
        {
            return new TabItem(new NordsScientificMailContext());
        }
    }
}
