/*
 * Form bound to MilitaryAllianceEmittersContext that reports FormType.AllianceEmittersForm;
 * everything else comes from the Form base.
 */
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryAllianceEmittersForm : Form<MilitaryAllianceEmittersContext>
    {
        public override FormType Type { get { return FormType.AllianceEmittersForm; } }
    }
}
