/*
 * Form view bound to NordsMailContext whose Type property reports FormType.MailForm for this
 * context.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Nords.Forms.Mail;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Forms.Mail
{
    public class NordsMailForm : Form<NordsMailContext>
    {
        public override FormType Type
        {
            get { return FormType.MailForm; }
        }
    }
}
