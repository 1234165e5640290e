/*
 * Wraps one global news message for a list row. Set stores the message and marks the context
 * dirty. Refresh copies the header, the first line of text, the preview image path and the unread
 * state into bindable properties. OnClick opens the news form at that message's position in the
 * user's global message list.
 */
using System;
using System.Runtime.CompilerServices;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.News;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class NewsItemContext : RefreshableContext, ISettableContext<GlobalMessage>
    {
        private GlobalMessage _message;
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ImageUrl = new StringProperty();
        public readonly BoolProperty IsNew = new BoolProperty();

        public NewsItemContext()
        {
        }

        public int MessageId
        {
            // Throws NullReferenceException if read before Set has supplied a message.
            get { return _message.Id; }
        }

        public void Set(GlobalMessage message)
        {
            // The same instance returns without marking dirty, so fields changed in place are not
            // re-read; a different instance with equal content still triggers a refresh.
            if (ReferenceEquals(_message, message))
                return;

            this._message = message;
            MarkAsDirty();
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_message == null)
                return;
            // Null text fields become empty strings before they reach the bound properties.
            Title.Set(_message.Header ?? string.Empty);
            Description.Set(ProcessNewsDescription(_message.Text ?? string.Empty));
            ImageUrl.Set(_message.PathToPreviewImage ?? string.Empty);
            IsNew.Set(!user.Messages.IsRead(_message));
        }

        public void OnClick()
        {
            if (_message == null)
                return;

            using (var user = AppModel.ReadUser())
            {
                // The index is looked up at click time inside a read guard, which is disposed once
                // the Open call returns.
                AppViewModel.Forms.Open(FormType.NewsForm, new NewsContext.State
                {
                    Message = _message,
                    Index = user.Messages.GlobalMessages.IndexOf(_message)
                });
            }
        }

        //хак, отрезает текст до перевода строки
        //перевод строки в системном тексте всегда идёт в конце
        protected string ProcessNewsDescription(string str)
        {
            int i = str.IndexOf('\n');
            // The check i <= 0 also keeps a string that starts with a newline whole:
            // "Sale\nDetails" gives "Sale", while "\nDetails" and text with no newline come back
            // unchanged.
            return i <= 0 ? str : str.Substring(0, i);
        }
    }
}
