/*
 * Form bound to HospitalFormContext that only reports FormType.HospitalForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class HospitalForm : Form<HospitalFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.HospitalForm; }
        }

        #endregion
    }
}
