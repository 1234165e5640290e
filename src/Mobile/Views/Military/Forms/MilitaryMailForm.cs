/*
 * Form over MilitaryMailFormContext; its Type property always returns FormType.MailForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.MailForm;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryMailForm : Form<MilitaryMailFormContext> {
        public override FormType Type { get { return FormType.MailForm; } }
    }
}
