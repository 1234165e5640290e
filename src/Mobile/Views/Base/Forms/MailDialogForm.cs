/*
 * Form bound to MailDialogContext that only reports FormType.MailDialogForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;

namespace Assets.Mobile.Views.Base.Forms
{
    public class MailDialogForm : Form<MailDialogContext>
    {
        #region Form impl

        public override FormType Type
        {
            get { return FormType.MailDialogForm; }
        }

        #endregion
    }
}
