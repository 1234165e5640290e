/*
 * Drives the news tab. Subscribe enables the user's message-change event. Refresh publishes the
 * unread count and a sorted list of NewsItemContext rows. ReadAllState marks every listed message
 * as read under an edit guard.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class NewsTabContext : RefreshableContext
    {
        public readonly IntProperty UnreadNewsCount = new IntProperty();
        public readonly ContextList<NewsItemContext> NewsList = new ContextList<NewsItemContext>();

        public NewsTabContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            UnreadNewsCount.Set(user.Messages.GetGlobalMessagesUnreadCount());
            // Sorted by type, then unread before read because false sorts before true, then newest
            // id first; e.g. two unread messages of the same type with ids 7 and 9 are listed 9,
            // 7.
            NewsList.Set(user.Messages.GlobalMessages.OrderBy(m => m.Type)
                                                      .ThenBy(m => user.Messages.IsRead(m))
                                                      .ThenByDescending(m => m.Id));
        }

        public void ReadAllState()
        {
            using (var user = AppModel.EditUser())
            {
                // Only the rows built by the last Refresh are marked; messages that arrived since
                // are left unread.
                foreach (var message in NewsList)
                {
                    user.Messages.MarkGlobalMessageAsRead(message.MessageId);
                }
            }
        }
    }
}
