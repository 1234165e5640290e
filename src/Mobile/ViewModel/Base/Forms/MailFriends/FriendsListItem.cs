/*
 * Wraps one contact's user ID in a list item that loads that user's note for display and can open
 * the mail dialog addressed to that user.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;

namespace Assets.Mobile.ViewModel.Base.Forms.MailFriends
{
    public class FriendsListItem : SimpleContext
    {
        private readonly long _userId;
        public readonly UserNoteContext UserNote = new UserNoteContext();

        public FriendsListItem(long userId)
        {
            UserNote.Set(userId);
            _userId = userId;
        }

        public void OpenDialogWithIndex()
        {
            // The dialog gets a new state object that carries only the stored user ID, so it opens
            // on the conversation with this contact.
            Core.ViewModel.AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State {UserId = _userId});
        }
    }
}
