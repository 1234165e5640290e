/*
 * Loads the dialog's messages through the base GetMessages and binds them to the list, using
 * NordsMessageListItemContext for every row.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;

namespace Assets.Mobile.ViewModel.Nords.Forms.MailDialog
{
    public class NordsMailDialogContext : MailDialogContext
    {
        protected override void LoadMessages(UserReadGuard user)
        {
            DialogMessages.GetSetter(GetMessages(user)).Set<NordsMessageListItemContext>();
        }
    }
}
