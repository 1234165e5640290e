/*
 * Form bound to AllianceEffectsFormContext that only reports FormType.AllianceEffectsForm; all
 * other behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceEffectsForm : Form<AllianceEffectsFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceEffectsForm; }
        }

        #endregion
    }
}
