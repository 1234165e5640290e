/*
 * Declares a form bound to MilitaryEmitterInfoContext whose Type property always reports
 * FormType.EmitterInfoForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryEmitterInfoForm : Form<MilitaryEmitterInfoContext> {
        public override FormType Type { get { return FormType.EmitterInfoForm; } }
    }
}
