/*
 * Declares a form bound to MilitaryEmbassyContext whose Type property always reports
 * FormType.EmbassyForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Embassy;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryEmbassyForm : Form<MilitaryEmbassyContext> {
        public override FormType Type { get { return FormType.EmbassyForm; } }
    }
}
