/*
 * Declares a form bound to MilitaryTechInfoContext whose Type property always reports
 * FormType.TechInfoForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.TechInfo;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryTechInfoForm : Form<MilitaryTechInfoContext> {
        public override FormType Type { get { return FormType.TechInfoForm; } }
    }
}
