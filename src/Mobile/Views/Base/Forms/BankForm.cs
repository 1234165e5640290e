/*
 * Form bound to BankContext that reports FormType.BankForm. On close it runs the base close
 * handling first, then notifies the context through OnBankFormClosed.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BankForm : Form<BankContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.BankForm; }
        }

        protected override void OnClosed()
        {
            base.OnClosed();

            Context.OnBankFormClosed();
        }

        #endregion
    }
}
