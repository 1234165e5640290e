/*
 * Form bound to AllianceCityInfoContext that only reports FormType.AllianceCityInfoForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceCityInfoForm : Form<AllianceCityInfoContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceCityInfoForm; }
        }

        #endregion
    }
}
