using Assets.Mobile.ViewModel.Stormfall.Forms;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Stormfall.Forms
{
    /// <summary>
    /// Stormfall unit shop, sharing the UnitShopForm type with the Nords version.
    /// </summary>
    public class StormfallUnitShopForm : Form<StormfallUnitShopContext>
    {
        public override FormType Type
        {
            get { return FormType.UnitShopForm; }
        }
    }
}
