/*
 * Two mail dialog form views, one bound to MailDialogContext and one to NordsMailDialogContext;
 * both report FormType.MailDialogForm, so they differ only in the context type they bind.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using Assets.Mobile.ViewModel.Nords.Forms.MailDialog;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Forms.MaildDialog
{
    public class MailDialogForm : Form<MailDialogContext>
    {
        public override FormType Type
        {
            get { return FormType.MailDialogForm; }
        }
    }
    public class NordsMailDialogForm : Form<NordsMailDialogContext>
	{
		public override FormType Type{ get{return FormType.MailDialogForm;} }
	}
}
