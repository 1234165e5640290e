/*
 * Form bound to NordsSideMissionContext that reports FormType.SideMissionForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;

namespace Assets.Mobile.Views.Base.Forms
{
    public class NordsSideMissionForm : Form<NordsSideMissionContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.SideMissionForm; }
        }

        #endregion
    }
}
