/*
 * Mail tab context that can read all items and update its edit mode.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
    public interface IMailTabItem: IContext
    {
        void ReadAll();
        void UpdateEditMode();
    }
}
