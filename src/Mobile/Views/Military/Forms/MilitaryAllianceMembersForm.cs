/*
 * Form bound to MilitaryClanMembersFormContext that reports FormType.AllianceMembersForm;
 * everything else comes from the Form base.
 */
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.AllianceMembers;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryAllianceMembersForm : Form<MilitaryClanMembersFormContext>
    {
        public override FormType Type { get { return FormType.AllianceMembersForm; } }
    }
}
