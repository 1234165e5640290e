/*
 * Bank form view bound to MilitaryBankContext that reports FormType.BankForm and, after the base
 * close handling, tells its context the form closed.
 */
using Assets.Mobile.ViewModel.Military.Forms.Bank;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryBankForm : Core.Views.Base.Common.Form<MilitaryBankContext>
    {
        public override Core.ViewModel.FormType Type
        {
            get { return Core.ViewModel.FormType.BankForm; }
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Context.OnBankFormClosed();
        }
    }
}
