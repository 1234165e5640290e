/*
 * Dialog row for the military mail list, adding date and time text, an edit-mode flag and removal
 * of the conversation with the row's user.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.ViewModel.Military.Forms.MailForm
{
	using Assets.Core.Model.Gameplay.Messages;
    using Assets.Core.Model.Gameplay.Messages.Data;

    public class MilitaryDialogsListItem : DialogsListItem
    {
        public readonly StringProperty MessageDate = new StringProperty();
        public readonly StringProperty MessageTime = new StringProperty();
        public readonly BoolProperty IsEditMode = new BoolProperty();

        public void UpdateEditMode(bool isEditMode)
        {
            // Rows marked IsOberon never enter edit mode, whatever value is passed.
            IsEditMode.Set(IsOberon ? false : isEditMode);
        }

        public void RemoveDialog()
        {
            using (var userGuard = AppModel.EditUser())
            {
                // Removal runs under an edit guard on the user model, keyed by the other user's id
                // from UserNote.
                userGuard.Messages.RemoveDialog(UserNote.UserId);
            }
        }
    }
}
