/*
 * Form bound to MilitaryAllianceDescriptionContext that reports FormType.AllianceDescriptionForm;
 * everything else comes from the Form base.
 */
using Assets.Mobile.ViewModel.Military.Forms.AllianceDescription;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryAllianceDescriptionForm : Form<MilitaryAllianceDescriptionContext>
    {
        public override FormType Type { get { return FormType.AllianceDescriptionForm; } }
    }
}
