/*
 * Extends the news screen with paging backward and forward through the user's global messages.
 * Each step replaces the current state with the message at the neighbouring index and marks the
 * context dirty. Refresh derives whether a previous message exists from that index.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.News;

namespace Assets.Mobile.ViewModel.Military.Forms.NewsForm
{
    /// <summary>
    /// Контекст UI экрана новостей
    /// </summary>
    public class MilitaryNewsContext : NewsContext
    {
        #region Fields

        public readonly BoolProperty ShowPrevious = new BoolProperty();

        #endregion

        #region Protected Methods

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            // The Previous control is shown only when an earlier message exists: index 0 gives
            // false, and index 1 or more gives true.
            ShowPrevious.Set(CurrentState.Index - 1 >= 0);
        }

        #endregion

        #region Lobby methods

        public override void OnNext()
        {
            using (var user = AppModel.ReadUser())
            {
                // The next message is read under the user read guard. A new State holding the
                // message and index + 1 replaces the current one, and the guard is released when
                // the using block ends.
                var message = user.Messages.GlobalMessages[CurrentState.Index + 1];
                CurrentState = new State { Message = message, Index = CurrentState.Index + 1 };
                MarkAsDirty();
            }
        }

        public void OnPrevious()
        {
            using (var user = AppModel.ReadUser())
            {
                // This mirrors OnNext, but steps to index − 1.
                var message = user.Messages.GlobalMessages[CurrentState.Index - 1];
                CurrentState = new State { Message = message, Index = CurrentState.Index - 1 };
                MarkAsDirty();
            }
        }

        #endregion
    }
}
