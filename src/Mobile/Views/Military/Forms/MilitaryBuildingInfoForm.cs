/*
 * Form bound to MilitaryBuildingInfoContext that reports FormType.BuildingInfoForm; everything
 * else comes from the Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Military.Forms.BuildingInfo;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryBuildingInfoForm : Form<MilitaryBuildingInfoContext>
    {
        public override FormType Type { get { return FormType.BuildingInfoForm; } }
    }
}
