/*
 * Form bound to BuildingInfoContext that only reports FormType.BuildingInfoForm; all other
 * behaviour comes from the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BuildingInfoForm : Form<BuildingInfoContext>
    {
        #region Form impl

        public override FormType Type
        {
            get
            {
                return FormType.BuildingInfoForm;
            }
        }

        #endregion
    }
}
