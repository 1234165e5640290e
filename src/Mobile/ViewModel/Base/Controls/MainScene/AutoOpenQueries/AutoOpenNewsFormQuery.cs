/*
 * Opens the news form for the message that user.Messages currently reports as showing, at priority
 * 5. Without such a message it fails so the queue moves on.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.News;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenNewsFormQuery : AutoOpenFormQuery
    {
        public AutoOpenNewsFormQuery() : base(FormType.NewsForm, 5)
        {
        }

        protected override bool TryOpenForm(UserReadGuard user)
        {
            var messagePair = user.Messages.GetShowingMessage();

            if (messagePair == null)
                return false;

            AppViewModel.Forms.Open(FormType.NewsForm, new NewsContext.State
            {
                Message = messagePair.Message,
                Index = messagePair.Index
            });
            return true;
        }
    }
}
