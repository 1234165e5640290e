using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Nords.Forms.UnitShop
{
    /// <summary>
    /// Nords unit shop screen, registered under the unit shop form type.
    /// </summary>
    public class NordsUnitShopForm : Form<UnitShopExtendedContext>
    {
        public override FormType Type
        {
            get { return FormType.UnitShopForm; }
        }
    }
}
