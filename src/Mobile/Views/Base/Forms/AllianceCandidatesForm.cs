/*
 * Form bound to AllianceCandidatesContext that only reports FormType.AllianceCandidatesForm; all
 * other behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceCandidatesForm : Form<AllianceCandidatesContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceCandidatesForm; }
        }

        #endregion
    }
}
