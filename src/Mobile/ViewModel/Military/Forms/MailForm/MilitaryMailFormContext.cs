/*
 * Military mail form that sets the unread news count and supplies the concrete tab contexts for
 * mail, the three report kinds and news.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Settings;

namespace Assets.Mobile.ViewModel.Military.Forms.MailForm
{
    public class MilitaryMailFormContext : MailBaseContext
    {
        public readonly IntProperty UnreadNewsCount = new IntProperty();

        protected override void Refresh(UserReadGuard user)
        {
            // Set before the base refresh runs.
            UnreadNewsCount.Set(user.Messages.GetGlobalMessagesUnreadCount());
            base.Refresh(user);
        }

        protected override TabItem GetMailTab()
        {
            // Each call creates a new dialogs context; showing the tab tries to complete the
            // OpenMail client quest under a user read.
            return new TabItem(new MilitaryDialogsMailContext(), onShow: () =>
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenMail);
                }
            });
        }

        protected override TabItem GetMilitaryReportsTab()
        {
            return new TabItem(new MilitaryMailContext());
        }

        protected override TabItem GetSocialReportsTab()
        {
            return new TabItem(new MilitarySocialMailContext());
        }

        protected override TabItem GetScientificReportsTab()
        {
            return new TabItem(new MilitaryScientificMailContext());
        }

        protected override TabItem GetNewsTab()
        {
            return new TabItem(new NewsTabContext());
        }
    }
}
