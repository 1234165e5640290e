/*
 * Declares a form bound to MilitaryHospitalContext whose Type property always reports
 * FormType.HospitalForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Hospital;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryHospitalForm : Form<MilitaryHospitalContext> {
        public override FormType Type { get { return FormType.HospitalForm; } }
    }
}
