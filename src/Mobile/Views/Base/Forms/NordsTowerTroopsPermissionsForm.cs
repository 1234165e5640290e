/*
 * Form bound to NordsTowerTroopsPermissionsContext that reports
 * FormType.TowerTroopsPermissionsForm; all other behaviour is inherited from the generic Form
 * base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm;

namespace Assets.Mobile.Views.Base.Forms
{
    public class NordsTowerTroopsPermissionsForm : Form<NordsTowerTroopsPermissionsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.TowerTroopsPermissionsForm; }
        }

        #endregion
    }
}
