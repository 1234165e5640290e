/*
 * Declares a form bound to MilitaryUnitShopContext whose Type property always reports
 * FormType.UnitShopForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.UnitShop;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryUnitShopForm : Form<MilitaryUnitShopContext> {
        public override FormType Type { get { return FormType.UnitShopForm; } }
    }
}
