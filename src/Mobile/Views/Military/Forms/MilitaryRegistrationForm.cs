/*
 * Declares a form bound to MilitaryRegistrationContext whose Type property always reports
 * FormType.RegistrationForm to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Authorization;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryRegistrationForm : Form<MilitaryRegistrationContext> {
        public override FormType Type { get { return FormType.RegistrationForm; } }
    }
}
