/*
 * Form bound to AllianceMissionContext that only reports FormType.AllianceMissionForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceMissionForm : Form<AllianceMissionContext>
    {
        #region Form implementation


        public override FormType Type
        {
            get { return FormType.AllianceMissionForm; }
        }

        #endregion
    }
}
