/*
 * Declares the support dialog form for MilitarySupportDialogFormContext, taken from the Faq
 * view-model namespace; Type always returns FormType.SupportDialogForm.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.Faq;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitarySupportDialogForm : Form<MilitarySupportDialogFormContext>
    {
        public override FormType Type
        {
            get { return FormType.SupportDialogForm; }
        }
    }
}
