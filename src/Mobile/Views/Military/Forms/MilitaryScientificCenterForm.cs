/*
 * Declares a form bound to MilitaryScientificCenterContext whose Type property always reports
 * FormType.ScientificCenterForm to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.ScientificCenter;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryScientificCenterForm : Form<MilitaryScientificCenterContext> {
        public override FormType Type { get { return FormType.ScientificCenterForm; } }
    }
}
