/*
 * Form bound to BuildingShopContext that only reports FormType.BuildingShopForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BuildingShopForm : Form<BuildingShopContext>
    {
        #region Factory implementaion


        public override FormType Type
        {
            get { return FormType.BuildingShopForm; }
        }

        #endregion
    }
}
