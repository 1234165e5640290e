/*
 * Form bound to AllianceDescriptionContex that only reports FormType.AllianceDescriptionForm; all
 * other behaviour comes from the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceDescriptionForm : Form<AllianceDescriptionContex>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceDescriptionForm; }
        }

        #endregion
    }
}
