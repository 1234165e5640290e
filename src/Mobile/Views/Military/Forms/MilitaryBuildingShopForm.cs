/*
 * Form bound to MilitaryBuildingShopContext that reports FormType.BuildingShopForm; everything
 * else comes from the Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.BuildingShop;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryBuildingShopForm : Form<MilitaryBuildingShopContext>
    {
        public override FormType Type { get { return FormType.BuildingShopForm; } }
    }
}
