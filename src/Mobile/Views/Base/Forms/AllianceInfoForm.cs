/*
 * Form bound to AllianceInfoContext that only reports FormType.AllianceInfoForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Alliances;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceInfoForm : Form<AllianceInfoContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceInfoForm; }
        }

        #endregion
    }
}
