/*
 * Declares a form bound to PlayerLevelsInfoContext whose Type property always reports
 * FormType.PlayerLevelsInfoForm to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm;

namespace Assets.Mobile.Views.Military.Forms {
    public class PlayerLevelsInfoForm : Form<PlayerLevelsInfoContext> {
        public override FormType Type { get { return FormType.PlayerLevelsInfoForm; } }
    }
}
