/*
 * Opens the news form at the first unread global message, but only on the user's first sign-in of
 * the day. It returns without opening anything when it is not the first sign-in today, when there
 * are no global messages, or when all of them are read. The form state carries the message and its
 * list index, found by comparing with ==.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.News;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene {
    public class NewsManager {

        public void Init() {
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                if (!user.Stats.IsFirstSignInToday) return;

                var messages = user.Messages.GlobalMessages;
                if (messages == null) return;

                var firstUnread = messages.FirstOrDefault(message => !user.Messages.IsRead(message));
                if (firstUnread != null) {
                    var state = new NewsContext.State {
                        Index = messages.FindIndex(message => message == firstUnread),
                        Message = firstUnread,
                    };
                    AppViewModel.Forms.Open(FormType.NewsForm, state);
                }
            }
        }
    }
}
