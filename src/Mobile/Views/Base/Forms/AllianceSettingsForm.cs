/*
 * Form bound to AllianceSettingsContext that only reports FormType.AllianceSettingsForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceSettingsForm : Form<AllianceSettingsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceSettingsForm; }
        }

        #endregion
    }
}
