/*
 * Form bound to MilitaryAllianceMissionContext that reports FormType.AllianceMissionForm;
 * everything else comes from the Form base.
 */
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.AllianceMissionForm;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryAllianceMissionForm : Form<MilitaryAllianceMissionContext>
    {
        public override FormType Type { get { return FormType.AllianceMissionForm; } }
    }
}
