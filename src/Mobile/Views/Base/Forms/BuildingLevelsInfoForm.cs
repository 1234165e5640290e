using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo;

namespace Assets.Mobile.Views.Base.Forms {
    /// <summary>
    /// Form bound to BuildingLevelsInfoContext, registered under its FormType.
    /// </summary>
    public class BuildingLevelsInfoForm : Form<BuildingLevelsInfoContext> {
        public override Core.ViewModel.FormType Type {
            get { return Core.ViewModel.FormType.BuildingLevelsInfoForm; }
        }
    }
}
