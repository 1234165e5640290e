/*
 * Form over MilitaryGemsFormContext; its Type property always returns FormType.GemsForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Gems;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryGemsForm : Form<MilitaryGemsFormContext> {
        public override FormType Type { get { return FormType.GemsForm; } }
    }
}
