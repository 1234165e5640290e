/*
 * Form bound to AllianceMembersContext that only reports FormType.AllianceMembersForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceMembersForm : Form<AllianceMembersContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceMembersForm; }
        }

        #endregion
    }
}
