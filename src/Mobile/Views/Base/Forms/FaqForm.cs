/*
 * Form bound to FaqFormContext that only reports FormType.FaqForm; all other behaviour comes from
 * the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Faq;

namespace Assets.Mobile.Views.Base.Forms
{
    public class FaqForm : Form<FaqFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get
            {
                return FormType.FaqForm;
            }
        }

        #endregion
    }
}
