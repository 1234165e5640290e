/*
 * Declares a form bound to TechLevelsInfoContext whose Type property always reports
 * FormType.TechLevelsInfoForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.TechLevelsInfo;

namespace Assets.Mobile.Views.Military.Forms {
    public class TechLevelsInfoForm : Form<TechLevelsInfoContext> {
        public override FormType Type { get { return FormType.TechLevelsInfoForm; } }
    }
}
