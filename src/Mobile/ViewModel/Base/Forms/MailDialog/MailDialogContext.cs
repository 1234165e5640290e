/*
 * Shows the conversation with one user, named by the state's UserId. Initialize sets the title and
 * the user's note and sends one fetch of the conversation; a successful fetch marks the form
 * dirty. Refresh also runs on message and black list changes. It reloads the messages from the
 * repository, updates the black list flag and schedules marking unread messages as read on the
 * next frame. The black list button toggles the user's entry. Removal asks for confirmation,
 * deletes the conversation and goes back.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.MailDialog
{
    /// <summary>
    /// The conversation with one user. Opening it fetches the conversation once and marks it as
    /// read; the user can be put on or taken off the black list, and the conversation removed.
    /// </summary>
    public class MailDialogContext : FormContext<MailDialogContext.State>
    {
        public class State
        {
            public long UserId;
        }

        public readonly ContextList<MessageListItem> DialogMessages = new ContextList<MessageListItem>();
        public readonly UserNoteContext User = new UserNoteContext();
        public readonly BoolProperty IsOberon = new BoolProperty();
        public readonly BoolProperty IsInBlackList = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-mailDialogForm-formTitle");
            // Sender 0 is the game itself, which has no note.
            IsOberon.Set(CurrentState.UserId == 0);
            User.Set(CurrentState.UserId);
            // The fetch is sent only here; on success MarkAsDirty makes Refresh show what arrived.
            new GetConversationCmd(CurrentState.UserId).IfOk(MarkAsDirty).Execute();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
            Subscriber.Enable(user.Messages.OnBlackListChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            LoadMessages(user);
            // Follows the current black list, so a toggle from OnBlackListClick shows once the
            // change event fires.
            IsInBlackList.Set(user.Messages.BlackList.Contains(CurrentState.UserId));

            // Shown messages count as read; the edit waits until this read has ended.
            var dialog = user.Messages.Repository.GetDialog(CurrentState.UserId);
            if (dialog != null && dialog.UnreadCount > 0)
            {
                // The id is copied now, so the delayed edit marks this conversation even if the
                // state changes before it runs.
                var userId = CurrentState.UserId;
                AppViewModel.CallOnNextFrame(() =>
                {
                    using (var editUser = AppModel.EditUser())
                        editUser.Messages.MarkDialogAsRead(userId);
                });
            }
        }

        protected IEnumerable<Message> GetMessages(UserReadGuard user)
        {
            var dialog = user.Messages.Repository.GetDialog(CurrentState.UserId);
            // Copied into a list; with no conversation an empty list clears the rows.
            return dialog != null ? dialog.Messages.ToList() : new List<Message>();
        }

        protected virtual void LoadMessages(UserReadGuard user)
        {
            // Subclasses can override this to fill the rows differently.
            DialogMessages.Set(GetMessages(user));
        }

        public void OnBlackListClick()
        {
            using (var user = AppModel.EditUser())
            {
                // The same click adds or removes the user; the check and the change happen in one
                // edit.
                if (user.Messages.BlackList.Contains(CurrentState.UserId))
                    user.Messages.RemoveFromBlackList(CurrentState.UserId);
                else
                    user.Messages.AddToBlackList(CurrentState.UserId);
            }
        }

        public void OnRemoveDialog()
        {
            // Captured before the box opens, so the answer acts on the user shown now.
            var userId = CurrentState.UserId;
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-MailClient-AreYouSureAboutRemoveAll"),
                DialogResult.Yes | DialogResult.No, true, result =>
                {
                    // Any answer but Yes leaves the conversation as it is.
                    if (result != DialogResult.Yes)
                        return;

                    using (var user = AppModel.EditUser())
                        user.Messages.RemoveDialog(userId);
                    // Goes back only after the edit has ended, since the conversation is gone.
                    OnBackClick();
                }, null, null, false, ButtonColor.Red);
        }
    }
}
