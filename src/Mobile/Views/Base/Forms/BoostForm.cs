/*
 * Form bound to BoostContext that only reports FormType.BoostForm; all other behaviour comes from
 * the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Boost;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BoostForm : Form<BoostContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get
            {
                return FormType.BoostForm;
            }
        }

        #endregion
    }
}
